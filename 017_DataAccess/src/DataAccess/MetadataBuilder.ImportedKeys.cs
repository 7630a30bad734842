/*
 * Answers a metadata request by returning, as a result set, the key columns of one table that
 * carry a reference. Request parameters are read by name, matched case-insensitively, or by
 * position when they have no name. The table name is checked before the key columns are loaded
 * through the column collection factory. Each key column with a non-empty reference becomes one
 * row of values in a fixed order. When a filter value is supplied, rows whose referenced table
 * differs from the requested one are dropped.
 */
namespace DataAccess
{
	internal sealed partial class MetadataBuilder
	{
		/// <summary>
		/// The table argument only supplies the catalog value written into each row; which table is
		/// read comes from the parameters.
		/// </summary>
		public static MelmeTro.core.ITDSResult BuildMetadataResult(MelmeTro.core.DaemonDataSource dataSource, TDS.Core.TDS_ParameterData[] parameters, EvdeFen.Sql.SqlTable table)
		{
			string tableName = null;
			string keyTableName = null;
			string referencedTableName = null;
			string filter = null;

			// A named parameter that matches none of the four keys is ignored, and a later
			// parameter with the same name overwrites an earlier one.
			for (int i = 0; i < parameters.Length; i++)
			{
				string paramName = parameters[i].ParamName;
				if (!MelmeTro.core.Utilities.IsNullOrEmpty(paramName))
				{
					if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(paramName, ConfigText20))
					{
						tableName = (string)parameters[i].Value;
					}
					else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(paramName, CatalogKey2))
					{
						keyTableName = (string)parameters[i].Value;
					}
					else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(paramName, ConfigText22))
					{
						referencedTableName = (string)parameters[i].Value;
					}
					else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(paramName, ColumnKey))
					{
						filter = (string)parameters[i].Value;
					}
				}
				else if (i == 0)
				{
					// Unnamed parameters map by position: 0 to tableName, 1 to keyTableName, 2 to
					// referencedTableName and 4 to filter; position 3 and anything past 4 are
					// ignored.
					tableName = (string)parameters[i].Value;
				}
				else if (i == 1)
				{
					keyTableName = (string)parameters[i].Value;
				}
				else if (i == 2)
				{
					referencedTableName = (string)parameters[i].Value;
				}
				else if (i == 4)
				{
					filter = (string)parameters[i].Value;
				}
			}

			// Only the table name is required; it is the name passed to LoadKeyColumns.
			if (MelmeTro.core.Utilities.IsNullOrEmpty(tableName))
			{
				// This is thrown outside the try block, so it reaches the caller as is and is not
				// reformatted by the catch below.
				throw new TDS.Core.TDSProtocolException(20, TDS.Core.TDSErrors.GetErrExpectParameterMissed(ConfigText18, ConfigText20));
			}

			try
			{
				// The column definitions are built once and shared by every row of the result.
				System.Collections.ArrayList columns = ColumnCatalog.BuildResultColumns(ColumnCatalog.ColumnSetThree, null);
				MelmeTro.core.j2cs.JavaVector rows = new MelmeTro.core.j2cs.JavaVector();
				// Key columns are loaded by the validated tableName.
				MelmeTro.core.KeyColumnCollection keyColumns = (MelmeTro.core.KeyColumnCollection)MetadataBuilder.ColumnCollectionFactory.LoadKeyColumns(dataSource, tableName);

				for (int n = 0; n < keyColumns.GetCount(); n++)
				{
					EvdeFen.Sql.ColumnInfo column = (EvdeFen.Sql.ColumnInfo)keyColumns.GetItem(n);
					string reference = column.GetReference();
					// A column without a reference produces no row.
					if (MelmeTro.core.Utilities.IsNullOrEmpty(reference))
					{
						continue;
					}

					MelmeTro.core.j2cs.JavaVector row = new MelmeTro.core.j2cs.JavaVector();
					// The catalog and schema values are added twice, once before and once after
					// the two extra-info values.
					MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, table.GetCatalog(), 568, 521);
					MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, column.GetSchemaName(), 521, 568);
					MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, column.GetExtraInfo(ConfigText57), 145, 160);
					MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, column.GetExtraInfo(ConfigText58), 773, 820);
					MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, table.GetCatalog(), 784, 801);
					MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, column.GetSchemaName(), 1013, 964);
					MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, column.GetTableName(), 84, 101);
					MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, column.GetColumnName(), 948, 901);
					MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, (object)1, 335, 382);
					MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, nsoftware.IPWorks.ECertMgr.Ⴍ(5, 5, 675271350), 742, 727);
					MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, nsoftware.IPWorks.ECertMgr.Ⴍ(0, 1, 675271346), 579, 626);

					// The constraint name is built from fixed pieces around the same two
					// extra-info values that are stored earlier in this row.
					string constraintName = EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(StringResolver.DecodeString(0L, null, 994086254, 8), column.GetExtraInfo(ConfigText57), ResponseParser.DecodeStringAlternate(2, 333518611, '÷'), column.GetExtraInfo(ConfigText58), '\u038D', 'Α') as string;

					// The key name has six parts: fixed pieces alternating with the column's table
					// name, its first extra-info value and its column name.
					string[] nameParts = new string[6];
					nameParts[0] = ResponseParser.DecodeStringFromTable(1, 851927069, 'T');
					nameParts[1] = column.GetTableName();
					nameParts[2] = ResponseParser.DecodeStringAlternate(7, 333518614, '\u009F');
					nameParts[3] = column.GetExtraInfo(ConfigText57);
					nameParts[4] = ResponseParser.DecodeStringAlternate(2, 333518611, '\u0082');
					nameParts[5] = column.GetColumnName();
					string keyName = nsoftware.IPWorksSSH.ESExec.ConcatValues(nameParts, 339, 368) as string;

					MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, constraintName, 829, 780);
					MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, keyName, 1015, 966);
					MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, (object)3, 1022, 975);

					string referencedTable = column.GetExtraInfo(ConfigText57);
					// The filter only turns this check on. The comparison is between the column's
					// referenced table and referencedTableName, ignoring case, and the row is
					// dropped only after it has been fully built.
					if (!MelmeTro.core.Utilities.IsNullOrEmpty(filter) && !MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(referencedTable, referencedTableName))
					{
						continue;
					}

					rows.Add(row);
				}

				// If no key column has a reference, an empty result set is returned rather than an
				// error.
				return new TdsResultSet((MelmeTro.core.j2cs.JavaVector)columns, rows);
			}
			catch (System.Exception ex)
			{
				// Failures from loading, casting or building rows are all reported with code 20
				// and a message formatted from the caught exception.
				throw new TDS.Core.TDSProtocolException(20, ProtocolException.FormatException(ex));
			}
		}
	}
}
