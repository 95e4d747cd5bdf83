/*
 * Toolbar button bound to one level-editor tool. A click may switch the UI bar, then plays the
 * click trigger and selects the tool. Update mirrors the selected and hovered states into the
 * Animator every frame.
 */
using System;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
	public class ToolButton : AnimoButtonElement
	{
		public LevelEditorTools Tool;
		public Bars Bar;

		public Animator Animator;
		[AnimatorParameter] public int Anim_IsSelected;
		[AnimatorParameter] public int Anim_IsHovered;
		[AnimatorParameter] public int Anim_OnClicked;
		
		public bool IsToolSelected => LevelEditor.CurrentToolType == Tool;

		/// <summary>
		/// Any unlisted tool value throws, so a new LevelEditorTools member needs a case here.
		/// </summary>
		public override string ToolTip => Tool switch
		{
			LevelEditorTools.Select => "Select",
			LevelEditorTools.Terrain => "Edit Land",
			LevelEditorTools.Character => "Animo",
			LevelEditorTools.Item => "Items",
			LevelEditorTools.None => "",
			_ => throw new ArgumentOutOfRangeException()
		};

		private void Update()
		{
			Animator.TrySetBool(Anim_IsSelected, IsToolSelected);
			Animator.TrySetBool(Anim_IsHovered, IsHovered);
		}

		protected override void OnButtonClick() {
			// A Bar of 0 leaves the current bar unchanged.
			if(Bar != 0)
				AnimoUI.SetBar(Bar);
			Animator.TrySetTrigger(Anim_OnClicked);
			LevelEditor.SetTool(Tool);
		}
	}
}
