namespace BrivoRo.Animo.Objects.Character
{
    /// <summary>
    /// Which actions a learning agent may not pick now; masks[i] is true when the action of value
    /// i is masked. The agent only maps the first seven values (None to DropItem), so the rest are
    /// always masked; None never is.
    /// </summary>
    public static class CharacterActionMask
    {
        public static void ApplyActionMask(CharacterObject character, bool[] masks)
        {
            var canAct = character.IsOnGrid && !character.IsHelpless && !character.IsStunned;
            for (var i = 0; i < masks.Length; i++)
            {
                var action = (CharacterObject.Actions)i;
                masks[i] = action switch
                {
                    CharacterObject.Actions.None => false,
                    CharacterObject.Actions.Up or CharacterObject.Actions.Right or CharacterObject.Actions.Down or CharacterObject.Actions.Left => !canAct,
                    CharacterObject.Actions.GrabItem => !canAct || character.HeldObject == null && !HasSomethingToReach(character),
                    CharacterObject.Actions.DropItem => !canAct || character.HeldObject == null,
                    _ => true,
                };
            }
        }

        private static bool HasSomethingToReach(CharacterObject character)
        {
            var grid = character.Grid;
            return grid.GetObjectsAt(character.Transform.FrontCell).Count > 0 || grid.GetObjectsAt(character.Cell).Count > 1;
        }
    }
}
