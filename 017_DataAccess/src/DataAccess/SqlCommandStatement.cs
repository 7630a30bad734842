/*
 * Parses one command statement from a token stream into a numeric kind plus a few names, and keeps
 * them for later stages to read. The constructor demands a leading token, skips any modifier words
 * from a fixed table, then matches the next token against keyword alternatives. Some branches read
 * a second keyword, then call ParseFrom, ParseDatabase and ParseWhere, which peek with
 * LookaheadToken2 before consuming so their clauses can be absent. Results go into the shared
 * `data` state and private fields, read back through GetState, GetText, GetAlias and
 * ResolveTableName. Clone and Copy duplicate all of it, and the constructor throws when no kind is
 * recognised.
 */
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace DataAccess
{
  internal sealed class SqlCommandStatement : SqlStatement {
    /// <summary>
    /// Set by kinds 6 and 14 and by SetPeriodName, which ParseFrom and kind 8 reach;
    /// ResolveTableName returns it only for kind 6.
    /// </summary>
    private string _tableName;
    /// <summary>
    /// Set by kinds 7 and 24; ResolveTableName returns it only for kind 7.
    /// </summary>
    private string _columnName;
    /// <summary>
    /// Set only by kind 9 from the token after its keyword; Copy carries it to clones.
    /// </summary>
    private string _column;
    /// <summary>
    /// Set only in the kind 11 branch, where a null value keeps the kind at -1 and so leads to the
    /// constructor's exception.
    /// </summary>
    private string _alias;
    /// <summary>
    /// Holds the assembled name that ParsePeriodColumn returns for kind 16, or null when its
    /// keyword does not follow.
    /// </summary>
    private string _option;
    /// <summary>
    /// Five modifier words, built once by the static constructor; the constructor's loop walks them
    /// in this order.
    /// </summary>
    private static string[] SELECTOR_TYPES;
    /// <summary>
    /// Stays null unless ParseWhere finds one of its two clause keywords; Copy deep-clones it.
    /// </summary>
    SqlConditionNode criteria = null;
    /// <summary>
    /// Holds StatementType, where -1 means not yet recognised, plus Modifier and Schema; each
    /// instance owns its own copy.
    /// </summary>
    ColumnSpec.SqlQueryState data;

    /// <summary>
    /// Runs once before first use of the type: the resolver is registered first, then the modifier
    /// table is filled.
    /// </summary>
    static SqlCommandStatement() {
      QueryNormalizer2.RegisterResourceResolver();
      SELECTOR_TYPES = new string[] {
        nsoftware.IPWorks.ECertMgr.DecodeString(9, 5, 675282864),
        MelmeTro.core.ConnectionOption.DecodeString(10, 1116058006, 5),
        DaemonDataSourceFactory.ResolveName('\u009F', 2, 1485164370, typeof(MelmeTro.core.CreateSchemaBase)),
        ResponseParser.DecodeStringAlternate(8, 333554174, '\u00E7'),
        ResponseParser.DecodeStringFromTable(6, 851934514, '\0')
      };
    }

    /// <summary>
    /// Consumes tokens from the tokenizer as it goes and passes the dialect to the base class. A
    /// first keyword whose second word does not match leaves the kind at -1, so the check at the
    /// end throws.
    /// </summary>
    public SqlCommandStatement(SqlTokenizer sqlTokenizer, Dialect build)
      : base(build) {
      data = new ColumnSpec.SqlQueryState();
      // This sentinel is what the final check tests; each branch that recognises a form overwrites
      // it.
      data.StatementType = -1;

      // The leading token is required before anything else is read.
      sqlTokenizer.EnsureNextToken(DaemonDataSourceFactory.ResolveName('J', 1, 1485164376, typeof(ChannelStream)));

      // temp always holds the next unconsumed candidate keyword for the chain below.
      string temp = sqlTokenizer.NextToken().Value;
      // The loop never restarts, so modifiers only chain in table order: if temp matches entry 1
      // and the next token matches entry 3, both are consumed and Modifier ends as entry 3, but a
      // token matching entry 0 after entry 1 is left in temp for the keyword chain.
      for (int i = 0; i < SELECTOR_TYPES.Length; ++i) {
        if (Converter.GetEqualsIgnoreCase(temp, SELECTOR_TYPES[i])) {
          temp = sqlTokenizer.NextToken().Value;
          data.Modifier = SELECTOR_TYPES[i];
        }
      }

      // The pattern for two-word forms: read the second word only after the first matched, and set
      // the kind only if it matches too.
      if (Converter.GetEqualsIgnoreCase(temp, MelmeTro.core.MIMEPart.DecodeString(null, 1, '\r', 278969154))) {
        temp = sqlTokenizer.NextToken().Value;
        if (Converter.GetEqualsIgnoreCase(temp, ReturnValueCommand.DecodeTableEntry(1079432845, 10, 1, 4L))) {
          data.StatementType = 0;
        }
      }
      else if (Converter.GetEqualsIgnoreCase(temp, ReturnValueCommand.DecodeTableEntry(1079432883, 20, 0, 5L))) {
        temp = sqlTokenizer.NextToken().Value;
        if (Converter.GetEqualsIgnoreCase(temp, ResponseParser.DecodeStringFromTable(7, 851934474, '\u0091'))) {
          data.StatementType = 1;
        }
      }
      else if (Converter.GetEqualsIgnoreCase(temp, MelmeTro.Formatters.toitalic.DecodeString(991494954, '\u00B2', 6))) {
        // Kind 2 is also reached by the two-word form below, but only that form parses a filter
        // clause.
        data.StatementType = 2;
      }
      else if (Converter.GetEqualsIgnoreCase(temp, nsoftware.IPWorks.ECertMgr.DecodeString(7, 0, 675252316))) {
        temp = sqlTokenizer.NextToken().Value;
        if (Converter.GetEqualsIgnoreCase(temp, nsoftware.IPWorks.ECertMgr.DecodeString(7, 4, 675275375))) {
          data.StatementType = 2;
          ParseWhere(sqlTokenizer, false);
        }
      }
      else if (Converter.GetEqualsIgnoreCase(temp, MelmeTro.core.ConnectionOption.DecodeString(14, 1116058015, 7))) {
        data.StatementType = 3;
        ParseWhere(sqlTokenizer, false);
      }
      else if (Converter.GetEqualsIgnoreCase(temp, MelmeTro.core.MIMEPart.DecodeString(null, 5, 'x', 278974378)) || Converter.GetEqualsIgnoreCase(temp, StringResolver.DecodeString(2L, null, 994084914, 3))) {
        data.StatementType = 4;
        ParseFrom(sqlTokenizer, true);
        ParseWhere(sqlTokenizer, false);
      }
      else if (Converter.GetEqualsIgnoreCase(temp, ReturnValueCommand.DecodeTableEntry(1079459494, 20, 5, 0L))) {
        // Every sub-branch here reads what follows its second word as a name.
        temp = sqlTokenizer.NextToken().Value;
        if (Converter.GetEqualsIgnoreCase(temp, MelmeTro.core.MIMEPart.DecodeString(null, 3, '\u00B6', 278982511)) || Converter.GetEqualsIgnoreCase(temp, ResponseParser.DecodeStringAlternate(8, 333530289, 'e'))) {
          data.StatementType = 5;
          data.Schema = sqlTokenizer.NextToken().Value;
        }
        else if (Converter.GetEqualsIgnoreCase(temp, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.getlength), 3, 1094168773))) {
          data.StatementType = 6;
          // Index 1 is taken as the schema and index 2 as the name, so the result must have at
          // least three elements.
          string[] parts = MelmeTro.core.ParserCore.ParsePeriodTableName(sqlTokenizer);
          data.Schema = parts[1];
          _tableName = parts[2];
        }
        else if (Converter.GetEqualsIgnoreCase(temp, TDS.Core.TDS_Token.DecodeCachedString(typeof(StringDecoder), 5, 1094168783))) {
          data.StatementType = 7;
          string[] parts = MelmeTro.core.ParserCore.ParsePeriodTableName(sqlTokenizer);
          data.Schema = parts[1];
          _columnName = parts[2];
        }
        else if (Converter.GetEqualsIgnoreCase(temp, ReturnValueCommand.DecodeTableEntry(1079459808, 17, 2, 8L))) {
          data.StatementType = 8;
          // A qualified name splits into schema and table; an unqualified one becomes the table
          // name as a whole.
          SetPeriodName(sqlTokenizer.NextToken().Value);
        }
        else if (Converter.GetEqualsIgnoreCase(temp, ResponseParser.DecodeStringFromTable(0, 851964703, '\u0085'))) {
          data.StatementType = 9;
          _column = sqlTokenizer.NextToken().Value;
        }
      }
      else if (Converter.GetEqualsIgnoreCase(temp, ReturnValueCommand.DecodeTableEntry(1079432895, 15, 3, 13L)) || Converter.GetEqualsIgnoreCase(temp, MelmeTro.core.MIMEPart.DecodeString(null, 1, '\u00E3', 278937940))) {
        data.StatementType = 10;
        ParseWhere(sqlTokenizer, false);
      }
      else if (Converter.GetEqualsIgnoreCase(temp, ReturnValueCommand.DecodeTableEntry(1079432810, 25, 5, 5L))) {
        // The comment step runs before the alias token is read, so the alias is the token after
        // anything it consumes.
        MelmeTro.core.ParserCore.ParseComment(this, sqlTokenizer);
        _alias = sqlTokenizer.NextToken().Value;
        if (_alias != null) {
          data.StatementType = 11;
        }
      }
      else if (Converter.GetEqualsIgnoreCase(temp, ReturnValueCommand.DecodeTableEntry(1079432877, 9, 5, 4L))) {
        data.StatementType = 12;
      }
      else if (Converter.GetEqualsIgnoreCase(temp, MelmeTro.core.MIMEPart.DecodeString(null, 1, '\u0004', 278938018))) {
        data.StatementType = 13;
      }
      else if (Converter.GetEqualsIgnoreCase(temp, TDS.Core.TDS_Token.DecodeCachedString(typeof(AesCipher), 8, 1094168782))) {
        temp = sqlTokenizer.NextToken().Value;
        if (Converter.GetEqualsIgnoreCase(temp, StringResolver.DecodeString(7L, null, 994084909, 7))) {
          data.StatementType = 14;
          _tableName = sqlTokenizer.NextToken().Value;
        }
        else if (Converter.GetEqualsIgnoreCase(temp, ResponseParser.DecodeStringFromTable(8, 851934476, 'g'))) {
          data.StatementType = 15;
          ParseWhere(sqlTokenizer, false);
        }
      }
      else if (Converter.GetEqualsIgnoreCase(temp, DaemonDataSourceFactory.ResolveName('N', 5, 1485164367, typeof(ResponseStream)))) {
        data.StatementType = 16;
        // _option may end up null here while the kind is still set to 16.
        _option = ParsePeriodColumn(sqlTokenizer, ResponseParser.DecodeStringFromTable(3, 851936535, '\u00C2'));
      }
      else if (Converter.GetEqualsIgnoreCase(temp, StringResolver.DecodeString(7L, null, 994126525, 8)) || Converter.GetEqualsIgnoreCase(temp, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.ConnectionPoolOptions), 1, 1094136098)) || Converter.GetEqualsIgnoreCase(temp, StringResolver.DecodeString(11L, null, 994126200, 7))) {
        data.StatementType = 17;
        ParseFrom(sqlTokenizer, true);
        ParseDatabase(sqlTokenizer, false);
        ParseWhere(sqlTokenizer, false);
      }
      else if (Converter.GetEqualsIgnoreCase(temp, DaemonDataSourceFactory.ResolveName('\u00F7', 8, 1485164363, typeof(Community.CsharpSqlite.Sqlite3.Trigger)))) {
        temp = sqlTokenizer.NextToken().Value;
        if (Converter.GetEqualsIgnoreCase(temp, ResponseParser.DecodeStringFromTable(2, 851934470, '\u0085'))) {
          data.StatementType = 18;
        }
      }
      else if (Converter.GetEqualsIgnoreCase(temp, ReturnValueCommand.DecodeTableEntry(1079432845, 20, 1, 4L))) {
        data.StatementType = 19;
      }
      else if (Converter.GetEqualsIgnoreCase(temp, MelmeTro.Formatters.toitalic.DecodeString(991495032, '\t', 2))) {
        temp = sqlTokenizer.NextToken().Value;
        if (Converter.GetEqualsIgnoreCase(temp, ResponseParser.DecodeStringFromTable(7, 851934467, '\u00AD'))) {
          data.StatementType = 20;
        }
      }
      else if (Converter.GetEqualsIgnoreCase(temp, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.yymsp), 7, 1094136099))) {
        temp = sqlTokenizer.NextToken().Value;
        if (Converter.GetEqualsIgnoreCase(temp, ResponseParser.DecodeStringFromTable(5, 851934465, '9'))) {
          data.StatementType = 21;
        }
      }
      else if (Converter.GetEqualsIgnoreCase(temp, MelmeTro.core.ConnectionOption.DecodeString(7, 1116033653, 2))) {
        temp = sqlTokenizer.NextToken().Value;
        if (Converter.GetEqualsIgnoreCase(temp, MelmeTro.Formatters.toitalic.DecodeString(991558797, '\0', 1))) {
          data.StatementType = 22;
          ParseDatabase(sqlTokenizer, false);
          ParseWhere(sqlTokenizer, false);
        }
      }
      else if (Converter.GetEqualsIgnoreCase(temp, ReturnValueCommand.DecodeTableEntry(1079432650, 17, 7, 1L))) {
        data.StatementType = 23;
      }
      else if (Converter.GetEqualsIgnoreCase(temp, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.JSON_SUM), 4, 1094168782))) {
        temp = sqlTokenizer.NextToken().Value;
        if (Converter.GetEqualsIgnoreCase(temp, StringResolver.DecodeString(1L, null, 994084910, 4))) {
          data.StatementType = 24;
          _columnName = sqlTokenizer.NextToken().Value;
        }
        else if (Converter.GetEqualsIgnoreCase(temp, ResponseParser.DecodeStringFromTable(0, 851934468, '4'))) {
          data.StatementType = 25;
          ParseWhere(sqlTokenizer, false);
        }
      }
      else if (Converter.GetEqualsIgnoreCase(temp, MelmeTro.Formatters.toitalic.DecodeString(991495030, '~', 3))) {
        data.StatementType = 26;
      }
      else if (Converter.GetEqualsIgnoreCase(temp, ResponseParser.DecodeStringFromTable(6, 851934489, 'w'))) {
        data.StatementType = 27;
      }
      else if (Converter.GetEqualsIgnoreCase(temp, DaemonDataSourceFactory.ResolveName('g', 7, 1485164467, typeof(execmodel.IRowSet)))) {
        data.StatementType = 28;
      }
      else if (Converter.GetEqualsIgnoreCase(temp, StringResolver.DecodeString(11L, null, 994084903, 6))) {
        temp = sqlTokenizer.NextToken().Value;
        if (Converter.GetEqualsIgnoreCase(temp, MelmeTro.Formatters.toitalic.DecodeString(991494784, 'U', 3))) {
          data.StatementType = 29;
        }
        else if (Converter.GetEqualsIgnoreCase(temp, ResponseParser.DecodeStringFromTable(1, 851934469, '8'))) {
          data.StatementType = 30;
        }
      }
      else if (Converter.GetEqualsIgnoreCase(temp, ResponseParser.DecodeStringFromTable(6, 851934466, '^'))) {
        data.StatementType = 31;
        ParseWhere(sqlTokenizer, false);
      }
      else if (Converter.GetEqualsIgnoreCase(temp, ReturnValueCommand.DecodeTableEntry(1079459812, 20, 6, 1L))) {
        temp = sqlTokenizer.NextToken().Value;
        if (Converter.GetEqualsIgnoreCase(temp, ResponseParser.DecodeStringFromTable(8, 851934476, '\u001F'))) {
          data.StatementType = 32;
          ParseDatabase(sqlTokenizer, false);
          ParseWhere(sqlTokenizer, false);
        }
      }
      else if (Converter.GetEqualsIgnoreCase(temp, MelmeTro.Formatters.toitalic.DecodeString(991558794, '+', 6))) {
        data.StatementType = 33;
        ParseDatabase(sqlTokenizer, false);
        ParseWhere(sqlTokenizer, false);
      }
      else if (Converter.GetEqualsIgnoreCase(temp, StringResolver.DecodeString(14L, null, 994126196, 5))) {
        data.StatementType = 34;
        ParseFrom(sqlTokenizer, false);
        ParseWhere(sqlTokenizer, false);
      }
      else if (Converter.GetEqualsIgnoreCase(temp, nsoftware.IPWorks.ECertMgr.DecodeString(14, 7, 675244301))) {
        data.StatementType = 35;
        ParseWhere(sqlTokenizer, false);
      }
      else if (Converter.GetEqualsIgnoreCase(temp, MelmeTro.Formatters.toitalic.DecodeString(991494808, '\u00D7', 3))) {
        data.StatementType = 36;
        ParseWhere(sqlTokenizer, false);
      }
      else if (Converter.GetEqualsIgnoreCase(temp, DaemonDataSourceFactory.ResolveName('\u0019', 8, 1485164455, typeof(DecodeFunction)))) {
        data.StatementType = 38;
      }
      else if (Converter.GetEqualsIgnoreCase(temp, StringResolver.DecodeString(8L, null, 994084953, 0))) {
        data.StatementType = 39;
      }

      // Reached with -1 when the first word is unknown or a needed second word did not match.
      if (data.StatementType == -1) {
        throw MySQL.Core.MySqlExceptions.Exception(ResponseParser.DecodeStringFromTable(0, 851934566, '\u00E4'), StringResolver.DecodeString(1L, null, 994096237, 4), new object[0]);
      }
    }

    /// <summary>
    /// Only Clone uses this; it builds an empty instance with no dialect that Copy then fills.
    /// </summary>
    private SqlCommandStatement() : base(null) {
      data = new ColumnSpec.SqlQueryState();
      data.StatementType = -1;
    }

    /// <summary>
    /// Any instance made by the public constructor returns 0 to 39, since a -1 there throws before
    /// the constructor returns.
    /// </summary>
    public int GetState() {
      return data.StatementType;
    }

    /// <summary>
    /// Returns the last modifier word matched, or null if none matched.
    /// </summary>
    public string GetText() {
      return data.Modifier;
    }

    /// <summary>
    /// Returns Schema, which several paths write and where the last write wins. For kind 17 with a
    /// qualified source and a database clause, this is the database clause's name.
    /// </summary>
    public string GetAlias() {
      return data.Schema;
    }

    /// <summary>
    /// The result depends on the kind: the table name for kind 6, the second name field for kind 7,
    /// and null for every other kind, even when _tableName is set.
    /// </summary>
    public string ResolveTableName() {
      if (data.StatementType == 6) {
        return _tableName;
      }
      else if (data.StatementType == 7) {
        return _columnName;
      }
      return null;
    }

    public override SqlConditionNode GetCriteria() {
      return criteria;
    }

    #region SQLStatement Implementation
    public override object Clone() {
      SqlCommandStatement command = new SqlCommandStatement();
      command.Copy(this);
      return command;
    }

    protected override void Copy(SqlStatement copy) {
      base.Copy(copy);
      SqlCommandStatement that = (SqlCommandStatement)copy;
      this.data.StatementType = that.data.StatementType;
      this.data.Modifier = that.data.Modifier;
      this.data.Schema = that.data.Schema;
      this._tableName = that._tableName;
      this._columnName = that._columnName;
      this._column = that._column;
      this._alias = that._alias;
      this._option = that._option;
      // The criteria tree is cloned, not shared, so changing the copy's tree cannot change the
      // original. The data fields are copied one by one because the clone already has its own
      // state object.
      this.criteria = that.criteria == null ? null : (SqlConditionNode)that.criteria.Clone();
    }

    private void SetPeriodName(string name) {
      // Runs the name through a fresh tokenizer so the shared dotted-name parser can split it.
      string[] parts = MelmeTro.core.ParserCore.ParsePeriodTableName(new SqlTokenizer(name));
      // With exactly three parts, index 1 is the schema and index 2 the table. Any other count
      // keeps the whole string as the table and leaves Schema unchanged.
      if (parts.Length == 3) {
        data.Schema = parts[1];
        _tableName = parts[2];
      }
      else {
        _tableName = name;
      }
    }

    /// <summary>
    /// Only peeks first, so a missing clause consumes nothing. One keyword gives a LIKE criterion
    /// on a fixed column against the next token taken as a string. Another hands the rest to the
    /// shared WHERE parser. Anything else leaves criteria as it was.
    /// </summary>
    private void ParseWhere(SqlTokenizer sqlTokenizer, bool required) {
      if (!sqlTokenizer.EOF()) {
        SqlToken token = sqlTokenizer.LookaheadToken2();
        // A null lookahead is replaced with a fixed string so the comparisons below run on a value
        // instead of null.
        string value = (token == null) ? ResponseParser.DecodeStringAlternate(1, 333513043, '\u00FE') : token.Value;
        if (Converter.GetEqualsIgnoreCase(value, MelmeTro.core.MIMEPart.DecodeString(null, 0, 'Y', 278967326))) {
          // Consumes the clause keyword, then takes the following token as the pattern.
          sqlTokenizer.NextToken();
          string pattern = sqlTokenizer.NextToken().Value;
          SqlValueExpression expression = new SqlValueExpression(SqlValueType.STRING, pattern);
          criteria = new SqlCriteria(new SqlGeneralColumn(ResponseParser.DecodeStringAlternate(4, 333513046, '\u009C')), ComparisonType.LIKE, expression);
          return;
        }
        if (Converter.GetEqualsIgnoreCase(value, StringResolver.DecodeString(12L, null, 994180522, 0))) {
          criteria = MelmeTro.core.ParserCore.ParseWhere(sqlTokenizer, this);
          return;
        }
      }
      // Every call in this class passes false, so a missing clause is never an error here.
      if (required) {
        throw MySQL.Core.MySqlExceptions.Exception(MelmeTro.core.ConnectionOption.DecodeString(9, 1116065511, 7), StringResolver.DecodeString(12L, null, 994096344, 7), new object[0]);
      }
    }

    /// <summary>
    /// Tries two keywords in order for the source name, then checks for an optional trailing
    /// keyword that names the schema.
    /// </summary>
    private void ParseFrom(SqlTokenizer sqlTokenizer, bool required) {
      string name = ParsePeriodColumn(sqlTokenizer, new string[] {
        MelmeTro.core.MIMEPart.DecodeString(null, 6, '\u0096', 278974333),
        ReturnValueCommand.DecodeTableEntry(1079445591, 4, 3, 15L)
      });
      // With required false, a null name still goes on to SetPeriodName.
      if (required && name == null) {
        throw MySQL.Core.MySqlExceptions.Exception(ResponseParser.DecodeStringFromTable(4, 851934485, '<'), StringResolver.DecodeString(12L, null, 994096381, 7), new object[0]);
      }
      SetPeriodName(name);

      SqlToken nextToken = sqlTokenizer.LookaheadToken2();
      // If the trailing keyword follows, the schema token after it overwrites any schema taken
      // from a qualified name.
      if (CbcCipher.ObjectsEqual<object, object>(nextToken, MelmeTro.core.MIMEPart.DecodeString(null, 5, '\u00EA', 278974334), 674, 648)) {
        sqlTokenizer.NextToken();
        data.Schema = sqlTokenizer.NextToken().Value;
      }
    }

    /// <summary>
    /// Accepts either of two keywords followed by a name, which is stored as Schema. When neither
    /// keyword is next, nothing is consumed.
    /// </summary>
    private void ParseDatabase(SqlTokenizer sqlTokenizer, bool required) {
      SqlToken token = sqlTokenizer.LookaheadToken2();
      if (CbcCipher.ObjectsEqual<object, object>(token, MelmeTro.core.MIMEPart.DecodeString(null, 0, 'r', 278974331), 523, 545)
          || CbcCipher.ObjectsEqual<object, object>(token, ReturnValueCommand.DecodeTableEntry(1079445587, 19, 7, 6L), 186, 144)) {
        sqlTokenizer.NextToken();
        string name = sqlTokenizer.NextToken().Value;
        data.Schema = name;
        // The empty check matters only when required is true, and every call here passes false.
        if (required && MelmeTro.core.Utilities.IsNullOrEmpty(name)) {
          throw MySQL.Core.MySqlExceptions.Exception(ResponseParser.DecodeStringFromTable(2, 851934502, '\u00A1'), StringResolver.DecodeString(12L, null, 994096379, 1), new object[0]);
        }
      }
      else if (required) {
        throw MySQL.Core.MySqlExceptions.Exception(ResponseParser.DecodeStringFromTable(7, 851934499, '\u00A5'), StringResolver.DecodeString(1L, null, 994096377, 3), new object[0]);
      }
    }

    /// <summary>
    /// Returns null without consuming anything at end of input or when the next token is not the
    /// given keyword. Otherwise it consumes the keyword and builds one string from the following
    /// part and any further parts joined by the separator token.
    /// </summary>
    private string ParsePeriodColumn(SqlTokenizer sqlTokenizer, string str) {
      if (sqlTokenizer.EOF()) {
        return null;
      }
      SqlToken nextToken = sqlTokenizer.LookaheadToken2();
      string value = (nextToken == null) ? ResponseParser.DecodeStringAlternate(8, 333513050, '\u00C5') : nextToken.Value;
      if (!Converter.GetEqualsIgnoreCase(value, str)) {
        return null;
      }

      sqlTokenizer.NextToken();
      ByteBuffer sb = new ByteBuffer();
      SqlToken part = sqlTokenizer.NextToken();
      // The first part is wrapped in fixed strings before and after.
      sb.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(BTreeCore.CursorState), 2, 1094183778)).Append(part.Value).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(SchemaPseudoTable), 5, 1094183781));

      SqlToken separator = sqlTokenizer.LookaheadToken2();
      // Each time the separator is next, it is appended and consumed, then the following part is
      // appended wrapped the same way, and the loop peeks again. For a.b.c that is three wrapped
      // parts joined by two separators.
      while (CbcCipher.ObjectsEqual<object, object>(separator, TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.VariableBoundary.GreaterThanLessThan), 0, 1094158638), 455, 493)) {
        sb.Append(separator.Value);
        sqlTokenizer.NextToken();
        sb.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.CALL_TYPE), 4, 1094183780)).Append(sqlTokenizer.NextToken().Value).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(ItemStreamReader), 2, 1094183778));
        separator = sqlTokenizer.LookaheadToken2();
      }
      // The built buffer is converted to the returned string.
      return ObjectHelper.ConvertToString<object>(sb, 37, '\u0012') as string;
    }

    /// <summary>
    /// Tries each keyword in order and returns the first name found. A failed try consumes no
    /// tokens, so later keywords see the same position.
    /// </summary>
    private string ParsePeriodColumn(SqlTokenizer sqlTokenizer, string[] keywords) {
      for (int i = 0; i < keywords.Length; ++i) {
        string name = ParsePeriodColumn(sqlTokenizer, keywords[i]);
        if (name != null) {
          return name;
        }
      }
      return null;
    }

    /// <summary>
    /// Gives the visitor one table built from Schema and a fixed third argument; with no schema
    /// set, the visitor is never called.
    /// </summary>
    public override void Accept(ISqlQueryVisitor visitor) {
      if (data.Schema != null) {
        visitor.Visit(new SqlTable((string)null, data.Schema, ResponseParser.DecodeStringAlternate(6, 333513044, '\u00E7')));
      }
    }
    #endregion
  }
}
