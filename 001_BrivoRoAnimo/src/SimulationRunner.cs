namespace BrivoRo.Animo
{
    /// <summary>
    /// Steps the grid that owns it. Partial: the step itself and its observers live with the
    /// intents.
    /// </summary>
    public partial class SimulationRunner
    {
        public SimulationRunner(VoxelGrid grid) => Grid = grid;

        public VoxelGrid Grid { get; }
    }
}
