namespace BrivoRo.Animo.Data.Database
{
    /// <summary>
    /// A table that hears, after the batch has been written to disk, of each change made to it.
    /// </summary>
    public interface ITable
    {
        void OnModification(object item, ModificationType modificationType);
    }
}
