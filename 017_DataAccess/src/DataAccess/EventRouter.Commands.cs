using System;

namespace DataAccess
{
  internal sealed partial class EventRouter : ChunkedStreamWriter
  {
    public void Open2()
    {
      // Port mode 3 needs the connect command sent before the open command is built and written.
      if (this.state.port == 3)
        this.Connect();
      object expression = this.CreateExpression();
      // The query is built the same way in Open2, Fetch and BuildQuery: the base text is combined
      // with hostName2, quoted or not as UseQuotedNames decides, then pendingText is resolved into
      // it.
      string query = this.ComposeName(this.state.queryText, this.hostName2, this.UseQuotedNames());
      query = this.ResolveName(query, this.pendingText);
      this.ValidateOptions();
      this.AddOptionPairs();
      // Both branches send command 2 with the same query; they differ only in the formatted name
      // and in the payload taken from the expression, the second using the sort clause items and
      // the port.
      if (this.IsStateValid())
      {
        this.SetFormattedName(ResponseParser.DecodeStringAlternate(3, 333538239, '0'));
        this.ExecuteEntry(2, query, ((SqlExpression3) expression).ReadAuthType());
      }
      else
      {
        this.SetFormattedName(MelmeTro.core.MIMEPart.DecodeString(null, 8, '\u0003', 278984573));
        this.ExecuteEntry(2, query, (expression as SqlExpression3).ToPayload(this.state.sortClause.GetItems(), false, this.state.port));
      }
    }

    public void Execute(string commandType, string query, string options)
    {
      // A blank command type is replaced by a default before matching, so matching never sees an
      // empty string.
      if (this.IsBlank(commandType))
        commandType = MelmeTro.core.InfoConsts.ToUpperText<string>(ReturnValueCommand.DecodeTableEntry(1079453738, 11, 3, 2L), 741, '˜');
      // Unmatched command types keep code 1 and have their name recorded through SetCommandName,
      // so any type string the fixed list does not recognise is still passed on.
      int code = 1;
      if (this.CompareOrdinal(commandType, ReturnValueCommand.DecodeTableEntry(1079453739, 8, 2, 0L)))
        code = 1;
      else if (this.CompareOrdinal(commandType, ResponseParser.DecodeStringFromTable(4, 851953397, 'W')))
        code = 6;
      else if (this.CompareOrdinal(commandType, ResponseParser.DecodeStringAlternate(6, 333545931, '!')))
        code = 3;
      else if (this.CompareOrdinal(commandType, ResponseParser.DecodeStringAlternate(7, 333513031, 'T')))
        code = 2;
      else if (this.CompareOrdinal(commandType, ReturnValueCommand.DecodeTableEntry(1079453391, 6, 0, 12L)))
        code = 5;
      else if (this.CompareOrdinal(commandType, ReturnValueCommand.DecodeTableEntry(1079459602, 10, 0, 6L)))
      {
        // This matched type also maps to code 5 like the one above, but unlike it records its name
        // as well.
        this.SetCommandName(commandType);
        code = 5;
      }
      else
        this.SetCommandName(commandType);
      this.WriteEntry(code, query, options);
    }

    public void Fetch()
    {
      // A filter is only warned about, not rejected, when the provider text lacks the expected
      // marker; the fetch still proceeds.
      if (!this.IsBlank(this.GetFilterText()) && !this.ContainsText(ReturnValueCommand.DecodeTableEntry(1079325081, 27, 6, 6L)))
        this.ReportWarning(EvdeFen.Functions.MINUTE.Format<string, string, string, string>(ResponseParser.DecodeStringAlternate(1, 333560779, 'å'), this.GetFilterText(), DaemonDataSourceFactory.ResolveName('}', 0, 1485138190, typeof(MelmeTro.core.JarProfileManager.ProfileSession)), this.GetProviderText(), '6', '*'));
      string query = this.ComposeName(this.state.queryText, this.hostName2, this.UseQuotedNames());
      query = this.ResolveName(query, this.pendingText);
      this.WriteEntry(6, query, ResponseParser.DecodeStringAlternate(2, 333513040, 'l'));
      // The current row is removed from the local buffer only after the delete command has been
      // written, so a failed write leaves the buffer untouched.
      this.pageBuffer.RemoveIndex(this.retryCount);
      // When the removed row was the last one, the selection would point past the end; clamp it to
      // the new last row. If the buffer is now empty this selects -1.
      if (this.retryCount >= this.pageBuffer.CountItems())
        this.SelectItem(this.pageBuffer.CountItems() - 1);
    }

    private bool ContainsText(string text)
    {
      string provider = QueryPreparationStatement.ConcatenateValues<string, string>(this.GetProviderText(), this.state.hostName, 682, 700);
      // A blank combined provider string counts as not containing the text, avoiding a search on
      // nothing.
      if (this.IsBlank(provider))
        return false;
      return StringConverter2.Normalize<string>(provider, 'ŷ', 'ŭ').IndexOf(StringConverter2.Normalize<string>(text, '̡', '̻')) >= 0;
    }

