namespace BrivoRo.Animo.Data.Database
{
    /// <summary>
    /// What a table change did to a row. New and Overwrite are the names the tables use for Insert and
    /// Replace.
    /// </summary>
    public enum ModificationType
    {
        Insert,
        New = Insert,
        Update,
        Replace,
        Overwrite = Replace,
        Delete,
    }
}
