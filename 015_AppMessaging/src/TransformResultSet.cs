/*
 * Wraps a result set and passes each inner row through a transform listener, which may keep,
 * change, drop or expand the row. Next either steps through rows buffered from an earlier
 * expansion or pulls the next inner row. GetMetadata runs the listener's start step once and
 * caches the resulting columns. Movement is forward only.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	sealed class TransformResultSet : IResultSet
	{
      private SqlParser query;
      private ITransformListener transform;
      private IResultSet inner;
      private ColumnInfo[] metadata;
      /// <summary>
      /// Holds the rows produced by expanding one inner row; rowIndex points at the row returned
      /// last.
      /// </summary>
      private TransformRow[] transformedRows;
      private TransformEventArgs eventArgs;
      private Object[] values;
      private int rowIndex;
      private TransformRow current = null;

      public TransformResultSet(ITransformListener transform, SqlParser query, IResultSet rs) 
      {
        this.query = query;
        this.transform = transform;
        this.inner = rs;
        // The event args object is reused for every row, so its Row carries over
        // between calls to Next.
        this.eventArgs = new TransformEventArgs(this.query, this.inner.GetMetadata());
        this.values = new Object[this.inner.GetMetadata().Length];
      }

      public bool Previous()
      {
        return false;
      }

      public bool Next()
      {
        this.current = null;

        // Draining an expansion of three rows: calls return indexes 1 and 2, then index 3 clears
        // the buffer and reading resumes from the inner set.
        if (this.transformedRows != null)
        {
          this.rowIndex = (this.rowIndex + 1);
          if (this.rowIndex < this.transformedRows.Length)
          {
            this.current = this.transformedRows[this.rowIndex];
            return true;
          }
          this.transformedRows = null;
          this.rowIndex = -1;
        }
        while (this.inner.Next())
        {
          if (this.eventArgs.Row == null)
          {
            this.eventArgs.Row = new TransformRow(ReadValues());
          }
          else
          {
            this.eventArgs.Row.Values = ReadValues();
          }
          this.eventArgs.TransformedRows = null;
          this.transform.OnEnd(this.eventArgs);
          // With no replacement rows, the shared Row is returned, including any edits the listener
          // made to it in place.
          if (this.eventArgs.TransformedRows == null)
          {
            this.current = this.eventArgs.Row;
            return true;
          }
          // An empty array drops the inner row, and the loop moves on to the next inner row.
          if (this.eventArgs.TransformedRows.Length == 0)
          {
            continue;
          }
          this.transformedRows = this.eventArgs.TransformedRows;
          this.rowIndex = 0;
          this.current = this.transformedRows[0];
          return true;
        }
        return false;
      }

      public bool Absolute(int i)
      {
        return false;
      }

      public void Close()
      {
        this.inner.Close();
      }

      public ColumnInfo[] GetMetadata()
      {
        if (this.metadata == null)
        {
          this.transform.OnStart(this.eventArgs);
          this.metadata = (this.eventArgs.TransformedColumns == null ? this.inner.GetMetadata() : this.eventArgs.TransformedColumns);
        }
        return this.metadata;
      }

      public Object GetValue(int i)
      {
        // Valid only after Next has returned true; otherwise current is null.
        return this.current.Values[i];
      }

      public Object GetValue(int i, int pbTransformID)
      {
        throw new Exception("Transform does not support getting value with specified type");
      }

      public int GetColumnCount()
      {
        try
        {
          // Any failure while building the metadata is reported as zero columns.
          return GetMetadata().Length;
        }
        catch (Exception) {}
        return 0;
      }

      public int GetRowsAffected()
      {
        return this.inner.GetRowsAffected();
      }

      public void AddNextPageWatcher(INextPageWatcher watcher) {}

      /// <summary>
      /// One array is refilled for every inner row, so a row kept from an earlier call has its
      /// values overwritten.
      /// </summary>
      private Object[] ReadValues()
      {
        int i = this.values.Length;
        for (int j = 0; j < i; j++)
        {
          this.values[j] = this.inner.GetValue(j);
        }
        return this.values;
      }
    }
}
