/*
 * Row of item slots for the level editor's item tool. Box i shows the i-th entry of the tool's
 * item list and is marked selected while the item tool is active on that index. Clicking an
 * unselected slot selects it and switches to the item tool.
 */
using System.Collections.Generic;

namespace BrivoRo.Animo.Unity.UI
{
    public class ItemBar : AnimoUIElement
    {
        public List<ItemBox> ItemBoxes = new List<ItemBox>();

        private List<ItemVariantId?> ItemList => LevelEditor.ItemTool.ItemList;


        protected override void Awake()
        {
            base.Awake();

            foreach (var it in ItemBoxes)
            {
                it.OnClick += OnItemClick;
            }
        }

        private void OnItemClick(ItemBox box)
        {
            var index = ItemBoxes.IndexOf(box);

            // A click on the slot already in use opens or closes the item panel instead.
            if (LevelEditor.CurrentTool is ItemTool tool && tool.ItemIndex == index)
            {
                AnimoUI.TogglePanel(Panels.Item);
            }
            else
            {
                LevelEditor.ItemTool.ItemIndex = index;
                LevelEditor.SetTool(LevelEditorTools.Item);
            }
        }

        private void Update()
        {
            for (var i = 0; i < ItemBoxes.Count; i++)
            {
                var box = ItemBoxes[i];
                var itemVariantId = ItemList.Count <= i ? null : ItemList[i];

                box.SetItem(itemVariantId);
                box.IsSelected = LevelEditor.CurrentTool is ItemTool tool && tool.ItemIndex == i;
            }
        }
    }
}
