/*
 * Button that opens its configured Url through Application.OpenURL when clicked.
 */
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
	public class UrlButton : AnimoButtonElement
    {
	    public string Url;
	    
		protected override void OnButtonClick() {
			Application.OpenURL(Url);
		}
    }
}
