using System;
using System.Data;
using System.Data.Common;

namespace System.Data.CData.DrabeDex
{
	/// <summary>
	/// The row-update event data GMOMakeShopDataAdapter raises, before and after a row's command runs.
	/// </summary>
	public class TemplateRowUpdatingEventArgs : System.Data.Common.RowUpdatingEventArgs
	{
		public TemplateRowUpdatingEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
			: base(row, command, statementType, tableMapping)
		{
		}
	}


	public class TemplateRowUpdatedEventArgs : System.Data.Common.RowUpdatedEventArgs
	{
		public TemplateRowUpdatedEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
			: base(row, command, statementType, tableMapping)
		{
		}
	}
}
