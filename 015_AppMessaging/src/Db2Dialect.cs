/*
 * Adapts the shared SQL dialect to DB2 for table DDL and upper-cases unquoted identifiers. It
 * parses and builds ALTER TABLE column actions (add, change data type, drop, rename), column
 * definitions and primary key constraints. Builders quote names through the static DB2
 * RebuildOptions after IdentifierFormatter.Format. Parsers read data types against the dataType2
 * list. Forms it does not recognise go to the base Dialect.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging {
  internal class Db2Dialect : Dialect {

    /// <summary>
    /// Returns a leading space plus the quoted alias, or an empty string when the table has no
    /// alias. Callers can append the result straight after the table name; no AS keyword is
    /// written.
    /// </summary>
    public override string BuildTableAlias(SqlTable st) {
      TextBuilder sb = new TextBuilder();
      if (st.HasAlias()) {
        sb.Append(" ");
        sb.Append(opt.QuoteIdentifierWithDot(st.GetAlias()));
      }
      return sb.ToString();
    }

    /// <summary>
    /// Quoted identifiers keep their case; unquoted ones are upper-cased, so myCol becomes MYCOL.
    /// </summary>
    public override string ParseIdentifierName(SqlToken tok) {
      if (tok.WasQuoted) {
        return tok.Value;
      }
      return StringUtil.ToUpperCase(tok.Value);
    }

    /// <summary>
    /// Each recognised alter option needs exactly one column definition and throws otherwise.
    /// Output starts with a space, as in " ALTER &lt;quoted name&gt; SET DATA TYPE &lt;type&gt;".
    /// Other actions and options go to the base builder.
    /// </summary>
    public override string BuildAlterAction(AlterAction aa) {
      if (aa is AlterTableAction) {
        AlterTableAction ata = (AlterTableAction)aa;
        SqlCollection<SqlColumnDefinition> coldefs = ata.GetColumnDefinitions();
        SqlAlterOptions alterOption = ata.GetAlterOption();
        if (alterOption == SqlAlterOptions.ADD_COLUMN) {
          if (coldefs.Size() != 1) {
            throw new MirorelException("DB2Dialect", "Add column action must have one column definition.");
          }
          TextBuilder sb = new TextBuilder();
          sb.Append(" ADD");
          sb.Append(BuildColumnDefinition(coldefs.Get(0)));
          return sb.ToString();
        }
        if (alterOption == SqlAlterOptions.ALTER_COLUMN) {
          if (coldefs.Size() != 1) {
            throw new MirorelException("DB2Dialect", "Alter column action must have one column definition.");
          }
          TextBuilder sb = new TextBuilder();
          sb.Append(" ALTER");
          SqlColumnDefinition coldef = coldefs.Get(0);
          sb.Append(" ").Append(opt.QuoteIdentifierWithDot(IdentifierFormatter.Format(coldef.ColumnName, opt)));
          sb.Append(" SET DATA TYPE ").Append(DialectUtilities.AppendDataType(coldef.DataType, coldef.ColumnSize, coldef.Scale));
          return sb.ToString();
        }
        if (alterOption == SqlAlterOptions.DROP_COLUMN) {
          TextBuilder sb = new TextBuilder();
          sb.Append(" DROP");
          if (coldefs.Size() != 1) {
            throw new MirorelException("DB2Dialect", "Drop column action must have one column definition.");
          }
          SqlColumnDefinition coldef = coldefs.Get(0);
          sb.Append(" ").Append(opt.QuoteIdentifierWithDot(IdentifierFormatter.Format(coldef.ColumnName, opt)));
          return sb.ToString();
        }
        if (alterOption == SqlAlterOptions.RENAME_COLUMN) {
          // The RENAME_COLUMN branch casts the action to ReNameColumnAction. Any other
          // AlterTableAction carrying this option makes the cast throw.
          ReNameColumnAction ract = (ReNameColumnAction)ata;
          TextBuilder sb = new TextBuilder();
          sb.Append(" RENAME COLUMN");
          sb.Append(" ").Append(opt.QuoteIdentifierWithDot(IdentifierFormatter.Format(ract.GetSrcColumn().GetColumnName(), opt)));
          sb.Append(" TO ").Append(opt.QuoteIdentifierWithDot(IdentifierFormatter.Format(ract.GetNameToColumn().GetColumnName(), opt)));
          return sb.ToString();
        }
      }
      return base.BuildAlterAction(aa);
    }

    /// <summary>
    /// Looks ahead at the keyword and consumes tokens only for forms it recognises. An ALTER that
    /// is not followed by SET DATA TYPE goes back to its start and falls through to the base parser.
    /// </summary>
    public override AlterAction ParseAlterAction(SqlTokenizer st) {
      SqlToken tok = st.LookaheadToken2();
      // The token right after ADD is read as the column name, because ParseColumnDefinition starts
      // with the name.
      if (tok.Equals("ADD")) {
        SqlCollection<SqlColumnDefinition> coln = new SqlCollection<SqlColumnDefinition>();
        st.NextToken();
        coln.Add(ParseColumnDefinition(st));
        return new AddColumnAction(coln, false, false);
      }
      if (tok.Equals("ALTER")) {
        SqlCollection<SqlColumnDefinition> coln = new SqlCollection<SqlColumnDefinition>();
        // Saves the position before ALTER, so a backtrack undoes ALTER, the column name and any
        // SET already consumed.
        int start = st.CurrentPosition();
        st.NextToken();
        tok = st.NextToken();
        SqlColumnDefinition coldef = new SqlColumnDefinition();
        coldef.ColumnName = DialectUtilities.ParseIdentifierName(tok, this);
        tok = st.LookaheadToken2();
        if (tok.Equals("SET")) {
          st.NextToken();
          tok = st.LookaheadToken2();
          if (tok.Equals("DATA")) {
            st.NextToken();
            st.EnsureNextToken("TYPE");
            DataTypeDefinition dtd = DialectUtilities.ParseDataType(st, dataType2);
            coldef.DataType = dtd.GetDataType();
            // Size and scale factors are kept, as in ParseColumnDefinition.
            if (dtd.GetFactors().Length >= 1) {
              coldef.ColumnSize = dtd.GetFactors()[0];
            }
            if (dtd.GetFactors().Length >= 2) {
              coldef.Scale = dtd.GetFactors()[1];
            }
            coln.Add(coldef);
            return new AlterColumnAction(coln);
          }
        }
        // After the backtrack, control leaves the if chain and reaches base.ParseAlterAction with
        // the tokenizer back at ALTER.
        st.Backtrack(start);
      }
      else if (tok.Equals("DROP")) {
        SqlCollection<SqlColumnDefinition> coln = new SqlCollection<SqlColumnDefinition>();
        st.NextToken();
        // The token after DROP is taken as the column name, and nothing else is consumed.
        tok = st.NextToken();
        SqlColumnDefinition coldef = new SqlColumnDefinition();
        coldef.ColumnName = DialectUtilities.ParseIdentifierName(tok, this);
        coln.Add(coldef);
        return new DropColumnAction(coln, false);
      }
      else if (tok.Equals("RENAME")) {
        // The COLUMN keyword after RENAME is optional.
        st.NextToken();
        tok = st.LookaheadToken2();
        if (tok.Equals("COLUMN")) {
          st.NextToken();
        }
        string database = null;
        string schema = null;
        string column = null;
        string rsColumn = null;
        st.NextToken();
        string[] coln = ExpressionParser.ParseQualifiedNameFromLast(st, this);
        // The source name fills column, then schema, then database, reading from the right. For
        // example, A.B.C gives database A, schema B and column C; any other part count throws. The
        // new name after TO is a single identifier.
        if (coln.Length == 3) {
          database = coln[0];
          schema = coln[1];
          column = coln[2];
        }
        else if (coln.Length == 2) {
          schema = coln[0];
          column = coln[1];
        }
        else if (coln.Length == 1) {
          column = coln[0];
        }
        else {
          throw new MirorelException("DB2Dialect", "Invalid column name : " + StringUtil.Join(",", coln));
        }
        st.EnsureNextToken("TO");
        tok = st.NextToken();
        rsColumn = DialectUtilities.ParseIdentifierName(tok, this);
        // The source column's table has a null name and carries only the parsed database and
        // schema.
        return new ReNameColumnAction(
              new SqlGeneralColumn(new SqlTable((string)null, database, schema), column),
              new SqlGeneralColumn(rsColumn)
             );
      }
      return base.ParseAlterAction(st);
    }

    public override string BuildColumnDefinition(SqlColumnDefinition cd) {
      TextBuilder sb = new TextBuilder();
      sb.Append(" ").Append(QuoteColumn(cd.ColumnName));
      sb.Append(" ").Append(DialectUtilities.AppendDataType(cd.DataType, cd.ColumnSize, cd.Scale));
      // Key columns are written NOT NULL even when marked nullable.
      if (!cd.IsNullable || cd.IsKey) {
        sb.Append(" NOT NULL");
      }
      return sb.ToString();
    }

    /// <summary>
    /// Lists key columns in definition order, each quoted. For example, keys ID and CODE give
    /// PRIMARY KEY(ID, CODE). With no key column it falls back to the base constraint.
    /// </summary>
    public override string BuildTableConstraint(SqlCollection<SqlColumnDefinition> colDef) {
      TextBuilder sb = new TextBuilder();
      foreach (SqlColumnDefinition cd in colDef) {
        if (cd.IsKey) {
          if (sb.Length > 0) {
            sb.Append(", ");
          }
          sb.Append(QuoteColumn(cd.ColumnName));
        }
      }
      if (sb.Length > 0) {
        sb.Insert(0, "PRIMARY KEY(");
        sb.Append(")");
        return sb.ToString();
      }
      return base.BuildTableConstraint(colDef);
    }

    /// <summary>
    /// Reads the name, the data type with optional size and scale, then PRIMARY KEY and NOT NULL in
    /// either order. ID INTEGER NOT NULL PRIMARY KEY and ID INTEGER PRIMARY KEY NOT NULL both give
    /// a non-nullable key. Tokens after these are left for the caller.
    /// </summary>
    public override SqlColumnDefinition ParseColumnDefinition(SqlTokenizer st) {
      SqlToken tok = st.NextToken();
      SqlColumnDefinition newcol = new SqlColumnDefinition();
      newcol.ColumnName = ParseIdentifierName(tok);
      DataTypeDefinition dtd = DialectUtilities.ParseDataType(st, dataType2);
      newcol.DataType = dtd.GetDataType();
      if (dtd.GetFactors().Length >= 1) {
        newcol.ColumnSize = dtd.GetFactors()[0];
      }
      if (dtd.GetFactors().Length >= 2) {
        newcol.Scale = dtd.GetFactors()[1];
      }

      // PRIMARY KEY is accepted before or after NOT NULL.
      tok = st.LookaheadToken2();
      if (tok.Equals("PRIMARY")) {
        st.NextToken();
        st.EnsureNextToken("KEY");
        newcol.IsKey = true;
      }
      tok = st.LookaheadToken2();
      if (tok.Equals("NOT")) {
        st.NextToken();
        st.EnsureNextToken("NULL");
        newcol.IsNullable = false;
      }
      tok = st.LookaheadToken2();
      // The IsKey guard stops a second PRIMARY KEY from being consumed when one came before NOT
      // NULL.
      if (!newcol.IsKey && tok.Equals("PRIMARY")) {
        st.NextToken();
        st.EnsureNextToken("KEY");
        newcol.IsKey = true;
      }

      return newcol;
    }

    private string QuoteColumn(string col) {
      return opt.QuoteIdentifierWithDot(IdentifierFormatter.Format(col, opt));
    }

    /// <summary>
    /// Shared by all instances for DB2 identifier quoting and formatting.
    /// </summary>
    private static RebuildOptions opt = RebuildOptions.DB2;
    /// <summary>
    /// Type names that ParseDataType accepts, including multi-word names such as CHARACTER VARYING
    /// and NATIONAL CHAR.
    /// </summary>
    private static string[] dataType2 = {
      "SMALLINT", "INTEGER", "INT", "BIGINT",
      "DECIMAL", "DEC",
      "NUMERIC", "NUM", "FLOAT",
      "REAL", "DOUBLE", "DECFLOAT",
      "CHARACTER", "CHAR", "VARCHAR", "CHARACTER VARYING", "CHAR VARYING",
      "CLOB", "CHAR", "GRAPHIC", "VARGRAPHIC",
      "DBCLOB", "NCHAR", "NATIONAL CHAR",
      "NATIONAL CHARACTER", "NVARCHAR", "NCHAR VARYING",
      "CHARACTER", "NCLOB",
      "BLOB", "DATE", "TIME", "TIMESTAMP",
      "XML", "DB2SECURITYLABEL"
    };
  }
}
