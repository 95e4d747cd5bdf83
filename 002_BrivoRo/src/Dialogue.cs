/*
 * A dialogue asset: an ordered list of phrases that DialogueManager plays one at a time, with a
 * one-time flag, items its spawn actions can create, and a categorization that builds its
 * localization key prefix. Its id is the asset name, so the saved "has been said" state follows
 * that name.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Animo/Dialogue")]
public class Dialogue : ScriptableObject
{
   public DialogueCategorization Categorization = new DialogueCategorization();
   public int OverrideAnimation = 0;

   public bool OneTimeOnly = true;

   public string DialogueId => name;

   public List<ItemVariantId> SpawnableItems = new List<ItemVariantId>();

   public bool HasBeenSaid => CommonSaveData.HasSaidDialogue(DialogueId);

   public List<DialoguePhrase> Phrases = new List<DialoguePhrase>();

   private void OnValidate()
   {
      // Make sure all phrases have unique ids;
      foreach (var phrase in Phrases)
      {
         // Bumps this phrase's Id until no other phrase shares it. For example, ids A=1, B=1, C=2
         // make A go to 2, collide with C, then settle on 3, giving 3, 1, 2.
         while (Phrases.Exists(it => it != phrase && it.Id == phrase.Id))
         {
            phrase.Id++;
         }
      }
   }

   public string LocalizationPrefix
   {
      get
      {
         // An exception thrown while building the prefix, such as reading from an unset associated
         // asset, is written to the console and returns null, the same as an unknown category.
         try
         {
            return Categorization.Category switch
            {
               DialogueCategories.Island => $"Islands/{Categorization.AssociatedIsland.SaveId}/Dialogue/",
               DialogueCategories.Quest => $"Islands/{Categorization.AssociatedIsland.SaveId}/Quests/{Categorization.AssociatedQuest.QuestId}/Dialogue/",
               DialogueCategories.Tutorial => "Tutorial/Dialogue/",
               DialogueCategories.Cinematic => $"Cinematics/{Categorization.AssociatedCinematic.CinematicId}/Dialogue/",
               DialogueCategories.Incidental => "Incidental/Dialogue/",
               DialogueCategories.Unused => "Unused/Dialogue/",
               DialogueCategories.StoryState => $"StoryState/{Categorization.AssociatedStoryState.name}/Dialogue/",
               DialogueCategories.Items => $"Items/{Categorization.AssociatedItemVariantId.Item}/Variants/{Categorization.AssociatedItemVariantId.VariantIndex}/Dialogue/",
               _ => null
            };
         }
         catch (System.Exception e)
         {
            System.Console.WriteLine(e);
            return null;
         }
      }
   }
}
