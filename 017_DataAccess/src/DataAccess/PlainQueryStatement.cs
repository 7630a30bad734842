/*
 * Sends the query through the executing data-context chain, but first throws a "Forbidden" error
 * when accessibility constraints are enabled and the connection fails the DDL check.
 */
using System;

namespace DataAccess
{
    internal sealed class PlainQueryStatement : MelmeTro.core.EvdeFenStatement
  {
    protected internal override void OnVerifyQueryCanExecute()
    {
      base.OnVerifyQueryCanExecute();
      if (!this._enableAccessibilityConstraint)
        return;
      // num is 1 when DDL is allowed; the argument array below is built either way but used only
      // in the exception.
      int num = this._dataConnection.CheckConstraint(MelmeTro.core.ConstraintTypes.DDL) ? 1 : 0;
      object[] objArray = new object[1];
      objArray[0] = "MDDL";
      if (num != 0)
        return;
      string code = "Forbidden";
      string message = nsoftware.IPWorks.ECertMgr.Ⴍ(12, 3, 675257421);
      throw MelmeTro.core.CoreProviderExceptions.Exception(code, message, objArray);
    }

    protected internal override EvdeFen.Sql.IResultSet ExecuteQuery()
    {
      return this.GetExecutingDataContextChain().ExecuteQuery(new EvdeFen.Sql.SQLQuery(this._query, this._commandType, null, null), this._commandParameters, this._behavior) as EvdeFen.Sql.IResultSet;
    }
  }
}
