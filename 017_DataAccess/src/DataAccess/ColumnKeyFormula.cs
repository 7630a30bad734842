/*
 * Evaluates a SQL function that returns the key column's value from the first row of a formula's
 * most recent query result. It goes from the formula to its data connection, then to that
 * connection's last results, reads column metadata for the result's table, and takes the first
 * column flagged as key. A missing link, an empty result list, a null column name or any exception
 * inside the lookup yields null.
 */
using System;
using System.ServiceProcess;
using System.Text;

namespace DataAccess {
internal sealed class ColumnKeyFormula : App.Messaging.SqlFunctionBase {
    public ColumnKeyFormula() : base(ReturnValueCommand.DecodeTableEntry(1079446642, 24, 4, 2L), 16, 0, 0) {
    }
	public override object Evaluate(object[] args) {
 		object formula;
		EvdeFen.Sql.IDataConnection connection;
		object lastResults;
		Array columns;
		int i;
		IConvertible columnName;
		object lastResult, value;
		// At least two arguments are required, yet only the first is read.
		if (args == null || args.Length < 2)
		{
			return null;
		}
		formula = (MelmeTro.core.FormulaData)args[0];
		if ((object)formula as MelmeTro.core.FormulaData == null)
		{
			return null;
		}
		connection = ((object)formula as MelmeTro.core.FormulaData).GetDataConnection();
		if ((MelmeTro.core.ICoreConnection)(object)connection == null)
		{
			return null;
		}
		lastResults = ((MelmeTro.core.ICoreConnection)(object)connection).GetLastResults();
		if ((MelmeTro.core.LastResults)lastResults == null)
		{
			return null;
		}
		try {
			columns = ((object)connection as MelmeTro.core.ICoreConnection).GetColumns((lastResults as MelmeTro.core.LastResults).GetTableCatalog(), (lastResults as MelmeTro.core.LastResults).GetTableSchema(), ((MelmeTro.core.LastResults)lastResults).GetTableName());
			// The method returns on the first key column, so with several key columns only the
			// first listed is used.
			for (i = 0; (EvdeFen.Sql.ColumnInfo[])(object)columns != null && i < ((object)columns as EvdeFen.Sql.ColumnInfo[]).Length; i++)
			{
				if (!(columns as EvdeFen.Sql.ColumnInfo[])[i].GetIsKey())
				{
					continue;
				}
				columnName = ((EvdeFen.Sql.ColumnInfo[])(object)columns)[i].GetColumnName();
				lastResult = (lastResults as MelmeTro.core.LastResults).GetLastResult();
				if ((lastResult as MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem>) == null)
				{
					return null;
				}
				if (((MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem>)lastResult).Size() <= 0)
				{
					return null;
				}
				if ((object)columnName as string == null)
				{
					return null;
				}
				// The column name is normalized before it is used as the attribute name.
				value = (lastResult as MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem>).Get(0).GetAttr(StringConverter2.Normalize<string>((object)columnName as string, 'Ǖ', 'Ǐ'));
				return value;
			}
		}
		catch (Exception)
		{
			return null;
		}
		return null;
	}
	static ColumnKeyFormula() {
		// Runs once, before the type is first used.
		QueryNormalizer2.RegisterResourceResolver();
	}
}
}
