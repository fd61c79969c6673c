/*
 * Reads tab-separated listings into rows whose columns are looked up by header name. Load maps
 * each header to its index in Fields. Every row shares that map through its Dataset reference and
 * keeps only its own split values. The typed getters parse with the invariant culture, so the
 * number format does not depend on the machine's locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SqlScripter.BusinessLogic;

namespace SqlScripter.BusinessEntity
{
    /// <summary>
    /// A tab separated file: a header line of column names, then one row a line.
    /// </summary>
    public class TsvDataset
    {
        public Dictionary<string, int> Fields { get; } = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        public List<TsvRow> Rows { get; } = new List<TsvRow>();

        /// <summary>Reads a .tsv or .tab file; a missing file gives an empty dataset.</summary>
        public static TsvDataset Load(string path)
        {
            var dataset = new TsvDataset();
            // Splitting on \n and trimming \r accepts both line-end styles. Blank lines, including
            // a trailing one, are dropped and never become rows.
            var lines = FolderManager.ReadAllText(path, false).Split('\n').Select(t => t.TrimEnd('\r')).Where(t => t.Length > 0).ToList();
            if (lines.Count == 0)
                return dataset;

            var headers = lines[0].Split('\t');
            for (int i = 0; i < headers.Length; i++)
                dataset.Fields[headers[i]] = i;

            dataset.Rows.AddRange(lines.Skip(1).Select(line => new TsvRow(dataset, line.Split('\t'))));
            return dataset;
        }

        /// <summary>A file with the columns Name and Value, as a dictionary.</summary>
        public Dictionary<string, string> ToDictionary()
        {
            var result = new Dictionary<string, string>();
            foreach (var row in Rows)
                result[row.GetString("Name")] = row.GetString("Value");
            return result;
        }
    }

    public class TsvRow
    {
        readonly string[] values;

        public TsvRow(TsvDataset dataset, string[] values)
        {
            Dataset = dataset;
            this.values = values;
        }

        public TsvDataset Dataset { get; }

        public string GetString(string column)
        {
            // An unknown column throws KeyNotFoundException. A row shorter than the header gives
            // "" for its missing columns: the line a under the headers Name and Value reads Value
            // as "".
            var index = Dataset.Fields[column];
            return index < values.Length ? values[index] : "";
        }

        /// <summary>
        /// Parse throws FormatException on an empty or non-numeric value, including the "" of a
        /// missing trailing column.
        /// </summary>
        public long GetLong(string column) => long.Parse(GetString(column), CultureInfo.InvariantCulture);

        public int GetInt(string column) => int.Parse(GetString(column), CultureInfo.InvariantCulture);

        public double GetDouble(string column) => double.Parse(GetString(column), CultureInfo.InvariantCulture);
    }
}
