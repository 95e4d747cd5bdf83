/// <summary>
/// Values of the animator's CharacterAction integer; 0 is left for no action.
/// </summary>
public enum CharacterActions
{
    Walk = 1,
    Turn,
    Blocked,
    Pickup,
    PickUpFail,
    UseHeldObject,
    UseNothing,
    SpecialAction,
    Press,
    Catch,
    ReceiveHit
}
