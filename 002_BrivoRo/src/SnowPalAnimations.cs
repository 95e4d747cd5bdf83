/// <summary>
/// Snow pal animations, a type with no named values.
/// </summary>
public enum SnowPalAnimations
{
}
