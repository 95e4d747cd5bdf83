namespace BrivoRo.Animo.Learning.Sensors
{
    /// <summary>
    /// The form of a sensor's observation: a flat vector, a grid of cells with channels, or a list of
    /// objects with a fixed number of values each.
    /// </summary>
    public enum SensorTypes
    {
        Vector,
        Visual,
        Attention,
    }
}
