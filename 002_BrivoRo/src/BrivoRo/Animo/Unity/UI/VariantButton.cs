/*
 * Button for one item variant. A click makes it the item panel's selected variant. While the item
 * bar is showing, the click also puts the variant in the item tool's current slot. Update keeps
 * the icon and the hover and selected animator flags current.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
	public class VariantButton : AnimoButtonElement
    {
	    public Image ItemIcon;
	    public ItemVariant Variant;
	    public override string ToolTip => Variant.Name;

	    protected override void OnButtonClick() {
		    AnimoUI.ItemPanel.ItemVariantId = Variant.Id;
		    if(AnimoUI.ItemBar.IsShowing)
				LevelEditor.ItemTool.SetItemAtCurrentSlot(Variant.Id);
		    if(Animator)
			    Animator.TrySetTrigger(Anim_IsClicked);
	    }

	    [Header("Animator")]
	    public Animator Animator;
	    [AnimatorParameter] public int Anim_IsHovered;
	    [AnimatorParameter] public int Anim_IsClicked;
	    [AnimatorParameter] public int Anim_IsAttention;
	    [AnimatorParameter] public int Anim_IsSelectedTool;
	    
	    private void Update()
	    {
		    ItemIcon.sprite = Variant.Icon;

		    if (Animator)
		    {
			    Animator.TrySetBool(Anim_IsHovered, IsHovered);
				// The match is by id, so any button whose variant id equals the panel's counts as
				// selected.
				Animator.TrySetBool(Anim_IsSelectedTool, AnimoUI.ItemPanel.ItemVariantId == Variant.Id);
		    }
	    }
    }
}
