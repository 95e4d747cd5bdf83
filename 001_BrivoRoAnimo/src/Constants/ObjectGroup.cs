namespace BrivoRo.Animo.Constants
{
    public enum ObjectGroup
    {
        Items = 0,
        Actors = 1,
        Obstacles = 2,

        /// <summary>
        /// Objects that fill a cell rather than stand in it (fire, paint, markers): they share a
        /// cell with anything.
        /// </summary>
        Mediums = 3,
    }
}
