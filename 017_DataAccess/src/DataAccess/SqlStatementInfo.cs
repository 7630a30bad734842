/*
 * Wraps a SQL statement together with a catalog name and a kind tag derived from the statement's
 * runtime type. Create does the classification, trying type tests in a fixed order where the first
 * match wins. The accessors return the three stored values unchanged, and the public constructor
 * builds a tag-only record whose statement is null. Two static helpers either act through the
 * object passed in or do nothing, depending on whether a key combined with a salt hits a fixed
 * value.
 */
using EvdeFen.Sql;
using System.Data;
using System.Data.Common;

namespace DataAccess
{
  internal sealed class SqlStatementInfo
  {
    private readonly string catalogName;
    private readonly StatementKind kind;
    private readonly SqlStatement statement;

    private SqlStatementInfo(string catalogName, StatementKind sqlType, SqlStatement statement)
    {
      this.catalogName = catalogName;
      this.kind = sqlType;
      this.statement = statement;
    }

    public SqlStatementInfo(string catalogName, StatementKind sqlType)
      : this(catalogName, sqlType, (SqlStatement) null)
    {
    }

    public static SqlStatementInfo Create(string catalogName, SqlStatement statement)
    {
      // Stays Other for a null statement or one matching none of the tests below, since an is test
      // is false for null.
      StatementKind obj = StatementKind.Other;
      // Order matters: a statement passing several of these type tests gets the kind of the
      // earliest one.
      if (statement is SqlUpdateStatement2)
        obj = StatementKind.Update2;
      else if (statement is AliasStatement)
        obj = StatementKind.Alias;
      else if (statement is ColumnListStatement)
        obj = StatementKind.ColumnList;
      else if (statement is SqlCreateTableStatement)
        obj = StatementKind.CreateTable;
      else if (statement is JoinStatement)
        obj = StatementKind.Join;
      else if (statement is SqlDeleteStatement)
        obj = StatementKind.Delete;
      else if (statement is SqlInsertStatement2)
        obj = StatementKind.Insert2;
      else if (statement is SqlSelectStatement2)
        obj = StatementKind.Select2;
      else if (statement is SqlInsertStatement)
        obj = StatementKind.Insert;
      else if (statement is SqlCommandStatement)
      {
        SqlCommandStatement commandStatement = (SqlCommandStatement) statement;
        // Command statements are split further by state: 4 gives CommandPrimary, 33 gives
        // CommandSecondary, and any other state gives plain Command.
        if (commandStatement.GetState() == 4)
          obj = StatementKind.CommandPrimary;
        else if (commandStatement.GetState() == 33)
          obj = StatementKind.CommandSecondary;
        else
          obj = StatementKind.Command;
      }
      else if (statement is SqlQueryStatement)
        obj = StatementKind.Query;
      else if (statement is TableNameStatement)
        obj = StatementKind.TableName;
      else if (statement is NameValueStatement)
        obj = StatementKind.NameValue;
      else if (statement is SqlUpsertStatement)
        obj = StatementKind.Upsert;
      else if (statement is SqlUpdateStatement)
        obj = StatementKind.Update;
      else if (statement is IdentifierStatement)
        obj = StatementKind.Identifier;
      else if (statement is SqlExecStatement)
        obj = StatementKind.Exec;
      else if (statement is TableStatement)
        obj = StatementKind.Table;
      return new SqlStatementInfo(catalogName, obj, statement);
    }

    public string GetKey()
    {
      // Returns the catalog name passed at construction; the key is not derived from the
      // statement.
      return this.catalogName;
    }

    public SqlStatement GetStatement()
    {
      return this.statement;
    }

    public StatementKind GetKind()
    {
      return this.kind;
    }

    internal static void ClearTable<T0>(T0 table, int key, char salt) where T0 : DataTable
    {
      // Clears only when key XOR salt is 59, for example key 59 with salt zero; otherwise the
      // table is left untouched.
      if ((key ^ salt) - 59 == 0)
        table.Clear();
    }

    internal static DbConnectionStringBuilder CreateConnectionBuilder<T0>(T0 factory, short key, int salt) where T0 : DbProviderFactory
    {
      // Returns the factory's builder only when salt XOR key is 15, for example key 10 with salt
      // 5; any other pair yields null.
      if ((salt ^ key) - 15 == 0)
        return factory.CreateConnectionStringBuilder();
      return null;
    }
  }
}
