/*
 * A pop-up list of options supplied by an ISelectorSource. Show stores the source and runs Update
 * at once. Each frame, Update grows the button and divider pools, fills the buttons from the
 * source, places the dividers, follows the source's anchor, and reports hover changes. LateUpdate
 * shifts the panel sideways so it stays within ScreenEdgePadding of the screen edges. A press
 * outside the pop-up, or a click on a button, closes it through OnSelectorClose, which clears
 * Source so the pop-up hides on the next Update.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Tools;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public interface ISelectorSource
    {
        int GetSelectorCount();
        
        /// <param name="outPositions">positions where the separators should be added</param>
        void GetDividerPositions(List<int> outPositions) {}
        (string Name, Sprite Sprite) GetSelectorInfo(int optionIndex);
        /// <summary>
        /// Receives the chosen index, or null when the pop-up is cancelled.
        /// </summary>
        void OnSelectorClose(int? optionIndex);
        RectTransform GetSelectorAnchor();
        /// <summary>
        /// Receives null when nothing is hovered. The default does nothing.
        /// </summary>
        void OnSelectorHover(int? optionIndex) {}
    }

    public class SelectorPopUp : AnimoUIElement
    {
        [Header("References")]
        public SelectorPopupButton FirstButton;
        public RectTransform FirstDivider;
        public GridLayoutGroup GridLayout;
        public RectTransform Selector;
        public RectTransform SelectorAnchor;

        [Header("Generated")]
        public List<RectTransform> Dividers = new List<RectTransform>();
        public List<SelectorPopupButton> Buttons = new List<SelectorPopupButton>();
        
        public ISelectorSource Source { get; private set; }

        public float ScreenEdgePadding = 15;

        /// <summary>
        /// The index last sent to OnSelectorHover. It is kept while the pointer is inside the
        /// pop-up but between buttons.
        /// </summary>
        private int? _lastHoveredIndex;
        public float DividerOffset;
        /// <summary>
        /// Caps GridLayout.constraintCount.
        /// </summary>
        public int MaxElements;

        public void Show(ISelectorSource source)
        {
            Source = source;

            // Running Update at once fills the buttons before the pop-up is shown.
            Update();

            IsShowing = true;
        }

        protected override void Awake()
        {
            base.Awake();
            // The prefab's own button and divider become slot 0 of the pools, and extra slots are
            // copies of them.
            Dividers.Add(FirstDivider);
            Buttons.Add(FirstButton);
        }

        void OnCancel() => OnSelectorClose(null);

        void OnSelectorClose(int? optionIndex)
        {
            // Returns early when no source is set, so a second close in the same frame does not
            // call the source again. Source is cleared before the callback, so a source that calls
            // Show from OnSelectorClose keeps its new Source.
            if (Source == null) return;
            var source = Source;
            Source = null;
            source.OnSelectorClose(optionIndex);
        }

        private void Update()
        {
            // Any press not over the pop-up cancels it. This check runs before the null check.
            if (!IsHovered && Pointer.current.press.wasPressedThisFrame)
                OnCancel();

            if (Source == null)
            {
                IsShowing = false;
                return;
            }

            var selectorCount = Source.GetSelectorCount();

            // The pools only grow, and extra buttons are hidden in the loop below.
            UpdateSelectorCount(selectorCount);

            // For example, with MaxElements 6, four options give 4 and ten options give 6.
            GridLayout.constraintCount = Mathf.Min(MaxElements, selectorCount);

            // The using statement disposes the list at the end of Update.
            using var dividerPositions = PooledList<int>.Acquire();
            
            Source.GetDividerPositions(dividerPositions.List);
            
            UpdateDividerCount(dividerPositions.List.Count);

            for (var i = 0; i < Buttons.Count; i++)
            {
                var popUpButton = Buttons[i];
                if (i >= selectorCount)
                {
                    popUpButton.IsShowing = false;
                    continue;
                }

                var (name, sprite) = Source.GetSelectorInfo(i);
                popUpButton.SetInfo(name, sprite);
                popUpButton.IsShowing = true;
            }
            
            for (var i = 0; i < Dividers.Count; i++)
            {
                var divider = Dividers[i];
                if (i >= dividerPositions.List.Count)
                {
                    divider.gameObject.SetActive(false);
                    continue;
                }

                var dividerIndex = dividerPositions.List[i];
                // A divider at position 0 or at the option count would lie at the row's ends, so
                // it is hidden.
                if (dividerIndex == 0 || dividerIndex == selectorCount)
                {
                    divider.gameObject.SetActive(false);
                    continue;
                }

                // Placed on the right edge of the button before it, shifted by DividerOffset.
                var prevRectTransform = (Buttons[dividerIndex - 1].transform as RectTransform)!;
                var wallPos = prevRectTransform.position;
                wallPos.x += prevRectTransform.sizeDelta.x / 2;
                
                divider.gameObject.SetActive(true);
                divider.transform.position = wallPos + DividerOffset * Vector3.right;
            }


            // The anchor follows the source's anchor each frame, and LateUpdate offsets the panel
            // from it.
            SelectorAnchor.transform.position = Source.GetSelectorAnchor().position;

            int? hovered = null;
            for (var i = 0; i < Buttons.Count; i++)
            {
                var button = Buttons[i];
                if (button.IsHovered)
                    hovered = i;
            }

            // While the pointer is inside the pop-up but over no button, the last hovered index is
            // kept, so the source is not told that nothing is hovered.
            if (IsHovered && !hovered.HasValue) hovered = _lastHoveredIndex;

            if (_lastHoveredIndex != hovered)
            {
                Source.OnSelectorHover(hovered);
                _lastHoveredIndex = hovered;
            }
        }

        void LateUpdate()
        {
            var width = Selector.rect.width;
            var left = SelectorAnchor.TransformPoint(new Vector3(-width / 2, 0, 0));
            var right = SelectorAnchor.TransformPoint(new Vector3(width / 2, 0, 0));

            var diff = 0f;
            // With padding 15, a left edge at x 5 gives diff 10, moving the panel right. On a
            // 1920-wide screen, a right edge at 1910 gives 1920 - 1910 - 15 = -5.
            if (left.x < ScreenEdgePadding) 
                diff = -left.x + ScreenEdgePadding;
            else if (right.x > Screen.width - ScreenEdgePadding)
                diff = Screen.width - right.x - ScreenEdgePadding;
            
            // The position is computed from the anchor every frame, so the shifts do not build up.
            Selector.transform.position = SelectorAnchor.transform.position + Vector3.right * diff;
        }

        private void UpdateSelectorCount(int selectorCount)
        {
            while (Buttons.Count < selectorCount)
            {
                var newButton = Instantiate(FirstButton, FirstButton.transform.parent);
                newButton.IsShowing = false;
                Buttons.Add(newButton);
            }
        }

        private void UpdateDividerCount(int dividerCount)
        {
            while (Dividers.Count < dividerCount)
            {
                // New dividers are placed under the button container, alongside the buttons.
                var newDivider = Instantiate(FirstDivider, FirstButton.transform.parent);
                newDivider.gameObject.SetActive(false);
                Dividers.Add(newDivider);
            }
        }

        public void OnElementClicked(SelectorPopupButton selectorPopupButton)
        {
            // Buttons are filled in order, so a button's index in the pool is its option index.
            var selectorId = Buttons.IndexOf(selectorPopupButton);
            OnSelectorClose(selectorId);
        }
    }
}
