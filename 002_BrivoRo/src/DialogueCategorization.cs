/*
 * Holds a dialogue's category and the associated assets that Dialogue.LocalizationPrefix reads for
 * that category.
 */
using System;

[Serializable]
public class DialogueCategorization
{
    public DialogueCategories Category;
    public IslandAsset AssociatedIsland;
    public QuestAsset AssociatedQuest;
    public Cinematic AssociatedCinematic;
    public StoryState AssociatedStoryState;
    public ItemVariantId AssociatedItemVariantId;
}
