/*
 * Builds a result set that lists the stored procedures of every data source registered on the
 * resolved connection. For each entry it fetches the schemas, then fetches each schema's
 * procedures by catalog and schema name. Each procedure becomes an item whose attributes fill one
 * row of a DaemonSysResultSet shaped by the provider's Columns. A failed schema or procedure fetch
 * is logged when a Logger is set and yields no rows, so listing continues with the next schema or
 * entry.
 */
using EvdeFen.Sql;
using Community.CsharpSqlite;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;
using System;
using System.Collections;
namespace DataAccess
{
	internal sealed class ProcedureResultSet : ResultSetProvider
	{
		public ProcedureResultSet(DataSourceRegistry connection, ColumnInfo[] columns) : base(connection, columns)
		{
		}

		public override IResultSet BuildResultSet()
		{
			object obj = null;
			JavaArrayList<MIRORELItem> arrayList = new JavaArrayList<MIRORELItem>();
			// The enumerator is released in the finally block, so disposal happens even if
			// building a row throws.
			IEnumerator enumerator = this.ResolveConnection().Entries.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					obj = enumerator.Current;
					// An empty array is the fallback, so a failed GetSchemas call leaves nothing
					// to loop over instead of a null array.
					SchemaInfo[] array = new SchemaInfo[0];
					try
					{
						array = (obj as DataSourceEntry).DataSource.GetSchemas(null);
					}
					catch (Exception ex)
					{
						if (Logger != null)
						{
							Logger.Log(LogLevel.ERROR, CommandText, Utilities.GetExceptionMessage(ex as Exception));
						}
					}
					foreach (SchemaInfo schemaInfo in array)
					{
						// This is the same empty fallback as for schemas, so a failed procedure
						// fetch skips only this schema.
						SpInfo[] array2 = new SpInfo[0];
						try
						{
							array2 = (obj as DataSourceEntry).DataSource.GetProcedures(schemaInfo.GetCatalogName(), schemaInfo.GetSchemaName());
						}
						catch (Exception ex2)
						{
							if (Logger != null)
							{
								Logger.Log(LogLevel.ERROR, CommandText, Utilities.GetExceptionMessage(ex2 as Exception));
							}
						}
						SpInfo[] array3 = array2;
						for (int j = 0; j < array3.Length; j++)
						{
							SpInfo spInfo = array3[j];
							MIRORELItem rsbitem = MelmeTroUtil.GetEmptyItem();
							arrayList.Add(rsbitem);
							// Database and CatalogName hold the same catalog value, as do Schema
							// and SchemaName, and Name and ProcedureName, so either column
							// spelling is filled.
							rsbitem.SetAttr("Database", spInfo.GetCatalogName());
							rsbitem.SetAttr("Schema", spInfo.GetSchemaName());
							rsbitem.SetAttr("Name", spInfo.GetProcedureName());
							rsbitem.SetAttr("CatalogName", spInfo.GetCatalogName());
							rsbitem.SetAttr("SchemaName", spInfo.GetSchemaName());
							rsbitem.SetAttr("ProcedureName", spInfo.GetProcedureName());
							rsbitem.SetAttr("ProcedureType", spInfo.GetProcedureType());
							// Each of the remaining attributes takes its name and value from a
							// resolver call at run time rather than from a literal.
							rsbitem.SetAttr(StringResolver.DecodeString(9L, null, 994085119, 3), MIMEPart.Ⴃ(null, 1, '\u0002', 278973610));
							rsbitem.SetAttr(StringResolver.DecodeString(3L, null, 994085101, 2), StringResolver.DecodeString(11L, null, 994086562, 7));
							rsbitem.SetAttr(toitalic.Ⴃ(991495562, '\u0014', 6), ConnectionOption.DecodeString(11, 1116027506, 1));
							rsbitem.SetAttr(DaemonDataSourceFactory.ResolveName('Ú', 5, 1485161795, typeof(Sqlite3.dxCodec)), ConnectionOption.DecodeString(1, 1116022698, 4));
							rsbitem.SetAttr(ReturnValueCommand.DecodeTableEntry(1079323446, 31, 0, 3L), MIMEPart.Ⴃ(null, 8, '`', 278973603));
							rsbitem.SetAttr(ResponseParser.DecodeStringAlternate(4, 333555161, '\u0091'), MIMEPart.Ⴃ(null, 4, '\n', 278973615));
						}
					}
				}
			}
			finally
			{
				// Dispose is called only when the enumerator is a JavaArrayListEnum; other
				// enumerator types are left as they are.
				if (enumerator as JavaArrayListEnum<DataSourceEntry> != null)
				{
					((IDisposable)(enumerator as JavaArrayListEnum<DataSourceEntry>)).Dispose();
				}
			}
			return new DaemonSysResultSet(this.Columns, arrayList, CoreTypeConverter.Default) as IResultSet;
		}

		/// <summary>
		/// Nothing is released here, because all rows are already in memory once BuildResultSet
		/// returns.
		/// </summary>
		public override void CloseResources()
		{
		}

		/// <summary>
		/// The runtime runs this once, before the type is first used, so the resolver is registered
		/// before any result set is built.
		/// </summary>
		static ProcedureResultSet()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
