/// <summary>
/// Declares no named values, so a field of this type defaults to zero.
/// </summary>
public enum CharacterAnimations
{
}
