/*
 * Wraps an inner result set Ⴄ and turns each of its rows into zero or more combinations over the
 * column resolvers in Ⴃ. Next pulls rows through FetchNextRow, which marks every resolver strict
 * and stacks them in pendingResolvers; AdvanceCombination then moves resolvers onto Ⴓ, and
 * Backtrack unwinds Ⴓ, until a combination is settled or none is left. Column values come from the
 * per-column readers, either read directly or converted from the reader's name string. Only
 * forward movement is supported.
 */
using EvdeFen.Sql;
using MelmeTro.core;
using System;
using TDS.Core;

#nullable disable
namespace DataAccess
{
  internal sealed class WrappedResultSet : CBaseResultSet
  {
    /// <summary>
    /// One reader per output column; its length sets the column count and the valid iCol range.
    /// </summary>
    private IResultReader[] readers;
    /// <summary>
    /// Zero-based count of combinations returned so far; -1 before the first.
    /// </summary>
    private int rowIndex;
    /// <summary>
    /// Resolvers not yet settled for the current row. Ⴓ holds the nullable ones already settled.
    /// </summary>
    private j2cs.JavaStack<IColumnResolver> pendingResolvers;
    private bool convertOption;

    /// <summary>
    /// Runs once, before any instance is created.
    /// </summary>
    static WrappedResultSet()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }

    /// <summary>
    /// readers must be assigned before BuildColumnInfo runs. Ⴐ = true makes the first Next fetch a
    /// row before it looks for a combination.
    /// </summary>
    public WrappedResultSet(IResultSet inner, ICoreConnection connection, IResultReader[] readers, IColumnResolver[] resolvers)
      : base((SqlStatement) null, connection, (EvdeFenStatement) null)
    {
      this.Ⴄ = inner;
      this.readers = readers;
      this.Ⴃ = resolvers;
      this.Ⴐ = true;
      this.pendingResolvers = new j2cs.JavaStack<IColumnResolver>();
      this.Ⴓ = new j2cs.JavaStack<IColumnResolver>();
      this.rowIndex = -1;
      this._columnInfo = this.BuildColumnInfo();
      this.convertOption = connection.GetConnectionPropertyAsBoolean(TDS_Token.DecodeCachedString(typeof (DataReaderProxies), 3, 1094168910), false);
    }

    public override bool Previous()
    {
      return false;
    }

    public override bool Next()
    {
      if (this.Ⴐ && !this.FetchNextRow())
        return false;
      // Ⴐ is left false after a hit, so the next call looks for another combination on the same
      // inner row instead of fetching.
      bool found = this.AdvanceCombination();
      this.Ⴐ = !found;
      while (!found && this.FetchNextRow())
        found = this.AdvanceCombination();
      if (found)
        ++this.rowIndex;
      return found;
    }

    public override bool Absolute(int row)
    {
      return false;
    }

    public override void Close() => this.Ⴄ.Close();

    public override int GetRow()
    {
      return this.rowIndex;
    }

    public override int GetRowsAffected() => this.Ⴄ.GetRowsAffected();

    public override void AddNextPageWatcher(INextPageWatcher nextPageWatcher) => this.Ⴄ.AddNextPageWatcher(nextPageWatcher);

    public override CBaseResultSet CloneInstance()
    {
      // The clone shares Ⴄ and the same reader and resolver arrays, so strictness changes on one
      // affect the other.
      return new WrappedResultSet(this.Ⴄ, this._dataConnection, this.readers, this.Ⴃ);
    }

    protected internal override object GetObjectAsType(
      int iCol,
      int type_as_tds_or_client,
      int detectedType)
    {
      if (iCol < 0 || iCol >= this.readers.Length)
        return (object) null;
      IResultReader reader = this.readers[iCol];
      if (reader.HasNext())
        return reader.ReadValue(this.Ⴄ, type_as_tds_or_client);
      string s = reader.ReadName(this.Ⴄ);
      // For -99, the column's own data type from _columnInfo is used.
      if (type_as_tds_or_client == -99)
        type_as_tds_or_client = this._columnInfo[iCol].GetDataType();
      try
      {
        return this._clientValueConverter.ConvertToObject(s, type_as_tds_or_client, detectedType, this.convertOption);
      }
      catch (Exception ex)
      {
        // A conversion error is rethrown unless the type allows errors to be ignored. In that case
        // it is logged when the logger is an ILogger, and null is returned.
        if (!this.AllowIgnoreTypeError(type_as_tds_or_client))
          throw;
        if (this._dataConnection != null)
        {
          ILogger logger = this._dataConnection.GetLogger() as ILogger;
          if (logger != null)
            logger.Log(0, ResponseParser.DecodeStringAlternate(6, 333513044, '÷'), ProtocolException.FormatException(ex));
        }
        return (object) null;
      }
    }

    private ColumnInfo[] BuildColumnInfo()
    {
      ColumnInfo[] columns = new ColumnInfo[this.readers.Length];
      for (int index = 0; index < columns.Length; ++index)
        columns[index] = this.readers[index].GetColumnInfo();
      return columns;
    }

    private bool Backtrack()
    {
      // A nullable resolver stays on Ⴓ and ends the unwind. Non-nullable ones are relaxed and
      // queued again. An empty Ⴓ returns false.
      while (!this.Ⴓ.Empty())
      {
        IColumnResolver resolver = (IColumnResolver) this.Ⴓ.Pop();
        if (resolver.IsNullable())
        {
          this.Ⴓ.Push(resolver);
          return true;
        }
        resolver.SetStrict(false);
        this.pendingResolvers.Push(resolver);
      }
      return false;
    }

    private bool AdvanceCombination()
    {
      while (true)
      {
        if (this.pendingResolvers.Empty())
        {
          if (!this.Backtrack())
            return false;
        }
        else
        {
          IColumnResolver resolver = (IColumnResolver) this.pendingResolvers.Pop();
          if (resolver.IsNullable())
          {
            this.Ⴓ.Push(resolver);
          }
          else
          {
            resolver.SetStrict(false);
            this.pendingResolvers.Push(resolver);
            if (!this.Backtrack())
              return false;
          }
        }
        // A combination is complete only when no resolver is still pending.
        if (this.pendingResolvers.Size() <= 0)
          return true;
      }
    }

    private bool FetchNextRow()
    {
      this.Ⴐ = false;
      bool hasRow = this.Ⴄ.Next();
      this.pendingResolvers.Clear();
      this.Ⴓ.Clear();
      // Pushing from the last index down leaves Ⴃ[0] on top, so resolvers are taken in array
      // order.
      for (int index = this.Ⴃ.Length - 1; index >= 0; --index)
      {
        this.Ⴃ[index].SetStrict(true);
        this.pendingResolvers.Push(this.Ⴃ[index]);
      }
      return hasRow;
    }
  }
}
