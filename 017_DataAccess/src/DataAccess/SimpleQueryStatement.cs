/*
 * Runs the query text, command type, parameters and behavior through the executing data-context
 * chain, casting the outcome to IResultSet, which gives null for any other type.
 */
using System;

namespace DataAccess
{
  internal sealed class SimpleQueryStatement : MelmeTro.core.EvdeFenStatement
  {
    protected internal override EvdeFen.Sql.IResultSet ExecuteQuery()
    {
      return this.GetExecutingDataContextChain().ExecuteQuery(new EvdeFen.Sql.SQLQuery(this._query, this._commandType, null, null), this._commandParameters, this._behavior) as EvdeFen.Sql.IResultSet;
    }

    protected internal  override void OnVerifyQueryCanExecute()
    {
      base.OnVerifyQueryCanExecute();
      // With constraints disabled no check runs; with them enabled, execution continues only if
      // DDL is allowed, otherwise a "Forbidden" exception is thrown.
      if (this._enableAccessibilityConstraint)
      {
        bool flag = this._dataConnection.CheckConstraint(MelmeTro.core.ConstraintTypes.DDL);
        if (flag)
          return;
        object[] objArray = new object[1];
        objArray[0] = ResponseParser.DecodeStringAlternate(3, 333520762, '\u0095');
        string code = "Forbidden";
        string message = nsoftware.IPWorks.ECertMgr.Ⴍ(13, 5, 675257419);
        throw MelmeTro.core.CoreProviderExceptions.Exception(code, message, objArray);
      }
    }
  }
}
