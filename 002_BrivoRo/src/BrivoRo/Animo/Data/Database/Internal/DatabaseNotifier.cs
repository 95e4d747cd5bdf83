/*
 * Collects table modifications and hands them to the database in one batch once the outermost
 * notification scope closes. Each ModificationNotifier raises a shared PendingNotifiers count when
 * built and lowers it on Dispose. Changes reported through any open notifier go into the shared
 * PendingNotifications list. When the count drops back to zero, the list goes to
 * AnimoDatabase.OnNotifierFlushed and is then cleared, so nested scopes produce a single batch.
 */
using System;
using System.Collections.Generic;

namespace BrivoRo.Animo.Data.Database.Internal
{
    internal class DatabaseNotifier
    {
        private readonly AnimoDatabase _database;

        /// <summary>
        /// Number of ModificationNotifier scopes still open; a flush happens only when this returns
        /// to zero.
        /// </summary>
        internal int PendingNotifiers;
        internal readonly List<Modification> PendingNotifications = new();

        public DatabaseNotifier(AnimoDatabase database)
        {
            _database = database;
        }
        
        internal void FlushModifications(List<Modification> pendingNotifications)
        {
            _database.OnNotifierFlushed(pendingNotifications);
            // The database receives this same list instance, which is cleared as soon as it
            // returns, so anything it needs from the list must be copied during the call.
            PendingNotifications.Clear();
        }

        internal void Notify(Modification modification) =>
            PendingNotifications.Add(modification);
    }
    
    internal readonly struct Modification
    {
        public ITable Table { get; }
        public object Item { get; }
        public ModificationType ModificationType { get; }

        public Modification(ITable table, object item, ModificationType modificationType)
        {
            Table = table;
            Item = item;
            ModificationType = modificationType;
        }
    }

    internal readonly struct ModificationNotifier : IDisposable
    {
        /// <summary>
        /// Null when the notifier was created without a table; every Modification it records then
        /// carries a null Table.
        /// </summary>
        private ITable Table { get; }
        private DatabaseNotifier DatabaseNotifier { get; }
        
        public ModificationNotifier(DatabaseNotifier notifier, ITable table = null)
        {
            Table = table;
            DatabaseNotifier = notifier;
            DatabaseNotifier.PendingNotifiers++;
        }

        public void Dispose()
        {
            DatabaseNotifier.PendingNotifiers--;
            // Inner scopes only lower the count; with two nested notifiers, the first Dispose
            // leaves 1 and returns, and the second reaches 0 and flushes.
            if (DatabaseNotifier.PendingNotifiers > 0) return;
            // The count has already been lowered here, so a value below zero means more Dispose
            // calls than constructions.
            if (DatabaseNotifier.PendingNotifiers < 0) throw new Exception("Notifier has been disposed more than once;");
            DatabaseNotifier.FlushModifications(DatabaseNotifier.PendingNotifications);
        }

        public void Notify(object item, ModificationType modificationType) =>
            DatabaseNotifier.Notify(new Modification(Table, item, modificationType));
    }
}
