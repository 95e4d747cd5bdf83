// Stand-in for JoshH's UIGradient, not the real thing: it keeps its colours and draws nothing.
using UnityEngine;

namespace JoshH.UI
{
    public class UIGradient : MonoBehaviour
    {
        public Color LinearColor1;
        public Color LinearColor2;
    }
}
