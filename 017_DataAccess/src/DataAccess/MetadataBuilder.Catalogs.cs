/*
 * Builds table and view metadata result sets for a TDS response, either across the databases of a
 * data model or across the schemas of one data source. Both methods collect rows from
 * BuildTableInfoVector into vectors and pair them with the ColumnSetTwo columns in a TdsResultSet.
 * The ds argument picks which of tables and views are read.
 */
using System;
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using TDS.Core;
using static execmodel.BaseValue;

namespace DataAccess
{
	sealed partial class MetadataBuilder
	{
		private static ITDSResult CollectCatalogResult(DataModelBase dataModel, String cat, String tableNamePattern, String schemaPattern, String ds)
		{
			// This single date is passed to every row built below.
			DateTime d = DateParameterHelper.GetCurrentDate(533, 537);
			JavaVector vs2 = (JavaVector)ColumnCatalog.BuildResultColumns(ColumnCatalog.ColumnSetTwo, null);
			JavaVector vs1 = new JavaVector();
			NameParts catalogParts = NameParts.Parse(cat);
			DaemonDataSource connectionSource;
			String[] catalogs = (String[])dataModel.ListDatabases();
			
			
			for (int n = 0; n < catalogs.Length; n++)
			{
				String catalog = catalogs[n];
				// A parsed Position of 1 makes every listed database match; otherwise only a
				// database whose name equals cat, ignoring case, is read.
				if (catalogParts.Position == 1 || Utilities.EqualIgnoreCase(catalog, cat))
				{
					connectionSource = (DaemonDataSource)dataModel.GetDatabase(catalog).GetDataSource();
					TableInfo[] tableinfos = null;
					TableInfo[] viewinfos = null;
					// A ds matching the first string reads tables only, one matching the second
					// reads views only, and any other value reads both.
					if (Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079459815, 13, 5, 11L), ds))
					{
						tableinfos  = connectionSource.GetTables(null, schemaPattern);
					}
					else if (Utilities.EqualIgnoreCase(ResponseParser.DecodeStringFromTable(8, 851964695, '¶'), ds))
					{
						viewinfos = (TableInfo[])connectionSource.GetViews(null, schemaPattern);
					}
					else
					{
						tableinfos  = connectionSource.GetTables(null, schemaPattern);
						viewinfos = (TableInfo[])connectionSource.GetViews(null, schemaPattern);
					}
					// For each database, tables are added before views, and databases keep the
					// order ListDatabases returned.
					if (tableinfos != null)
						vs1.AddAll(BuildTableInfoVector(new TableCollection(tableinfos), catalog, schemaPattern, d));
					if (viewinfos != null)
						vs1.AddAll(BuildTableInfoVector(new TableCollection(viewinfos), catalog, schemaPattern, d));
				}
			}
			
			return new TdsResultSet(vs2, vs1);
		}
		private static ITDSResult CollectSchemaResult(DaemonDataSource dataSource, String cat, String tableNamePattern, String schemaPattern, String ds, DateTime d)
		{
			ITDSResult result;
			// Any exception escaping the branches below, such as one from GetSchemas or from an
			// unguarded GetTables or GetViews call, is rethrown as a TDSProtocolException with
			// code 20.
			try
			{
				JavaVector columns = (JavaVector)ColumnCatalog.BuildResultColumns(ColumnCatalog.ColumnSetTwo, null);
				JavaVector vs3 = new JavaVector();
				JavaVector vs1 = new JavaVector();
				JavaVector vs2 = new JavaVector();
				SchemaInfo[] schemas = (SchemaInfo[])dataSource.GetSchemas(null);
				NameParts tableParts = NameParts.Parse(tableNamePattern);
				// A non-empty schemaPattern is queried once, and used as the row's schema name;
				// otherwise each schema is queried by its own name. With no schemas nothing is
				// queried either way.
				int schemaCount = schemas.Length;
				if (!Utilities.IsNullOrEmpty(schemaPattern) && schemaCount > 1)
					schemaCount = 1;

				// A null ds reads both tables and views, each in its own try, so a schema whose
				// lookup fails is skipped silently and the loop goes on.
				if (ds == null)
				{
					for (int i = 0; i < schemaCount; i++)
					{
						SchemaInfo schema = schemas[i];
						String schemaName = schemaPattern;
						if (Utilities.IsNullOrEmpty(schemaName))
							schemaName = schema.GetSchemaName();
						try
						{
							TableCollection tableinfos = new TableCollection(dataSource.GetTables(null, schemaName));
							// Position 0 leaves the collection unfiltered; any other position
							// filters it by the parsed text.
							if (tableParts.Position != 0)
								tableinfos.Filter(tableParts.Position, tableParts.Text);
							vs1.AddAll(BuildTableInfoVector(tableinfos, cat, schemaName, d));
						}
						catch (Exception){}

						try
						{
							TableCollection viewinfos = new TableCollection(dataSource.GetViews(null, schemaName));
							if (tableParts.Position != 0)
								viewinfos.Filter(tableParts.Position, tableParts.Text);
							vs2.AddAll(BuildTableInfoVector(viewinfos, cat, schemaName, d));
						}
						catch (Exception){}
					}
				}
				else if (Converter.GetEqualsIgnoreCase(ds, ResponseParser.DecodeStringAlternate(6, 333521332, '4')))
				{
					for (int i = 0; i < schemaCount; i++)
					{
						SchemaInfo schema = schemas[i];
						String schemaName = schemaPattern;
						if (Utilities.IsNullOrEmpty(schemaName))
							schemaName = schema.GetSchemaName();
						// Here the lookup is outside the try, so a failing schema ends the whole
						// call through the outer catch; only row building is guarded.
						TableCollection tableinfos = new TableCollection(dataSource.GetTables(null, schemaName));
						if (tableParts.Position != 0)
							tableinfos.Filter(tableParts.Position, tableParts.Text);
						try
						{
							vs1.AddAll(BuildTableInfoVector(tableinfos, cat, schemaName, d));
						}
						catch (Exception){}
					}
				}
				else if (Converter.GetEqualsIgnoreCase(ds, TDS_Token.DecodeCachedString(typeof(DoubleNegation), 4, 1094124475)))
				{
					for (int i = 0; i < schemaCount; i++)
					{
						SchemaInfo schema = schemas[i];
						String schemaName = schemaPattern;
						if (Utilities.IsNullOrEmpty(schemaName))
							schemaName = schema.GetSchemaName();
						// As in the tables-only branch, a failing GetViews call is not caught here
						// and reaches the outer catch.
						TableCollection viewinfos = new TableCollection(dataSource.GetViews(null, schemaName));
						if (tableParts.Position != 0)
							viewinfos.Filter(tableParts.Position, tableParts.Text);
						try
						{
							vs2.AddAll(BuildTableInfoVector(viewinfos, cat, schemaName, d));
						}
						catch (Exception){}
					}
				}
			
				// Views are placed ahead of tables, the reverse of the order in
				// CollectCatalogResult. A ds matching neither string leaves both vectors empty,
				// giving a result with columns but no rows.
				vs3.AddAll(vs2);
				vs3.AddAll(vs1);

				result = new TdsResultSet(columns, vs3);
			}
			catch (Exception ex)
			{
				throw new TDSProtocolException(20, ProtocolException.FormatException(ex));
			}
			return result;
		}
	}
}
