/*
 * Specializes SqlQueryExecutor for UPSERT queries. Preparation resolves parameters and normalizes
 * before the table is fetched. Execution is refused when the connection fails the UPSERT
 * constraint. The upsert's sub-select supplies the insert table. Row mode is always 0, batching
 * follows connection capabilities, and the temp-table, update and select builders return null.
 */
using System;
using EvdeFen.Sql;
using nsoftware.IPWorks;
using MelmeTro.core;

namespace DataAccess { 
	internal sealed class UpsertQueryHandler : SqlQueryExecutor
	{
		static UpsertQueryHandler()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public UpsertQueryHandler()
		{
		}

		protected internal override void OnPrepare()
		{
			// Parameters are resolved before normalization; if normalization fails, _table is left
			// unchanged.
			ResolveParametersValue();
			if (!NormalizeQuery())
			{
				return;
			}
			_table = GetTable();
		}

		protected internal override void OnVerifyQueryCanExecute()
		{
			base.OnVerifyQueryCanExecute();
			if (_enableAccessibilityConstraint)
			{
				// Checked only when the accessibility flag is on, and thrown only if the query
				// actually holds an upsert.
				if (!_dataConnection.CheckConstraint(ConstraintTypes.UPSERT) && _query.GetUpsert() != null)
				{
					throw CoreProviderExceptions.Exception(ECertMgr.Ⴍ(4, 8, 675275081), ECertMgr.Ⴍ(13, 3, 675257421), new object[] { MelmeTro.Formatters.toitalic.Ⴃ(991552559, 'Ê', 5) });
				}
			}
		}

		protected internal override SqlTable GetInsertTable()
		{
			// Returns null unless both an UPSERT and its sub-select exist.
			if (_query != null && _query.GetUpsert() != null && _query.GetUpsert().GetSelect() != null)
			{
				return (_query.GetUpsert().GetSelect() as SqlQueryStatement).GetTable();
			}
			return null;
		}

		protected internal override bool HasInsertSource()
		{
			if (_query != null && _query.GetUpsert() != null && _query.GetUpsert().GetSelect() != null)
			{
				return true;
			}
			return false;
		}

		protected internal override int GetInsertRowMode(IDataMetadata dataMetadata, SqlStatement statement)
		{
			// Unlike the delete handler, no criteria or configuration check is made here.
			return 0;
		}

		protected internal override bool SupportsBatchOperations()
		{
			// Batching is off if the capability list lacks the decoded entry or BatchOperationMode
			// equals the decoded value, ignoring case.
			if (!Utilities.Contains(_dataConnection.GetBatchCapabilities(_query.GetStatement()), MIMEPart.Ⴃ(null, 0, '\u009E', 278964896)) || Utilities.EqualIgnoreCase(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.urldecode), 6, 1094176029), _dataConnection.GetDbOptionAsString(DbOptions.BatchOperationMode)))
			{
				return false;
			}
			return true;
		}

		protected internal override string BuildCreateTempTableSql(SqlCollection<SqlColumn> selList, ColumnInfo[] keyColInfos)
		{
			// Upserts provide no key-table, update or select text, so each of these builders
			// returns null.
			return null;
		}

		protected internal override string BuildUpdateSqlText(SqlCollection<SqlColumn> keyCols)
		{
			return null;
		}

		protected internal override string BuildSelectSqlText(SqlCollection<SqlColumn> selList)
		{
			return null;
		}

		internal static string GetEnvironmentVariable<T0>(T0 name, char keyA, char keyB) where T0 : class
		{
			// The variable is read only when keyB XOR keyA equals 27; otherwise null is returned.
			if ((keyB ^ keyA) - 27 == 0)
			{
				return Environment.GetEnvironmentVariable((string)(object)name);
			}
			return null;
		}

		internal static DateTime AddHoursToDate(ref DateTime date, double hours, char keyA, short keyB)
		{
			// The hours are added only when keyA XOR keyB equals 113; otherwise default(DateTime)
			// is returned.
			if ((keyA ^ keyB) - 113 == 0)
			{
				return date.AddHours(hours);
			}
			return default(DateTime);
		}
	}


}