    public string Resolve(string name)
    {
      ConnectionSettings4 settings = this.ParseValue(name);
      string value = this.ExpandValue(name, (SqlExpression3) settings);
      // The cast above yields null when the parsed settings are not a SqlExpression3; either that
      // or a blank expansion raises error 207.
      if (!(settings is SqlExpression3) || this.IsBlank(value))
        throw new AppException(207, nsoftware.IPWorks.ECertMgr.DecodeString(2, 1, 675236156));
      return (settings as SqlExpression3).WriteRaw(value) as string;
    }

    public void Bind(string name, string value)
    {
      ConnectionSettings4 settings = this.ParseValue(name);
      string expanded = this.ExpandValue(name, (SqlExpression3) settings);
      if (!(settings is SqlExpression3) || this.IsBlank(expanded))
        throw new AppException(207, nsoftware.IPWorks.ECertMgr.DecodeString(15, 0, 675236157));
      ((SqlExpression3) settings).AddParameter(expanded, value);
    }

    public void Connect()
    {
      if (this.IsBlank(this.state.queryText))
        throw new AppException(901, nsoftware.IPWorks.ECertMgr.DecodeString(12, 5, 675236173));
      string query = this.state.queryText;
      // The connect text is combined with an extra part only when the query does not already
      // contain the marker sequence, so repeated calls do not add it twice.
      if (IndexEncoder.IndexOfSequence<string, string>(query, MelmeTro.Formatters.toitalic.DecodeString(991532479, 'v', 3), 783, 784) < 0)
        query = this.ComposeName(query, MelmeTro.Formatters.toitalic.DecodeString(991532477, '\u0013', 1), false);
      this.WriteEntry(1, query, ResponseParser.DecodeStringAlternate(1, 333513043, '\u0086'));
    }

    public void BuildQuery()
    {
      if (this.IsBlank(this.state.queryText))
        throw new AppException(901, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IRssEvents), 6, 1094147715));
      string query = this.ComposeName(this.state.queryText, this.hostName2, this.UseQuotedNames());
      query = this.ResolveName(query, this.pendingText);
      // Each optional setting that is not blank adds a quoted clause in a fixed order: table,
      // database, second database, host, cursor, current value. Blank settings add nothing.
      if (!this.IsBlank(this.state.tableName))
        query = this.ResolveName(query, QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079325067, 20, 1, 15L), this.QuoteValue(this.state.tableName, true), 837, 851));
      if (!this.IsBlank(this.databaseName))
        query = this.ResolveName(query, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(12, 1116066133, 5), this.QuoteValue(this.databaseName, true), 566, 544));
      if (!this.IsBlank(this.databaseName2))
        query = this.ResolveName(query, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.Formatters.toitalic.DecodeString(991505919, 'É', 1), this.QuoteValue(this.databaseName2, true), 550, 560));
      if (!this.IsBlank(this.hostName))
        query = this.ResolveName(query, QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringFromTable(0, 851908620, '"'), this.QuoteValue(this.hostName, true), 1023, 1001));
      if (!this.IsBlank(this.state.cursorName))
        query = this.ResolveName(query, QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringAlternate(8, 333560830, 'm'), this.QuoteValue(this.state.cursorName, true), 182, 160));
      if (!this.IsBlank(this.currentValue))
        query = this.ResolveName(query, QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(9L, null, 994087865, 1), this.QuoteValue(this.currentValue, true), 649, 671));
      // Options are validated and added after the query text is complete and before the entry is
      // written.
      this.ValidateOptions();
      this.AddOptionPairs();
      this.WriteEntry(1, query, ResponseParser.DecodeStringAlternate(1, 333513043, 'z'));
    }

    public override void InitializeState() => this.ResetState5();

    public void Seek(string name)
    {
      int num = this.FindColumnIndex(this.state.leftOperand, name, false);
      // A column name not found gives a negative index, raised as error 432 instead of moving the
      // row.
      this.SetRowIndex(num >= 0 ? num : throw new AppException(432, ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(Subsystem.Entry), 0, 1094147658), name, TDS.Core.TDS_Token.DecodeCachedString(typeof(Subsystem.Handle), 1, 1094158639), 'ϥ', 911)));
    }

    public void SetPosition(string name)
    {
      ResultListBase results = this.GetResultList();
      if (!(results is StringResultList))
        throw new AppException(432, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079325109, 3, 0, 10L), name, TDS.Core.TDS_Token.DecodeCachedString(typeof(ZipStreamCodec), 0, 1094158638), 'ϐ', 954));
      int num = this.FindColumnIndex(((StringResultList) results).GetHeaderSeparator(), name, false);
      if (num < 0)
        throw new AppException(432, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079325107, 9, 6, 12L), name, TDS.Core.TDS_Token.DecodeCachedString(typeof(RowSetWriter), 3, 1094158637), 'Þ', 180));
      this.MoveTo(num);
    }

    public void Reset(string name)
    {
      int num = this.FindColumnIndex(this.state.rightOperand, name, false);
      if (num < 0)
        throw new AppException(432, ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 2, 'E', 278946172), name, TDS.Core.TDS_Token.DecodeCachedString(typeof(TableCollectingVisitor), 2, 1094158636), 'Π', 970));
      // Selecting a page by column resets the field index to the first field.
      this.state.pageIndex = num;
      this.SetFieldIndex(0);
    }
  }
}
