/*
 * Lists schema descriptors that match an optional catalog filter and an optional schema filter. It
 * chooses one of four strategies depending on whether the connection reports support for multiple
 * catalogs and for multiple schemas. Filters compare case-insensitively, and a null filter matches
 * anything. The static constructor registers a resource resolver before the type is first used. A
 * nested holder groups per-scan names, tree cursors, a position and a string-to-int map.
 */
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using DataAccess;
using System.Collections;

namespace MelmeTro.core {  
	internal partial class MIRORELInfoContext : MIRORELContextBase, IRelationalDataAccess
	{ 
		static MIRORELInfoContext()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// a filters catalogs and b filters schemas, each skipped when null; when nothing matches,
		/// the returned array is empty rather than null.
		/// </summary>
		private SchemaInfo[] FindSchemas(string a, string b)
		{  //:: throws DataAccessException
			JavaArrayList<SchemaInfo> temp = new JavaArrayList<SchemaInfo>();
			string thisCatName = _dataConnection.GetCatalogName();
			string thisSchemaName = _dataConnection.GetSchemaName();
			if( _dataConnection.GetDbOptionAsBoolean( DbOptions.SupportsMultipleCatalogs ) && _dataConnection.GetDbOptionAsBoolean( DbOptions.SupportsMultipleSchemas ))
			{
				// try to get schemas in every catalog
				CatalogInfo[] catalog = _dataConnection.GetCatalogs() as CatalogInfo[];
				// If GetCatalogs yields null or a non-CatalogInfo array, the loop still runs once
				// with a null catalog name, so schemas are requested without a catalog.
				int howMany = catalog != null ? catalog.Length : 1;
				int counter = 0;
				while (counter < howMany)
				{
					string catName = null;
					if (catalog != null)
					{
						catName = catalog[counter].GetCatalogName();
						if (a != null && !Utilities.EqualIgnoreCase(a, catName))
						{
							counter++;
							continue;
						}
					}
					SchemaInfo[] catInfoArray = _dataConnection.GetSchemas(catName) as SchemaInfo[];

					// get all schemas
					int howManyTimes = 0;
					while( catInfoArray != null && howManyTimes < catInfoArray.Length )
					{
						SchemaInfo info = catInfoArray[ howManyTimes ];
						if( b != null && !Utilities.EqualIgnoreCase(b, info.GetSchemaName()))
						{
							howManyTimes++;
							continue;
						}
						// Schemas returned without a catalog are rebuilt with the catalog being
						// scanned (which may itself be null).
						if( info.GetCatalogName() == null )
						{
							info = SchemaInfo.CreateFrom( info, catName, info.GetSchemaName() );
						}
						temp.Add( info );
						howManyTimes++;
					}
					counter++;
				}
			}
			else if (_dataConnection.GetDbOptionAsBoolean(DbOptions.SupportsMultipleCatalogs))
			{
				// one schema in every catalog
				CatalogInfo[] catalog = _dataConnection.GetCatalogs() as CatalogInfo[];
				if (catalog != null && catalog.Length > 0)
				{
					foreach( CatalogInfo anItem in catalog )
					{
						if (a != null && !Utilities.EqualIgnoreCase(a, anItem.GetCatalogName()))
						{
							continue;
						}
						// Each catalog holds only the connection's own schema, so each matching
						// catalog gives one result; catalogs X and Y with null filters give two
						// entries, both named thisSchemaName.
						if (b != null && !Utilities.EqualIgnoreCase(b, thisSchemaName))
						{
							continue;
						}
						temp.Add(new SchemaInfo(anItem.GetCatalogName(), thisSchemaName, (App.Messaging.PropertyMap)null));
					}
				}
			}
			else if (_dataConnection.GetDbOptionAsBoolean(DbOptions.SupportsMultipleSchemas))
			{
				// all schemas in this catalog
				SchemaInfo[] catInfoArray = _dataConnection.GetSchemas(thisCatName) as SchemaInfo[];
				int howManyTimes = 0;
				while( catInfoArray != null && howManyTimes < catInfoArray.Length )
				{
					SchemaInfo info = catInfoArray[ howManyTimes ];
					// This tests the connection's own catalog, not the schema's, so a non-matching
					// a skips every schema and yields an empty result.
					if( a != null && !Utilities.EqualIgnoreCase(a, thisCatName))
					{
						howManyTimes++;
						continue;
					}
					if( info.GetCatalogName() == null )
					{
						info = SchemaInfo.CreateFrom( info, thisCatName, info.GetSchemaName() );
					}
					if( b != null && !Utilities.EqualIgnoreCase(b, info.GetSchemaName()))
					{
						howManyTimes++;
						continue;
					}
					temp.Add( info );
					howManyTimes++;
				}
			}
			else
			{
				// only this catalog and schema
				if ((a == null || Utilities.EqualIgnoreCase(a, thisCatName)) && (b == null || Utilities.EqualIgnoreCase(b, thisSchemaName)))
				{
					temp.Add(new SchemaInfo(thisCatName, thisSchemaName, (App.Messaging.PropertyMap)null));
				}
			}

			return (SchemaInfo[]) temp.ToArray();
		}

		internal sealed class ScanState
		{
			internal string CatalogName;
			internal string SchemaName;
			internal JavaVector<XmlTreeCursor> Entries;
			internal int Cursor;
			internal XmlFlattenNode FlattenRoot;
			internal JavaHashtable<string, int> IndexMap;
		}
    }
}
