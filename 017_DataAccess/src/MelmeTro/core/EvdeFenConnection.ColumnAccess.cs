/*
 * Wraps the next data-access layer for column and procedure metadata lookups, forwarding each call
 * unchanged and then rewriting the returned entries to match the connection's properties.
 * Depending on those properties, catalog and schema names are cleared or all identifiers are
 * upper-cased, and column ordinals can be renumbered. Each lookup logs a start entry. On success
 * it logs the result count and elapsed milliseconds; on failure it logs the exception message and
 * rethrows. The connection's property object is initialized on every call before its flags are
 * read.
 */
using System;

namespace MelmeTro.core {
	internal abstract partial class EvdeFenConnection : ICoreConnection, EvdeFen.Sql.IDataConnection, LogEventHandler {
		internal sealed partial class ConnectionDataAccess : EvdeFen.Sql.ProxyIDataAccess, global::DataAccess.IColumnMetadataSource, EvdeFen.Sql.IDataAccess, EvdeFen.Sql.IRelationalDataAccess {
			/// <summary>
			/// The three arguments go to GetNext() unchanged. c is used only in log text, where a
			/// fallback string replaces it when it is null.
			/// </summary>
			public override EvdeFen.Sql.ColumnInfo[] GetColumns(string a, string b, string c) {
				EvdeFenConnection connection = this.connection;
				string startMessage = ConnectionOption.DecodeString(11, 1116025367, 3);
				connection.Log(CoreLogMessages.LocalizedMessage(startMessage, new object[] { c == null ? MIMEPart.Ⴃ(null, 5, '\'', 278968933) : c }), 2);
				long start = global::DataAccess.TimeHelper.GetUnixTimeMilliseconds();
				try {
					EvdeFen.Sql.ColumnInfo[] columns = GetNext().GetColumns(a, b, c);
					// Initialize runs after the inner lookup and before any flag is read, so the
					// flags reflect the connection's current state.
					connection._properties.Initialize(connection);
					bool upperCase = connection._properties.UpperCaseIdentifiers;
					bool returnCatalog = connection._properties.ReturnCatalog;
					bool returnSchema = connection._properties.ReturnSchema;
					// The result is true when the string array for the QueryFullMetadata option
					// contains the given value, compared case-insensitively.
					// IndexOfValueIgnoreCase returns -1 when the value is absent.
					bool fullMetadata = EvdeFenConnection.IndexOfValueIgnoreCase((string[])connection.GetDbOption(EvdeFen.Sql.DbOptions.QueryFullMetadata), MIMEPart.Ⴃ(null, 1, '@', 278969215)) > -1;

					// When no flag calls for a rewrite, the array from the inner layer is returned
					// as is.
					if (upperCase || !returnCatalog || !returnSchema || fullMetadata) {
						// The counter numbers columns within each run of consecutive entries from
						// the same table. It is only read or advanced in full-metadata mode.
						int ordinal = 0;
						for (int index = 0; index < columns.Length; index++) {
							EvdeFen.Sql.ColumnInfo column = columns[index];
							string catalog = column.GetCatalogName();
							string schema = column.GetSchemaName();
							string table = column.GetTableName();
							string name = column.GetColumnName();
							int columnOrdinal = column.GetOrdinal();
							bool changed = false;

							// changed is set only when a value is actually removed, so an
							// already-null catalog or schema does not force a copy.
							if (!returnCatalog && catalog != null) {
								catalog = null;
								changed = true;
							}
							if (!returnSchema && schema != null) {
								schema = null;
								changed = true;
							}
							// Upper-casing always marks the entry as changed, so every column is
							// rebuilt when this flag is on, even if it is already upper case.
							if (upperCase) {
								catalog = Utilities.ToUpper(catalog);
								schema = Utilities.ToUpper(schema);
								table = Utilities.ToUpper(table);
								name = Utilities.ToUpper(name);
								changed = true;
							}
							if (fullMetadata) {
								// The previous entry may already have been replaced in this loop,
								// so its names are the rewritten ones. The comparison also ignores
								// case. For tables T1, T1, T2 the ordinals become 0, 1, 0. For T1,
								// T2, T1 they become 0, 0, 0, because only adjacent entries are
								// compared.
								if (index > 0) {
									EvdeFen.Sql.ColumnInfo previous = columns[index - 1];
									bool sameTable = Utilities.EqualIgnoreCase(table, previous.GetTableName())
										&& Utilities.EqualIgnoreCase(schema, previous.GetSchemaName())
										&& Utilities.EqualIgnoreCase(catalog, previous.GetCatalogName());
									if (!sameTable) {
										ordinal = 0;
									}
								}
								// An ordinal that already matches the counter does not by itself
								// trigger a rebuild.
								if (columnOrdinal != ordinal) {
									columnOrdinal = ordinal;
									changed = true;
								}
								ordinal++;
							}
							if (changed) {
								// The replacement keeps every other attribute of the original
								// column and takes only the rewritten names and ordinal.
								columns[index] = EvdeFen.Sql.ColumnInfo.CreateFrom(column, columnOrdinal, catalog, schema, table, table, name, name, column.GetDataType(), column.GetBinaryDataType(), column.GetColumnSize(), column.GetPrecision(), column.GetScale(), column.GetIsDbGenerated(), column.GetIsOwnedByDB(), column.GetIsHidden(), column.GetIsNullable(), column.GetIsReadonly(), column.GetIsKey(), column.GetIsAutoIncrement(), column.GetDescription(), column.GetReference());
							}
						}
					}

					// The success entry has three parts: c or its fallback, a fixed segment, and
					// the entry count with the time elapsed since start. A null result counts as
					// 0.
					long end = global::DataAccess.TimeHelper.GetUnixTimeMilliseconds();
					string format = MelmeTro.Formatters.toitalic.Ⴃ(991557929, 'ß', 0);
					string[] parts = new string[3];
					parts[0] = CoreLogMessages.LocalizedMessage(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksEncrypt.ETEA), 1, 1094170302), new object[] { c == null ? MIMEPart.Ⴃ(null, 5, 'V', 278968933) : c });
					parts[1] = global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079453765, 4, 2, 10L);
					parts[2] = CoreLogMessages.LocalizedMessage(TDS.Core.TDS_Token.DecodeCachedString(typeof(TDS.Core.TDS_DONE), 0, 1094170264), new object[] { columns == null ? 0 : columns.Length, end - start });
					connection.Log(Utilities.FormatString(format, parts), 1);
					return columns;
				} catch (Exception ex) {
					string format = MelmeTro.Formatters.toitalic.Ⴃ(991557921, 'ò', 8);
					string[] parts = new string[3];
					parts[0] = CoreLogMessages.LocalizedMessage(TDS.Core.TDS_Token.DecodeCachedString(typeof(global::DataAccess.Hash384Algorithm), 7, 1094170296), new object[] { c == null ? MIMEPart.Ⴃ(null, 1, '\u0017', 278968929) : c });
					parts[1] = global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079453775, 18, 8, 10L);
					parts[2] = CoreLogMessages.LocalizedMessage(global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079446502, 31, 4, 5L), new object[] { Utilities.GetExceptionMessage(ex) });
					connection.Log(Utilities.FormatString(format, parts), 1);
					throw;
				}
			}

			/// <summary>
			/// Follows the same forward, rewrite, log pattern as GetColumns, but has no ordinal
			/// step and rewrites only catalog, schema and procedure name.
			/// </summary>
			public override EvdeFen.Sql.SpInfo[] GetProcedures(string a, string b, string c)
			{
				EvdeFenConnection connection = this.connection;
				string startMessage = nsoftware.IPWorks.ECertMgr.Ⴍ(13, 8, 675250948);
				connection.Log(CoreLogMessages.LocalizedMessage(startMessage, new object[] { c == null ? MIMEPart.Ⴃ(null, 5, '»', 278968933) : c }), 2);
				long start = global::DataAccess.TimeHelper.GetUnixTimeMilliseconds();
				try {
					EvdeFen.Sql.SpInfo[] procedures = GetNext().GetProcedures(a, b, c);
					// A null result from the inner layer skips rewriting and is logged as 0
					// procedures.
					if (procedures != null) {
						connection._properties.Initialize(connection);
						bool upperCase = connection._properties.UpperCaseIdentifiers;
						bool returnCatalog = connection._properties.ReturnCatalog;
						bool returnSchema = connection._properties.ReturnSchema;

						if (upperCase || !returnCatalog || !returnSchema) {
							int count = procedures.Length;
							for (int index = 0; index < count; index++) {
								EvdeFen.Sql.SpInfo procedure = procedures[index];
								string catalog = procedure.GetCatalogName();
								string schema = procedure.GetSchemaName();
								string name = procedure.GetProcedureName();
								bool changed = false;

								if (!returnCatalog && catalog != null) {
									catalog = null;
									changed = true;
								}
								if (!returnSchema && schema != null) {
									schema = null;
									changed = true;
								}
								// As with columns, enabling upper-casing rebuilds every procedure
								// entry.
								if (upperCase) {
									catalog = Utilities.ToUpper(catalog);
									schema = Utilities.ToUpper(schema);
									name = Utilities.ToUpper(name);
									changed = true;
								}
								if (changed) {
									// The replacement keeps the original's procedure type, hidden
									// flag and description.
									procedures[index] = EvdeFen.Sql.SpInfo.CreateFrom(procedure, catalog, schema, name, procedure.GetProcedureType(), procedure.GetIsHidden(), procedure.GetDescription());
								}
							}
						}
					}

					// The success entry logs the procedure count, or 0 for a null result, and the
					// milliseconds since start.
					long end = global::DataAccess.TimeHelper.GetUnixTimeMilliseconds();
					string format = MelmeTro.Formatters.toitalic.Ⴃ(991557930, 'ö', 3);
					string[] parts = new string[3];
					parts[0] = CoreLogMessages.LocalizedMessage(global::DataAccess.DaemonDataSourceFactory.ResolveName('Å', 2, 1485129424, typeof(global::DataAccess.IPacketHandler)), new object[] { c == null ? MIMEPart.Ⴃ(null, 2, 'K', 278968930) : c });
					parts[1] = global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079453766, 21, 1, 10L);
					parts[2] = CoreLogMessages.LocalizedMessage(TDS.Core.TDS_Token.DecodeCachedString(typeof(global::DataAccess.DataConnection), 6, 1094170270), new object[] { procedures == null ? 0 : procedures.Length, end - start });
					connection.Log(Utilities.FormatString(format, parts), 1);
					return procedures;
				} catch (Exception ex) {
					string format = MelmeTro.Formatters.toitalic.Ⴃ(991557930, 'A', 3);
					string[] parts = new string[3];
					parts[0] = CoreLogMessages.LocalizedMessage(global::DataAccess.DaemonDataSourceFactory.ResolveName('w', 3, 1485129425, typeof(SessionStatus)), new object[] { c == null ? MIMEPart.Ⴃ(null, 8, '£', 278968936) : c });
					parts[1] = global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079453762, 7, 5, 6L);
					parts[2] = CoreLogMessages.LocalizedMessage(global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079446496, 20, 2, 10L), new object[] { Utilities.GetExceptionMessage(ex) });
					connection.Log(Utilities.FormatString(format, parts), 1);
					throw;
				}
			}
		}
	}
}
