/*
 * Reports each occurrence in a text of a string key taken from each of a set of items, giving one
 * result per occurrence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlScripter.Analyzer
{
    public class SearchResult<T>
    {
        public SearchResult(T item)
        {
            Item = item;
        }

        public T Item { get; }
    }

    /// <summary>Finds every occurrence of a set of keys in a text.</summary>
    public class Searcher<T>
    {
        readonly List<KeyValuePair<string, T>> keys;
        readonly StringComparison comparison;

        Searcher(IEnumerable<T> items, Func<T, string> keySelector, StringComparison comparison)
        {
            // Items with an empty key are dropped, because IndexOf finds an empty string at every
            // position.
            keys = items.Select(t => new KeyValuePair<string, T>(keySelector(t), t)).Where(t => t.Key.Length > 0).ToList();
            this.comparison = comparison;
        }

        public static Searcher<T> CreateCaseSensitive(IEnumerable<T> items, Func<T, string> keySelector)
        {
            // Ordinal comparison: case must match exactly and culture is not used.
            return new Searcher<T>(items, keySelector, StringComparison.Ordinal);
        }

        public IEnumerable<SearchResult<T>> FindAll(string text)
        {
            foreach (var key in keys)
            {
                // Resuming at index + 1 counts overlapping occurrences, so key aa in aaa gives two
                // results. Results come grouped by key in item order, not in text order.
                for (int index = text.IndexOf(key.Key, comparison); index != -1; index = text.IndexOf(key.Key, index + 1, comparison))
                    yield return new SearchResult<T>(key.Value);
            }
        }
    }
}
