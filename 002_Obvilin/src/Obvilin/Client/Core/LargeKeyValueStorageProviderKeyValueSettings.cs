/*
 * Keeps an in-memory copy of one partition's key/value rows from the local database, and keeps
 * that copy in step with other instances through invalidate events. The constructor subscribes to
 * those events and then loads the whole partition. Reads go straight to the cached dictionary.
 * Writes update the cache first, then replace or delete the database rows, then publish an
 * invalidate event for the key, or a null key after a full clear. The event handler turns a key
 * into a single-entry reload and a null key into a cache clear.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;

namespace Obvilin.Client.Core
{
    public partial class LargeKeyValueStorageProviderKeyValueSettings : IProviderKeyValueSettings
    {
        private readonly Repository.RepositoryFactory repositoryFactory;
        private readonly string providerPartition;
        private readonly IServiceEventsPublisher publisher;
        /// <summary>
        /// Immutable snapshot that is replaced as a whole under allKeysAndValuesLock; readers take
        /// no lock and always see a complete dictionary, never a half-applied change.
        /// </summary>
        private ImmutableDictionary<string, string> allKeysAndValues = ImmutableDictionary<string, string>.Empty;
        private readonly object allKeysAndValuesLock = new object();

        public LargeKeyValueStorageProviderKeyValueSettings(Repository.RepositoryFactory repositoryFactory, string providerPartition, IServiceEventsPublisher publisher, IServiceEventsSubscriber subscriber)
        {
            this.repositoryFactory = repositoryFactory;
            this.providerPartition = providerPartition;
            this.publisher = publisher;
            // Every partition-invalidate event in each batch is handled, and events for
            // other partitions are ignored. A null key clears the cache without reloading it. Any
            // other key reloads just that entry from the database.
            subscriber.SubscribeToEvent(new Action<ServiceEvent[]>(a =>
                {
                    foreach (var ev in a.OfType<LargeKeyValueStoragePartitionInvalidateServiceEvent>().Where(e => e.PartitionName() == this.providerPartition))
                        if (ev.Key() == null)
                            lock (allKeysAndValuesLock)
                                allKeysAndValues = allKeysAndValues.Clear();
                        else
                            RefreshCacheEntry(ev.Key());
                }), StringResolver.GetString(2036256312), new string[0]);
            // Runs after the subscription is registered, so an invalidation that arrives during or
            // after the load is processed by the handler.
            RefreshCache();
        }

        /// <summary>
        /// Replaces the cache with every row of the partition. ToImmutableDictionary throws on a
        /// repeated key, so this load relies on each key having one row, which SetValueCached keeps
        /// by deleting old rows before adding a new one.
        /// </summary>
        private void RefreshCache()
        {
            lock (allKeysAndValuesLock)
                using (var context = this.repositoryFactory())
                    allKeysAndValues = (
                        from item in context.LargeKeyValueStorages
                        where item.Partition == providerPartition
                        select item)
                        .ToImmutableDictionary(a => a.Key, a => a.Value);
        }

        private void RefreshCacheEntry(string key)
        {
            lock (allKeysAndValuesLock)
                using (var context = this.repositoryFactory())
                {
                    var item = (
                        from a in context.LargeKeyValueStorages
                        where a.Partition == providerPartition && a.Key == key
                        select a)
                        .FirstOrDefault();
                    // No row means the key was removed elsewhere, so it is dropped from the cache;
                    // otherwise the cached value is overwritten with the stored one.
                    if (item == null)
                        allKeysAndValues = allKeysAndValues.Remove(key);
                    else
                        allKeysAndValues = allKeysAndValues.SetItem(key, item.Value);
                }
        }

        /// <summary>
        /// Returns the current snapshot; later writes swap the field instead of mutating it, so a
        /// caller holding this dictionary keeps the old contents.
        /// </summary>
        public IReadOnlyDictionary<string, string> AllKeysAndValues { get { return allKeysAndValues; } }

        /// <summary>
        /// Builds a new list on each call from the keys of the current snapshot.
        /// </summary>
        public IReadOnlyList<string> AllKeys { get { return allKeysAndValues.Keys.ToImmutableList(); } }

        public string GetValue(string key, string defaultValue)
        {
            return allKeysAndValues.GetOrDefault(key, defaultValue);
        }

        public void SetValue(string key, string value)
        {
            // An unchanged value skips both the database write and the event, so calling
            // SetValue("a", "1") twice in a row sends one event, not two.
            if (SetValueCached(key, value)) return;

            this.publisher.SendEvent(
                new LargeKeyValueStoragePartitionInvalidateServiceEvent(this.providerPartition, key),
                false);
        }

        /// <summary>
        /// Returns true when the cached value already equals value and nothing was written, and
        /// false after the row has been replaced.
        /// </summary>
        private bool SetValueCached(string key, string value)
        {
            if (allKeysAndValues.GetOrDefault(key) == value) return true;
            lock (allKeysAndValuesLock)
                allKeysAndValues = allKeysAndValues.SetItem(key, value);
            using (var context = repositoryFactory())
            {
                // Every existing row for this partition and key is deleted before one new row with
                // a fresh ID is added, so two leftover rows for a key end up as one.
                var oldItems =
                    (from a in context.LargeKeyValueStorages
                     where a.Partition == this.providerPartition && a.Key == key
                     select a)
                     .ToArray();
                foreach (var oldItem in oldItems)
                    context.LargeKeyValueStorages.Remove(oldItem);
                context.LargeKeyValueStorages.Add(new LocalDatabase.LargeKeyValueStorage
                    {
                        LargeKeyValueStorageID = Guid.NewGuid(),
                        Partition = providerPartition,
                        Key = key,
                        Value = value
                    });
                context.SaveChanges();
            }
            return false;
        }

        public void RemoveKey(string key)
        {
            // A key absent from the cache is treated as absent from the database: no delete runs
            // and no event is sent.
            if (!allKeysAndValues.ContainsKey(key)) return;
            lock (allKeysAndValuesLock)
                allKeysAndValues = allKeysAndValues.Remove(key);
            using (var context = repositoryFactory())
            {
                var oldItems =
                    (from a in context.LargeKeyValueStorages
                     where a.Partition == this.providerPartition && a.Key == key
                     select a)
                     .ToArray();
                foreach (var oldItem in oldItems)
                    context.LargeKeyValueStorages.Remove(oldItem);
                context.SaveChanges();
            }
            this.publisher.SendEvent(
                new LargeKeyValueStoragePartitionInvalidateServiceEvent(this.providerPartition, key),
                false);
        }

        public void RemoveAllKeys()
        {
            // When the cache is empty, nothing is deleted and no event is sent.
            if (allKeysAndValues.IsEmpty) return;
            lock (allKeysAndValuesLock)
                allKeysAndValues = allKeysAndValues.Clear();
            using (var context = repositoryFactory())
            {
                var oldItems =
                    (from a in context.LargeKeyValueStorages
                     where a.Partition == this.providerPartition
                     select a)
                     .ToArray();
                foreach (var oldItem in oldItems)
                    context.LargeKeyValueStorages.Remove(oldItem);
                context.SaveChanges();
            }
            // The null key makes the constructor's handler clear the cache instead of reloading a
            // single entry.
            this.publisher.SendEvent(
                new LargeKeyValueStoragePartitionInvalidateServiceEvent(this.providerPartition, null),
                false);
        }
    }
}
