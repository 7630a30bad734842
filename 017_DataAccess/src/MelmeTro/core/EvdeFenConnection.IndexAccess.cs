/*
 * Normalizes the metadata that a proxy layer of the connection gets from the next data access
 * object in its chain. Procedure parameters and index entries both follow one path: the call is
 * forwarded through GetNext(), the connection's properties are initialized, and three flags are
 * read from them. The catalog and schema names are then cleared, and the identifier names
 * upper-cased, before the result is logged with its element count and elapsed milliseconds and
 * returned. The relational lookups are passed straight to the next object when it supports them,
 * and they skip normalization and logging.
 */
using System;
using System.Collections.Generic;
using System.Data;

using EvdeFen.Sql;
using DataAccess;

namespace MelmeTro.core
{
	internal abstract partial class EvdeFenConnection : ICoreConnection, IDataConnection, LogEventHandler
	{
		/// <summary>
		/// A proxy data access implementation that applies the Id-normalization and
		/// naming conventions for metadata result-columns.
		/// </summary>
		internal sealed partial class ConnectionDataAccess : ProxyIDataAccess, IColumnMetadataSource, IDataAccess, IRelationalDataAccess
		{
            /// <summary>
            /// Elements are rewritten in the array the next layer returned, so the caller gets that
            /// same array back. If the next layer throws, the error is logged at INFO and rethrown
            /// unchanged.
            /// </summary>
            public override SpParameterInfo[] GetProcedureParameters(string catalogName, string schemaName, string procedureName)
			{
				long start = TimeHelper.GetUnixTimeMilliseconds();
				connection.Log(CoreLogMessages.LocalizedMessage("GETTING_PROCEDURE_PARAMETERS", procedureName ?? "ALL"), LogLevels.DEBUG);
				try
				{
					System.Array data = GetNext().GetProcedureParameters(catalogName, schemaName, procedureName);

					// A null result returns at once, with no timing or completion log entry.
					if (data == null) 
						return null;

					connection._properties.Initialize(connection);
					bool aUpperCaseIdentifiers = connection._properties.UpperCaseIdentifiers;
					bool aReturnCatalog = connection._properties.ReturnCatalog;
					bool aReturnSchema = connection._properties.ReturnSchema;

					// Each element is checked on its own. For example, with ReturnCatalog false,
					// ReturnSchema true and UpperCaseIdentifiers true, a parameter in catalog
					// "sales" with procedure "getorders" is rebuilt with a null catalog and the
					// procedure name "GETORDERS".
					for(int i = 0; i < data.Length; i++)
					{
						object o = data.GetValue(i);
                        IComparable<string> aSpCatalogName = ((SpParameterInfo)(o)).GetCatalogName();
						ICloneable aSpSchemaName = (o as SpParameterInfo).GetSchemaName();
						object aSpProcedureName = (o as SpParameterInfo).GetProcedureName();
						ICloneable aSpParameterName = (o as SpParameterInfo).GetParameterName();

						// This records whether the element needs rebuilding. Elements left
						// unchanged stay in the array as they came from the next layer.
						bool aCaseModified = false;

                        if (aReturnCatalog == false && aSpCatalogName != null)
                        {
                            aSpCatalogName = null;
                            aCaseModified = true;
                        }

                        if (aReturnSchema == false && aSpSchemaName != null)
                        {
                            aSpSchemaName = null;
                            aCaseModified = true;
                        }

                        // Upper-casing sets the flag for every element, even when the names are
                        // already upper case, so all elements are then rebuilt.
                        if (aUpperCaseIdentifiers == true)
						{
                            aSpCatalogName = Utilities.ToUpper((String)aSpCatalogName);
                            aSpSchemaName = Utilities.ToUpper(aSpSchemaName as string);
							aSpProcedureName = Utilities.ToUpper((String)aSpProcedureName);
                            aSpParameterName = Utilities.ToUpper(aSpParameterName as string);
							aCaseModified = true;
						}

						if (aCaseModified == true)
						{
                            // The replacement copies every other field from the original element,
                            // so only the four name parts differ.
                            data.SetValue(SpParameterInfo.CreateFrom(((SpParameterInfo)(o)), // original column info
                                (o as SpParameterInfo).GetOrdinal(),                // ordinal position
                                ((SpParameterInfo)(o)).GetId(),                     // unique id
                                aSpCatalogName as String,                           // 4th part ID
                                (String)aSpSchemaName,                              // 3rd part ID
                                aSpProcedureName as String,                         // 2nd part ID
                                aSpParameterName as String,                         // unqualified name
                                ((SpParameterInfo)(o)).GetParamType(),              // parameter Type
                                (o as SpParameterInfo).GetDataType(),               // data type
                                (o as SpParameterInfo).GetColumnSize(),             // column size
                                ((SpParameterInfo)(o)).GetPrecision(),              // precision
                                ((SpParameterInfo)(o)).GetScale(),                  // scale
                                (o as SpParameterInfo).GetIsNullable(),             // is nullable
                                (o as SpParameterInfo).GetIsRequired(),             // is required
                                ((SpParameterInfo)(o)).GetDataTypeName(),           // TypeName of the datatype
                                (o as SpParameterInfo).GetDescription()), i);       // Native Description
						}
					}
					// The elapsed time covers the forwarded call and the normalization loop. For
					// example, start 1000 and end 1042 logs 42.
					long end = TimeHelper.GetUnixTimeMilliseconds();
					// The count is logged as 0 unless the runtime array type is SpParameterInfo[].
					connection.Log(Utilities.FormatString("{0} {1} {2}", new string[] {
						CoreLogMessages.LocalizedMessage("GOT_PROCEDURE_PARAMETERS", new object[] { procedureName ?? "ALL" }),
						"-",
						CoreLogMessages.LocalizedMessage("METADATA_QUERY_RESULT", new object[] { (data is SpParameterInfo[]) ? ((SpParameterInfo[])data).Length : 0, end - start }) }), LogLevels.INFO);
					// The cast needs the next layer's array to be an SpParameterInfo[]. Otherwise
					// it throws an InvalidCastException, which the catch block logs and rethrows.
					return (SpParameterInfo [])data;
				} catch (Exception l)
				{
					connection.Log(Utilities.FormatString("{0} {1} {2}", new string[] {
						CoreLogMessages.LocalizedMessage("ERROR_GETTING_PROCEDURE_PARAMETERS", new object[] { procedureName ?? "ALL" }),
						"-",
						CoreLogMessages.LocalizedMessage("EXCEPTION_MESSAGE", new object[] { Utilities.GetExceptionMessage(l) }) }), LogLevels.INFO);
					throw;
				}
			}

