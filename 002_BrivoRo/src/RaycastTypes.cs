/// <summary>
/// Raycast targets: a Tile (0) or an Object (1).
/// </summary>
public enum RaycastTypes
{
    Tile,
    Object
}
