namespace BrivoRo.Animo.Objects.Character
{
    public partial class CharacterObject
    {
        /// <summary>
        /// What a character can be told to do in a step. The first seven are the learning agent's
        /// action branch (AnimoAgent maps index i to value i): Up walks forward, Right and Left
        /// turn, Down turns around, GrabItem interacts with what is in front (pets, taps, grabs or
        /// swaps, else uses the held item), DropItem puts the held item down in front. The rest are
        /// the player's and the interface's names; every value is distinct so that the action
        /// spec (Enum.GetValues) and the action mask (EnumUtils.Values) have the same length.
        /// </summary>
        public enum Actions
        {
            None = 0,
            Up = 1,
            Right = 2,
            Down = 3,
            Left = 4,
            GrabItem = 5,
            DropItem = 6,
            MoveForward = 7,
            MoveBackwards = 8,
            TurnLeft = 9,
            TurnRight = 10,
            TurnAround = 11,
            IdleTurn = 12,
            Interact = 13,
            UseItem = 14,
            Grab = 15,
            Use = 16,
            Talk = 17,
            Blank = 18,
        }
    }
}
