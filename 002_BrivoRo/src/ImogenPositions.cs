/// <summary>
/// Imogen's positions; Laying is the only value and the default.
/// </summary>
public enum ImogenPositions
{
    Laying
}
