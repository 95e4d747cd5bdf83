/*
 * Keeps items of one type in memory, keyed by an id that the subclass derives from each item
 * through GetId. Update, Delete and Clear each open a notifier from the database and record what
 * they changed. When the notifier is disposed at the end of the method, the batch flushes if no
 * outer scope is still open. ITable.OnModification passes a delivered change on to the
 * TableModified subscribers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BrivoRo.Animo.Data.Database.Internal;

namespace BrivoRo.Animo.Data.Database.Tables
{
    public abstract class Table<TKey, TValue> : IEnumerable<TValue>, ITable
        where TKey : IEquatable<TKey>
        where TValue : class
    {
        protected abstract TKey GetId(TValue value);
        
        public AnimoDatabase Database { get; }
        
        private readonly Dictionary<TKey, TValue> _itemDict;
        public IReadOnlyDictionary<TKey, TValue> Items => _itemDict;
        public event ModificationSubscriber<TValue> TableModified;

        protected Table(AnimoDatabase database)
        {
            Database = database;
            _itemDict = new Dictionary<TKey, TValue>();
        }

        public virtual TValue Get(TKey id)
        {
            // This returns null for a null key of a reference type, because Dictionary.TryGetValue
            // would throw on it; for value-type keys the check is always false.
            if (id == null) return null;
            return _itemDict.TryGetValue(id, out var item) ? item : null;
        }

        public virtual TValue Update(TValue newItem)
        {
            using var notifier = GetNotifier();
            var oldItem = Get(GetId(newItem));
            // If the stored object is this same reference, the change is an Update and the
            // dictionary is not written. If nothing is stored under the id, it is New. A different
            // instance under the same id is an Overwrite.
            var modificationType = ReferenceEquals(oldItem, newItem) ? ModificationType.Update 
                : oldItem == null ? ModificationType.New : ModificationType.Overwrite;

            if (modificationType != ModificationType.Update)
                _itemDict[GetId(newItem)] = newItem;

            // Validate runs after the item is stored, so an override that throws leaves the item
            // in place with no notification recorded for it.
            Validate(newItem);
            notifier.Notify(newItem, modificationType);
            return newItem;
        }

        public virtual TValue Delete(TKey id)
        {
            using var notifier = GetNotifier();
            var value = Get(id);
            // If the id is missing, the method returns null and records nothing.
            if (value == null) return null;
            _itemDict.Remove(id);
            notifier.Notify(value, ModificationType.Delete);
            return value;
        }

        public virtual void Validate(TValue data)
        {
        }

        public virtual void Clear()
        {
            using var notifier = GetNotifier();
            // A Delete is reported for each item before the dictionary is cleared, because
            // clearing while foreach runs over it would break the enumeration.
            foreach (var value in this) notifier.Notify(value, ModificationType.Delete);
            _itemDict.Clear();
        }
        
        private protected ModificationNotifier GetNotifier() => Database.GetNotifier(this);

        void ITable.OnModification(object item, ModificationType modificationType)
        {
            // The event field is null when no handler is attached.
            if (TableModified == null) return;
            foreach (var subscriber in TableModified.GetInvocationList())
            {
                try
                {
                    if (subscriber is not ModificationSubscriber<TValue> notifier) continue;
                    notifier((TValue)item, modificationType);
                }
                catch (Exception e)
                {
                    // The exception is logged and rethrown, so any subscribers later in the list
                    // are not called for this change.
                    Console.WriteLine(e);
                    throw;
                }
            }
        }

        /// <summary>
        /// This public method returns the dictionary's struct enumerator, so a foreach over the
        /// table directly avoids boxing.
        /// </summary>
        public Dictionary<TKey, TValue>.ValueCollection.Enumerator GetEnumerator() => _itemDict.Values.GetEnumerator();
        IEnumerator<TValue> IEnumerable<TValue>.GetEnumerator() => _itemDict.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _itemDict.Values.GetEnumerator();
    }
}
