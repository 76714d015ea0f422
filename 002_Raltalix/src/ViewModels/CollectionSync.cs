/*
 * Updates an ObservableCollection in place to match a new list, comparing items by reference, so
 * bound views get removals, moves and inserts instead of a reset. SyncBy maps models to items,
 * reusing an existing item with the same key when the reuse test passes, then passes the result to
 * SyncTo. SameData compares two values by their JSON text.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Text.Json;
using Raltalix.Core.Api;

namespace Raltalix.ViewModels;
    public static class CollectionSync
    {
        public static void SyncTo<T>(this ObservableCollection<T> target, IReadOnlyList<T> source) where T : class
        {
            var sourceSet = new HashSet<T>(source, ReferenceEqualityComparer.Instance);
            // Walks backward so removals do not shift the indexes still to visit.
            for (var i = target.Count - 1; i >= 0; i--)
                if (!sourceSet.Contains(target[i])) target.RemoveAt(i);

            // Each pass makes position i match the source, searching only after i because earlier
            // slots are settled. For target [B,A] and source [A,B], A is found at 1 and moved to
            // 0.
            for (var i = 0; i < source.Count; i++)
            {
                var item = source[i];
                if (i < target.Count && ReferenceEquals(target[i], item)) continue;
                var current = IndexOf(target, item, i + 1);
                if (current >= 0) target.Move(current, i);
                else target.Insert(i, item);
            }
        }

        public static void SyncBy<TItem, TModel, TKey>(this ObservableCollection<TItem> target, IEnumerable<TModel> models,
            Func<TItem, TKey> itemKey, Func<TModel, TKey> modelKey, Func<TModel, TItem> create, Func<TItem, TModel, bool> reuse) where TItem : class
        {
            var existing = new Dictionary<TKey, TItem>();
            // When keys repeat, TryAdd keeps the first item and ignores later ones.
            foreach (var item in target) existing.TryAdd(itemKey(item), item);
            SyncTo(target, models.Select(m => existing.TryGetValue(modelKey(m), out var item) && reuse(item, m) ? item : create(m)).ToList());
        }

        /// <summary>
        /// Values count as equal only when their serialized text under ApiJson.Options matches
        /// exactly.
        /// </summary>
        public static bool SameData<T>(T a, T b) => JsonSerializer.Serialize(a, ApiJson.Options) == JsonSerializer.Serialize(b, ApiJson.Options);

        private static int IndexOf<T>(ObservableCollection<T> list, T item, int start) where T : class
        {
            for (var i = start; i < list.Count; i++) if (ReferenceEquals(list[i], item)) return i;
            return -1;
        }
    }
