/*
 * Abstract DbCommand base holding a shared data reader; subclasses must supply parameter
 * derivation and SQL parser creation.
 */
using System;

namespace App.Messaging
{
  public abstract class CommandBase : System.Data.Common.DbCommand
  {
    internal System.Data.Common.DbDataReader Reader;

    internal abstract EvdeFen.Sql.QueryParameterCollection
        DeriveParameters();

    internal abstract EvdeFen.Sql.SqlParser GetSqlParser(String query);
  }
}
