/*
 * Minimal in-memory table: an ordered column list, plus rows stored as DataRows keyed by those
 * column names.
 */
using System;
using System.Collections.Generic;

public class DataTable
{
    public List<string> Columns { get; set; }

    public List<DataRow> Rows { get; set; }

    public DataRow this[int row]
    {
        get {
            return this.Rows [row];
        }
    }

    public DataTable ()
    {
        Columns = new List<string> ();
        Rows = new List<DataRow> ();
    }

    /// <summary>
    /// Values are matched to columns by position. A count mismatch throws before any row is built.
    /// If column names repeat, the later value overwrites the earlier one in the row.
    /// </summary>
    public void AddRow (object[] values)
    {
        if (values.Length != this.Columns.Count) {
            throw new IndexOutOfRangeException (
                "The number of values in the row must match the number of column");
        }

        var row = new DataRow ();
        for (int i = 0; i < values.Length; i++) {
            row [this.Columns [i]] = values [i];
        }
        this.Rows.Add (row);
    }
}