			/// <summary>
			/// This follows the same steps as GetProcedureParameters, but for index entries. The
			/// DEBUG entry is written before the start time is taken, so the measured time does not
			/// include it.
			/// </summary>
			public override IndexInfo [] GetIndexes(string catalogName, string schemaName, string tableName)
			{
				connection.Log(CoreLogMessages.LocalizedMessage("GETTING_INDEXES", tableName ?? "ALL"), LogLevels.DEBUG);
				long start = TimeHelper.GetUnixTimeMilliseconds();
				try
				{
					System.Array data = GetNext().GetIndexes(catalogName, schemaName, tableName);

					if (data == null) 
						return null;
					
					// The three flags are read once per call and then applied to every index
					// entry.
					connection._properties.Initialize(connection);
					bool aUpperCaseIdentifiers = connection._properties.UpperCaseIdentifiers;
					bool aReturnCatalog = connection._properties.ReturnCatalog;
					bool aReturnSchema = connection._properties.ReturnSchema;

					for(int i = 0; i < data.Length; i++)
					{
						Object o = data.GetValue(i);
						IComparable<string> aIndexCatalogName = ((IndexInfo)(o)).GetCatalogName();
						IConvertible aIndexSchemaName = (o as IndexInfo).GetSchemaName();
						IComparable aIndexTableName = ((IndexInfo)(o)).GetTableName();
						IEnumerable<char> aIndexColumnName = ((IndexInfo)(o)).GetColumnName();

						bool aCaseModified = false;

						if (aReturnCatalog == false && aIndexCatalogName != null)
						{
							aIndexCatalogName = null;
							aCaseModified = true;
						}

						if (aReturnSchema == false && aIndexSchemaName != null)
						{
							aIndexSchemaName = null;
							aCaseModified = true;
						}

						if (aUpperCaseIdentifiers == true)
						{
                            aIndexCatalogName = Utilities.ToUpper(aIndexCatalogName as string);
                            aIndexSchemaName = Utilities.ToUpper((String)aIndexSchemaName);
							aIndexTableName = Utilities.ToUpper(aIndexTableName as string);
							// Only the catalog, schema, table and column names are upper-cased.
							// The index name is copied unchanged into the rebuilt entry.
							aIndexColumnName = Utilities.ToUpper((String)aIndexColumnName);
							aCaseModified = true;
						}

						if (aCaseModified == true)
						{
                            // The rebuilt entry keeps the uniqueness, primary, type, sort order
                            // and ordinal values of the original and takes the adjusted names.
                            data.SetValue(IndexInfo.CreateFrom(o as IndexInfo,

                                // 4th part id
                                (String)aIndexCatalogName,

                                // 3rd part id
                                aIndexSchemaName as String,

                                // 2nd part id
                                aIndexTableName as String,

                                // unqualified id
                                ((IndexInfo)(o)).GetIndexName(),

                                // the unqualified & case correct index column name (schema could be left out)
                                aIndexColumnName as String,

                                ((IndexInfo)(o)).GetIsUnique(),
                                ((IndexInfo)(o)).GetIsprimary(),
                                (o as IndexInfo).GetType(),
                                ((IndexInfo)(o)).GetSortOrder(),
                                (o as IndexInfo).GetOrdinal()), i);
						}
					}
					long end = TimeHelper.GetUnixTimeMilliseconds();
					connection.Log(Utilities.FormatString("{0} {1} {2}", new string[] {
						CoreLogMessages.LocalizedMessage("GOT_INDEXES", new object[] { tableName ?? "ALL" }),
						"-",
						CoreLogMessages.LocalizedMessage("METADATA_QUERY_RESULT", new object[] { (data is IndexInfo[]) ? ((IndexInfo[])data).Length : 0, end - start }) }), LogLevels.INFO);
					// The returned array is the one obtained from the next layer, with changed
					// entries replaced in place.
					return (IndexInfo [])data;
				} catch (NotSupportException n)
				{
					// NotSupportException must be caught before the general Exception handler to
					// be reached. It is logged only at DEBUG, while other errors are logged at
					// INFO, and both are rethrown.
					connection.Log(Utilities.FormatString("{0} {1} {2}", new string[] {
						CoreLogMessages.LocalizedMessage("NOT_SUPPORTED_GET_INDEXES", new object[] { tableName ?? "ALL" }),
						"-",
						CoreLogMessages.LocalizedMessage("EXCEPTION_MESSAGE", new object[] { Utilities.GetExceptionMessage(n) }) }), LogLevels.DEBUG);
					throw;
				} catch (Exception k)
				{
					connection.Log(Utilities.FormatString("{0} {1} {2}", new string[] {
						CoreLogMessages.LocalizedMessage("ERROR_GET_INDEXES", new object[] { tableName ?? "ALL" }),
						"-",
						CoreLogMessages.LocalizedMessage("EXCEPTION_MESSAGE", new object[] { Utilities.GetExceptionMessage(k) }) }), LogLevels.INFO);
					throw;
				}
			}

            /// <summary>
            /// Returns null instead of throwing when the next object does not implement
            /// IRelationalDataAccess. The result is not normalized for case, catalog or schema.
            /// </summary>
            public IResultSet GetRelationalCatalogs(string catalogName)
            {
                return (_next is IRelationalDataAccess) ? ((IRelationalDataAccess)(_next)).GetRelationalCatalogs(catalogName) : null;
            }

            /// <summary>
            /// Returns null when the next object lacks relational support. The schema name is
            /// passed through unchanged.
            /// </summary>
            public IResultSet GetRelationalUsers(string schemaName)
            {
                return (_next is IRelationalDataAccess) ? ((IRelationalDataAccess)(_next)).GetRelationalUsers(schemaName) : null;
            }

            /// <summary>
            /// The direction value is passed through as given. A next object without relational
            /// support yields null rather than an empty array.
            /// </summary>
            public ForeignKeyInfo[] GetForeignKeys(string catalogName, string schemaName, string tableName, int direction)
            {
                return (_next is IRelationalDataAccess) ? ((IRelationalDataAccess)(_next)).GetForeignKeys(catalogName, schemaName, tableName, direction) : null;
            }
		}
    }
}
