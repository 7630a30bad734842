/*
 * Generates insert, update and delete commands for a data adapter. Identifiers are quoted with
 * configured open and close quotes, "[" and "]" by default. Parameters are named "@p" plus the
 * ordinal, or "@" plus the column name. The schema is read through a KeyInfo and SchemaOnly
 * reader. The builder subscribes to the adapter's RowUpdating event and always reports
 * OverwriteChanges.
 */
using System;
using System.Data;
using System.Data.Common;

using App.Messaging;


namespace System.Data.CData.DrabeDex
{
	public class GMOMakeShopCommandBuilder : DbCommandBuilder
	{
		public GMOMakeShopCommandBuilder()
		{
			this.QuotePrefix = DataAccessRegistry.OptionBuilder.GetConfigAsString(global::EvdeFen.Sql.DbOptions.IdentifierOpenQuote, "[");
			this.QuoteSuffix = DataAccessRegistry.OptionBuilder.GetConfigAsString(global::EvdeFen.Sql.DbOptions.IdentifierCloseQuote, "]");
		}


		public GMOMakeShopCommandBuilder(GMOMakeShopDataAdapter dataAdapter)
			: this()
		{
			this.DataAdapter = dataAdapter;
		}


		/// <summary>
		/// A null command is wrapped before it is thrown; otherwise the parameters are filled from
		/// the procedure's schema, replacing any that the command already holds.
		/// </summary>
		public static void DeriveParameters(GMOMakeShopCommand command)
		{
			if (command == null)
			{
				throw MakeShopErrors.WrapException(new ArgumentNullException("command"));
			}

			command.FillDeriveParameters();
		}


		protected override void ApplyParameterInfo(DbParameter parameter, DataRow dataRow, StatementType statementType, bool whereClause)
		{
		}


		public override string QuoteIdentifier(string unquoted)
		{
			// Backslashes are escaped first, so the backslashes added for the brackets are not
			// doubled again. For example, a]b becomes [a\]b] with the default quotes; brackets are
			// escaped even when other quotes are configured.
			unquoted = unquoted.Replace("\\", "\\\\").Replace("[", "\\[").Replace("]", "\\]");
			return (this.QuotePrefix + unquoted + this.QuoteSuffix);
		}


		public override string UnquoteIdentifier(string quoted)
		{
			if (string.IsNullOrEmpty(quoted))
			{
				return quoted;
			}

			// Only a leading "[" triggers unquoting; the first and last characters are then
			// dropped whatever the last one is.
			if (quoted[0] == '[')
			{
				quoted = quoted.Substring(1, quoted.Length - 2);
				// Reverses QuoteIdentifier: the bracket escapes are undone first and the doubled
				// backslashes last, so "[a\]b]" gives a]b.
				quoted = quoted.Replace("\\[", "[").Replace("\\]", "]").Replace("\\\\", "\\");
			}

			return quoted;
		}


		new public GMOMakeShopDataAdapter DataAdapter
		{
			get
			{
				return (GMOMakeShopDataAdapter)base.DataAdapter;
			}

			set
			{
				base.DataAdapter = value;
			}
		}


		new public GMOMakeShopCommand GetDeleteCommand() 
		{
			return (GMOMakeShopCommand)base.GetDeleteCommand();
		}


		new public GMOMakeShopCommand GetDeleteCommand(bool useColumnsForParameterNames) 
		{
			return (GMOMakeShopCommand)base.GetDeleteCommand(useColumnsForParameterNames);
		}


		new public GMOMakeShopCommand GetInsertCommand() 
		{
			return (GMOMakeShopCommand)base.GetInsertCommand();
		}


		new public GMOMakeShopCommand GetInsertCommand(bool useColumnsForParameterNames) 
		{
			return (GMOMakeShopCommand)base.GetInsertCommand(useColumnsForParameterNames);
		}


		protected override string GetParameterName(int ordinal)
		{
			// Ordinal 3 gives "@p3"; placeholders use the same form.
			return "@p" + ordinal;
		}


		protected override string GetParameterName(string name)
		{
			return "@" + name;
		}


		protected override string GetParameterPlaceholder(int ordinal)
		{
			return GetParameterName(ordinal);
		}


		protected override DataTable GetSchemaTable(DbCommand srcCommand)
		{
			// The reader is closed in the finally block even when GetSchemaTable throws.
			IDataReader dataReader = srcCommand.ExecuteReader(CommandBehavior.KeyInfo | CommandBehavior.SchemaOnly);
			try
			{
				return dataReader.GetSchemaTable();
			}
			finally
			{
				dataReader.Close();
			}
		}


		new public GMOMakeShopCommand GetUpdateCommand() 
		{
			return (GMOMakeShopCommand)base.GetUpdateCommand();
		}


		new public GMOMakeShopCommand GetUpdateCommand(bool useColumnsForParameterNames) 
		{
			return (GMOMakeShopCommand)base.GetUpdateCommand(useColumnsForParameterNames);
		}


		protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
		{
			// The base builder passes the current adapter to unhook it and a new adapter to hook
			// it; any other adapter type fails the cast.
			if (adapter == base.DataAdapter) 
			{
				((GMOMakeShopDataAdapter)adapter).RowUpdating -= new RowUpdatingEventHandler(this.OnRowUpdatingHandler);
			}
			else 
			{
				((GMOMakeShopDataAdapter)adapter).RowUpdating += new RowUpdatingEventHandler(this.OnRowUpdatingHandler);
			}
		}


		private void OnRowUpdatingHandler(object sender, RowUpdatingEventArgs e)
		{
			this.RowUpdatingHandler(e);
		}


		/// <summary>
		/// Whatever value is assigned, this getter reports OverwriteChanges.
		/// </summary>
		public override System.Data.ConflictOption ConflictOption
		{
			get
			{
				return System.Data.ConflictOption.OverwriteChanges;
			}
		}
	}
}
