/*
 * Drawer that reports its selected and hovered tool buttons to its Animator as 1-based positions,
 * with 0 meaning none. It also moves the selected button to the last sibling slot so it draws on
 * top.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace BrivoRo.Animo.Unity.UI
{
	public class ToolDrawer : AnimoUIElement
	{
		[FormerlySerializedAs("ToolButton")]
		[Header("Child References"), SerializeField] 
		private List<ToolButton> ToolButtons = new List<ToolButton>();

		[Header("Animation")]
		public Animator Animator;
		[AnimatorParameter] public int Anim_SelectedNumber;
		[AnimatorParameter] public int Anim_HoveredNumber;
		[AnimatorParameter] public int Anim_IsHovered;

		private void Update()
		{
			int selected = 0;
			int hovered = 0;
			for (int i = 0; i < ToolButtons.Count; i++)
			{
				var btn = ToolButtons[i];
				int buttonNumber = i + 1;
				if(btn.IsToolSelected)
					selected = buttonNumber;
				// If the selected button is hovered, it takes the hover slot; otherwise the first
				// hovered button does.
				if(btn.IsHovered && (hovered == 0 || selected == buttonNumber)) 
					hovered = i + 1;
			}

			if (selected != 0)
			{
				var buttonTransform = ToolButtons[selected - 1].transform;
				buttonTransform.SetSiblingIndex(buttonTransform.parent.childCount - 1);
			}

			Animator.TrySetInteger(Anim_SelectedNumber, selected);
			Animator.TrySetInteger(Anim_HoveredNumber, hovered);
			Animator.TrySetBool(Anim_IsHovered, IsHovered);
		}
	}
}
