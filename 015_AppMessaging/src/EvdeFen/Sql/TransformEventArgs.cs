/*
 * Carries the data of a row transform event. The parser and input columns are fixed at
 * construction, while the current row, transformed columns and transformed rows are public fields
 * that can be set. TransformRow wraps one row's values as an object array.
 */
using System;

namespace EvdeFen.Sql
{
  public sealed class TransformEventArgs : EventArgs
  {
    public readonly SqlParser Query;
    public readonly ColumnInfo[] Columns;
    public TransformRow Row;
    public ColumnInfo[] TransformedColumns;
    public TransformRow[] TransformedRows;

    public TransformEventArgs(SqlParser query, ColumnInfo[] columns)
    {
      this.Query = query;
      this.Columns = columns;
    }

    /// <summary>
    /// Each of these four methods casts its argument to System.Version and returns the Major
    /// number. A non-Version argument throws InvalidCastException, and null throws
    /// NullReferenceException.
    /// </summary>
    internal static int Ⴓ<T0>(T0 version, char key1, char key2) where T0 : class
    {
        return ((System.Version)(object)version).Major;
    }

    internal static int GetMajorVersion<T0>(T0 version, char key1, char key2) where T0 : class
    {
        return ((System.Version)(object)version).Major;
    }

    internal static int FormatVersionPart<T0>(T0 version, char key1, char key2) where T0 : class
    {
        return ((System.Version)(object)version).Major;
    }

    internal static int CastValue<T0>(T0 version, char key1, char key2) where T0 : class
    {
        return ((System.Version)(object)version).Major;
    }
  }

  public sealed class TransformRow
  {
    public object[] Values;

    public TransformRow(object[] values)
    {
      Values = values;
    }
  }
}
