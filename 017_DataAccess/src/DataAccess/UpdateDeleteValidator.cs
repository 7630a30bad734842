/*
 * Rejects UPDATE and DELETE statements whose criteria do not pin rows down by key columns.
 * ValidateStatement returns early when either connection setting allows this, or when there is
 * nothing to check. Otherwise it looks up the target table's column metadata and passes the
 * statement's criteria tree to ValidateCriteria. ValidateCriteria walks that tree recursively and
 * throws a provider exception on the first part it will not accept.
 */
using System;
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{

	internal sealed class UpdateDeleteValidator
	{

		/// <summary>
		/// Runs once, before the class is first used, so the resolver is registered before any
		/// validation.
		/// </summary>
		static UpdateDeleteValidator()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public static void ValidateStatement(EvdeFen.Sql.SqlParser parser, EvdeFenConnection connection)
		{
			bool queryPassthrough = connection.GetQueryPassthrough();
			// The connection property wins when it is set; otherwise the AllowUpdatesWithoutKey
			// database option is used, and that option defaults to false.
			bool allowWithoutKey = connection.GetConnectionPropertyAsBoolean(ResponseParser.DecodeStringAlternate(0, 333528020, '\u00CD'), connection.GetDbOptionAsBoolean(EvdeFen.Sql.DbOptions.AllowUpdatesWithoutKey, false));

			if (queryPassthrough)
			{
				return;
			}

			if (allowWithoutKey)
			{
				return;
			}

			// With no parsed statement there is nothing to inspect, so the statement passes.
			if (parser == null || parser.GetStatement() == null)
			{
				return;
			}

			// Only UPDATE and DELETE are restricted; every other statement type passes unchecked.
			if (EvdeFen.Sql.StatementType.UPDATE != parser.GetStatementType()
				&& EvdeFen.Sql.StatementType.DELETE != parser.GetStatementType() )
			{
				return;
			}

			object statement = parser.GetStatement();
			EvdeFen.Sql.ISqlElement table = (statement as EvdeFen.Sql.SqlStatement).GetTable();
			// The table element is cast to SqlTable so that its catalog, schema and name can
			// locate the column metadata.
			object columns = connection.GetColumnCollection( ((EvdeFen.Sql.SqlTable) table).GetCatalog(), ((EvdeFen.Sql.SqlTable) table).GetSchema(), ((EvdeFen.Sql.SqlTable) table).GetName(), true);
			ValidateCriteria((statement as EvdeFen.Sql.SqlStatement).GetCriteria(), (MelmeTro.core.ColumnCollection) columns);
		}

		private static void ValidateCriteria(EvdeFen.Sql.SqlConditionNode node, MelmeTro.core.ColumnCollection columns)
		{
			// A leaf comparison passes only as key column = value, in either order. For example,
			// "id = 5" with id a key passes, "5 = id" passes through the right-hand branch, and
			// "id > 5" fails the equality check.
			if (node is EvdeFen.Sql.SqlCriteria)
			{
				bool isKey = false;
				bool isEqual = false;
				bool comparesValue = false;
				string columnName = ResponseParser.DecodeStringAlternate(7, 333513045, '\u00C5');
				EvdeFen.Sql.SqlCriteria criteria = (EvdeFen.Sql.SqlCriteria) node;

				if (criteria.GetOperator() == EvdeFen.Sql.ComparisonType.EQUAL)
				{
					isEqual = true;
				}

				if (criteria.GetLeft() is EvdeFen.Sql.SqlGeneralColumn)
				{
					columnName = ((EvdeFen.Sql.SqlGeneralColumn) criteria.GetLeft()).GetColumnName();

					if (criteria.GetRight() is EvdeFen.Sql.SqlValueExpression)
					{
						comparesValue = true;
					}
				}
				else if (criteria.GetRight() is EvdeFen.Sql.SqlGeneralColumn)
				{
					columnName = ((EvdeFen.Sql.SqlGeneralColumn) criteria.GetRight()).GetColumnName();

					if (criteria.GetLeft() is EvdeFen.Sql.SqlValueExpression)
					{
						comparesValue = true;
					}
				}

				// If the metadata is null or lacks the column, isKey stays false and the
				// comparison is rejected.
				if (columns != null && columns.Exists(columnName))
				{
					if (columns.GetIsKey(columnName))
					{
						isKey = true;
					}
					else
					{
						// A column not marked as a key still counts as one when its extra info
						// under ExtraInfoKey reads as true.
						object extraInfo = columns.GetExtraInfo(columnName, SqlQueryExecutor.ExtraInfoKey);
						if (MelmeTro.core.Utilities.GetValueAsBool(extraInfo as string, false))
						{
							isKey = true;
						}
					}
				}

				// All three conditions must hold, and the exception names the column that failed.
				if (!(isKey && isEqual && comparesValue))
				{
					throw MelmeTro.core.CoreProviderExceptions.Exception(ResponseParser.DecodeStringAlternate(2, 333513040, '\u0015'), MelmeTro.core.CoreProviderExceptions.LocalizedMessage(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.guid), 7, 1094174718), new System.Object[]{ columnName }), new System.Object[0]);
				}
			}
			else if (node is EvdeFen.Sql.SqlCondition)
			{
				EvdeFen.Sql.SqlCondition condition = (EvdeFen.Sql.SqlCondition) node;
				// Only AND lets the walk continue, and every leaf on both sides must pass. Any
				// other operator, and any other node type, throws.
				if (condition.GetLogicOp() == EvdeFen.Sql.SqlLogicalOperator.And)
				{
					if (condition.GetLeft() is EvdeFen.Sql.SqlConditionNode)
					{
						ValidateCriteria((EvdeFen.Sql.SqlConditionNode) condition.GetLeft(), columns);
					}
					if (condition.GetRight() is EvdeFen.Sql.SqlConditionNode)
					{
						ValidateCriteria((EvdeFen.Sql.SqlConditionNode) condition.GetRight(), columns);
					}
				}
				else
					throw MelmeTro.core.CoreProviderExceptions.Exception(ResponseParser.DecodeStringAlternate(0, 333513042, '\u0007'), MelmeTro.core.CoreProviderExceptions.LocalizedMessage(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.ShortArithmeticOperation), 3, 1094174714), new System.Object[]{ ResponseParser.DecodeStringAlternate(7, 333513045, '\u00F1') }), new System.Object[0]);
			}
			else
				throw MelmeTro.core.CoreProviderExceptions.Exception(ResponseParser.DecodeStringAlternate(6, 333513044, '\u00B0'), MelmeTro.core.CoreProviderExceptions.LocalizedMessage(TDS.Core.TDS_Token.DecodeCachedString(typeof(SegmentEncoder), 3, 1094174714), new System.Object[]{ ResponseParser.DecodeStringAlternate(8, 333513050, '|') }), new System.Object[0]);
		}

	}

}
