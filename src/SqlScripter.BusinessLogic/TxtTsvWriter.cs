/*
 * Writes items to a tab-separated file: a header line, then one line an item with one value for
 * each formatter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SqlScripter.BusinessLogic
{
    public static class TxtTsvWriter
    {
        public delegate object ValueFormater<T>(T item);

        /// <summary>Writes a header line and one line an item, values separated by tabs, in the invariant culture.</summary>
        public static void SaveTSV<T>(string path, string[] headers, IEnumerable<T> items, ValueFormater<T>[] formaters)
        {
            using (var writer = FolderManager.CreateText(path))
            {
                writer.WriteLine(string.Join("\t", headers));
                foreach (var item in items)
                {
                    // Values follow formatter order; their count is not checked against the
                    // headers.
                    writer.WriteLine(string.Join("\t", formaters.Select(f => Format(f(item)))));
                }
            }
        }

        static string Format(object value)
        {
            // IFormattable values use the invariant culture, so 1234.5 stays "1234.5" whatever the
            // machine's culture; null gives an empty value.
            var text = value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value?.ToString() ?? "";
            // Tabs and line breaks become spaces so a value cannot add a column or a line.
            return text.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }
    }
}
