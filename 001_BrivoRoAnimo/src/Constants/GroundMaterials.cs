namespace BrivoRo.Animo.Constants
{
    /// <summary>
    /// What a cell's ground is. Empty is a stored cell without a material of its own and reads as
    /// Ground under a floor; Air is what lies outside the grid or under a cell without a floor.
    /// </summary>
    public enum GroundMaterials
    {
        Empty = 0,
        Ground = 1,
        Grass = 2,
        Water = 3,
        DeepWater = 4,
        Lava = 5,
        Air = 6,
    }
}
