/*
 * Each frame, box i is paired with library character i. The box shows when that character is
 * unlocked in common save data or is the one selected on the grid. It also receives the
 * character's id, or null when there is none.
 */
using System.Collections.Generic;

namespace BrivoRo.Animo.Unity.UI
{
    public class CharacterBar : AnimoUIElement
    {
        public List<CharacterBox> CharacterBoxes = new List<CharacterBox>();

        private void Update()
        {
            var allCharacters = PrefabLibrary.Instance.Characters;

            for (int i = 0; i < CharacterBoxes.Count; i++)
            {
                var box = CharacterBoxes[i];
                // Boxes beyond the library's character count get null, which hides them.
                var character = i < allCharacters.Count ? allCharacters[i] : null;

                var isCharUnlocked = character != null && CommonSaveData.IsCharacterUnlocked(character.Id);
                var isHighlighted = character != null && (LevelEditor.GridSelection.CurrentBehaviour as CharacterBehaviour)?.Character.CharacterId == character.Id;

                box.IsShowing = isCharUnlocked || isHighlighted;
                box.SetCharId(character == null ? null : character.Id);
            }
        }
    }
}
