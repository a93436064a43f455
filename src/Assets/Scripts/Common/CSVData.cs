/*
 * Parses delimited text into a list of records, each a dictionary from trimmed column name to
 * trimmed cell. Read replaces any earlier records; FindRecord then searches them in row order.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Common
{
    /// <summary>
    /// A table read from text: the first row names the columns, each later row is a record.
    /// </summary>
    internal class CSVData
    {
        private readonly string columnSeparator;
        private readonly string rowSeparator;
        private readonly List<Dictionary<string, string>> records = new List<Dictionary<string, string>>();

        public CSVData(string columnSeparator, string rowSeparator)
        {
            this.columnSeparator = columnSeparator;
            this.rowSeparator = rowSeparator;
        }

        public void Read(string text)
        {
            records.Clear();
            // Empty rows are dropped, so blank lines and a trailing separator add no record; text
            // with no rows leaves the table empty.
            var rows = text.Split(new[] { rowSeparator }, StringSplitOptions.RemoveEmptyEntries);
            if (rows.Length == 0)
                return;
            var columns = rows[0].Split(new[] { columnSeparator }, StringSplitOptions.None);
            for (int i = 1; i < rows.Length; i++)
            {
                var cells = rows[i].Split(new[] { columnSeparator }, StringSplitOptions.None);
                var record = new Dictionary<string, string>();
                // A short row fills only the columns it has and extra cells are ignored: header
                // "a;b;c" with row "1;2" gives {a:1, b:2}.
                for (int c = 0; c < columns.Length && c < cells.Length; c++)
                    record[columns[c].Trim()] = cells[c].Trim();
                records.Add(record);
            }
        }

        /// <summary>
        /// The first record whose column holds the value, or null.
        /// </summary>
        public Dictionary<string, string> FindRecord(string column, string value)
        {
            string cell;
            // The match is exact, so the value must be given already trimmed.
            return records.Find(r => r.TryGetValue(column, out cell) && cell == value);
        }
    }
}
