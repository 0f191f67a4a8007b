/*
 * Row of named values in which a missing column reads as null instead of throwing.
 */
using System.Collections.Generic;

public class DataRow : Dictionary<string, object>
{
    /// <summary>
    /// Hides the base indexer, so this lenient lookup applies only through a DataRow-typed
    /// reference. The setter adds the key or overwrites it.
    /// </summary>
    public new object this[string column]
    {
        get {
            if (ContainsKey (column)) {
                return base [column];
            }
            return null;
        }
        set {
            if (ContainsKey (column)) {
                base [column] = value;
            }
            else {
                Add (column, value);
            }
        }
    }
}
