/// <summary>
/// Ground coordinate kinds; Program asks for Floor positions when it clicks a cell.
/// </summary>
public enum GroundCoordinateTypes
{
    Raw,
    Floor,
    Object
}
