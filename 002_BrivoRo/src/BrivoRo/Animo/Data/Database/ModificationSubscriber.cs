/*
 * Callback that receives an item and the kind of modification made to it.
 */
namespace BrivoRo.Animo.Data.Database
{
    public delegate void ModificationSubscriber<in T>(T item, ModificationType modificationType);
}
