/*
 * Layers registered schema proxies over the next IDataAccess in a chain. Column and view metadata
 * requests are answered from the proxies first. Names are upper-cased when the connection's
 * properties ask for it. Column requests that no proxy can answer fall through to the next layer,
 * while view requests always also add the next layer's results. Queries are first passed through a
 * nested SQL modifier that lets each proxy substitute tables, and a true result sends the query
 * down a separate execution path. Proxies must be added with AddProxy before metadata or query
 * calls can see them.
 */
using System;
using System.Collections.Generic;
using EvdeFen.Sql;
using DataAccess;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	internal class CustomizedSchemaDataContext : ProxyIDataAccess
	{
		public CustomizedSchemaDataContext(EvdeFenConnection pConnection, IDataAccess pNext) : base(pConnection, pNext)
		{
			this.Conn = pConnection;
			// The list is created here, so GetColumns can walk it without a null check.
			this.proxyHolder.SchemaProxies = new JavaArrayList<SchemaProxy>();
		}

		private EvdeFenConnection Conn;
		private MIRORELSysContext.SchemaProxyHolder proxyHolder = new MIRORELSysContext.SchemaProxyHolder();
		public void AddProxy(SchemaProxy proxy)
		{
			this.proxyHolder.SchemaProxies.Add(proxy);
		}

		public override EvdeFen.Sql.ColumnInfo[] GetColumns(string catalog, string schema, string table)
		{
			string cat = (string)Conn.GetCatalogName();
			string sch = (string)GetDefaultSchema();
			// A null catalog or schema acts as a wildcard, and non-null values must equal the
			// connection's catalog and default schema, ignoring case.
			if (catalog == null || Utilities.EqualIgnoreCase(catalog, cat))
			{
				if (schema == null || Utilities.EqualIgnoreCase(schema, sch))
				{
					if (!Utilities.IsNullOrEmpty(table))
					{
						IEnumerable<char> proto = table;
						ColumnInfo[] objs = null;
						// The first proxy whose view names contain the table, ignoring case, wins.
						// The table name then takes the proxy's spelling, so "orders" becomes
						// "Orders" if the proxy lists "Orders".
						for (int i = 0; i < this.proxyHolder.SchemaProxies.Size(); i++)
						{
							object obj = this.proxyHolder.SchemaProxies.Get(i);
							string[] names = (obj as SchemaProxy).GetNames(SchemaProxy.TYPE_VIEWS);
							int index = Utilities.IndexOfIgnoreCase((string[])names, (string)proto);
							if (index >= 0)
							{
								proto = names[index];
								objs = (obj as SchemaProxy).GetSchema((object)proto as string);
								break;
							}
						}
						// When no proxy matched, objs stays null and the request goes to _next at
						// the end.
						if (objs != null)
						{
							if (this.Conn._properties.UpperCaseIdentifiers)
							{
								cat = Utilities.ToUpper(cat as string);
								sch = Utilities.ToUpper((string)(object)sch);
								proto = Utilities.ToUpper(proto as string);
							}
							for (int j = 0; j < objs.Length; j++)
							{
								EvdeFen.Sql.ColumnInfo info = objs[j];
								string alias = info.GetColumnAlias();
								if (this.Conn._properties.UpperCaseIdentifiers)
								{
									alias = Utilities.ToUpper(alias as string);
								}
								// Each column is rebuilt with its own attributes, but its catalog,
								// schema and table are replaced by the connection values and the
								// matched view name. The alias fills both name slots, and the
								// array entry is overwritten in place.
								objs[j] = EvdeFen.Sql.ColumnInfo.CreateFrom(
										info as EvdeFen.Sql.ColumnInfo,
										(info as EvdeFen.Sql.ColumnInfo).GetOrdinal(),
										cat,
										sch as string,
										proto as string,
										proto as string,
										alias,
										alias as string,
										info.GetDataType(),
										info.GetBinaryDataType(),
										info.GetColumnSize(),
										info.GetPrecision(),
										(info as EvdeFen.Sql.ColumnInfo).GetScale(),
										(info as EvdeFen.Sql.ColumnInfo).GetIsDbGenerated(),
										(info as EvdeFen.Sql.ColumnInfo).GetIsOwnedByDB(),
										(info as EvdeFen.Sql.ColumnInfo).GetIsHidden(),
										info.GetIsNullable(),
										(info as EvdeFen.Sql.ColumnInfo).GetIsReadonly(),
										(info as EvdeFen.Sql.ColumnInfo).GetIsKey(),
										info.GetIsAutoIncrement(),
										(info as EvdeFen.Sql.ColumnInfo).GetDescription(),
										(info as EvdeFen.Sql.ColumnInfo).GetReference()
								);
							}
							return (EvdeFen.Sql.ColumnInfo[])(object)objs;
						}
					}
				}
			}
			return _next.GetColumns(catalog, schema, table);
		}

		public override EvdeFen.Sql.TableInfo[] GetViews(string catalog, string schema, string view)
		{
			TableCollection ret = new TableCollection();
			string cat = (string)Conn.GetCatalogName();
			string sch = (string)GetDefaultSchema();
			if (this.proxyHolder.SchemaProxies != null)
			{
				for (int i = 0; i < this.proxyHolder.SchemaProxies.Size(); i++)
				{
					object obj = this.proxyHolder.SchemaProxies.Get(i);
					string[] names = (obj as SchemaProxy).GetNames(SchemaProxy.TYPE_VIEWS);
					// The upper-casing runs again for every proxy, which gives the same result
					// because upper-casing an upper-cased name changes nothing.
					if (this.Conn._properties.UpperCaseIdentifiers)
					{
						cat = (string)Utilities.ToUpper((object)cat as string);
						sch = (string)Utilities.ToUpper((object)sch as string);
					}
					foreach (string name in (string[])(object)names)
					{
						// Only the view name filters proxy entries, and a null view lists them
						// all. The catalog and schema arguments reach only the next layer.
						if ((view == null || Utilities.EqualIgnoreCase(view, (string)(object)name)))
					{
						string n = (string)(object)name;
						if (this.Conn._properties.UpperCaseIdentifiers)
						{
							n = Utilities.ToUpper(n as string);
						}
						((TableCollection)ret).Add(new TableInfo((string)(object)cat, (string)(object)sch as string, (string)n, "VIEW", null, null, false, null));
					}
					}
				}
			}
			// The next layer's views are appended after the proxy views, and duplicate names are
			// not removed.
			if (_next != null)
			{
				((TableCollection)ret).Add(_next.GetViews(catalog, schema, view));
			}
			return ((TableCollection)ret).ToArray();
		}

		public override IResultSet ExecuteQuery(SQLQuery sqlQuery, QueryParameterCollection commandParameters, int behavior)
		{
			object stmt;
			// On true, the parser's query is run on a new QueryCommand5 with an empty parameter
			// collection, so commandParameters and behavior are not passed on.
			if (new ProxySqlModifier().ModifyWithProxies(this.proxyHolder.SchemaProxies, sqlQuery.GetQuery()))
			{
				stmt = new QueryCommand5();
				((QueryCommand5)stmt).SetDataConnection(this.Conn);
				((QueryCommand5)stmt).SetQuery(sqlQuery.GetQuery());
				((QueryCommand5)stmt).SetCommandType(1);
				((QueryCommand5)stmt).Initialize();
				return (IResultSet)((QueryCommand5)stmt).Execute(new QueryParameterCollection());
			}
			return base.ExecuteQuery(sqlQuery, commandParameters, behavior);
		}

		/// <summary>
		/// Returns the connection's PRODUCT_NAME property, or ResultSetMetaData.DEFAULT when that
		/// property is null or empty.
		/// </summary>
		private string GetDefaultSchema()
		{
			IEnumerable<char> container = this.Conn.GetConnectionProperty(LiveConnectionProps.PRODUCT_NAME);
			if (Utilities.IsNullOrEmpty((string)(object)container))
			{
				container = ResultSetMetaData.DEFAULT;
			}
			return (string)(object)container;
		}

		#region SQL Modification

		/// <summary>
		/// A visitor that runs each proxy's GetTable over plain tables and over columns that name
		/// no table.
		/// </summary>
		internal sealed class ProxySqlModifier:EvdeFen.Sql.SqlModifier
		{
			private DataAccess.ExpressionParser.SchemaHolder holder = new DataAccess.ExpressionParser.SchemaHolder();

			public bool ModifyWithProxies(JavaArrayList<SchemaProxy> proxies, SqlParser parser)
			{
				this.holder.Schemas = proxies;
				return Modify(parser);
			}

			/// <summary>
			/// Each proxy receives the previous proxy's result, so the order of the proxies decides
			/// the final table. Nested joins and subqueries go to the base visitor.
			/// </summary>
			protected override SqlTable Visit(SqlTable table)
			{
				if (!table.IsNestedJoinTable() && !table.IsNestedQueryTable())
				{
					ISqlElement val = table;
					foreach (SchemaProxy proxy in this.holder.Schemas)
					{
						val = proxy.GetTable((object)val as SqlTable);
					}
					return (SqlTable)(object)val;
				}
				return base.Visit(table);
			}

			protected override SqlColumn Visit(SqlColumn column)
			{
				// A column with no table is bound to the statement's table. A wildcard always gets
				// that table, and any other column is replaced only if some proxy returned a
				// different table object.
				if (!(column is SqlGeneralColumn) && column.GetTable() == null)
				{
					ISqlElement val = _statement.GetTable();
					if ((val as SqlTable) == null)
					{
						return base.Visit(column);
					}
					if (column is SqlWildcardColumn)
					{
						return new SqlWildcardColumn(val as SqlTable);
					}
					SqlTable original = (SqlTable)val;
					foreach (SchemaProxy proxy in this.holder.Schemas)
					{
						val = proxy.GetTable((object)val as SqlTable);
					}
					if (!ReferenceEquals(val, original))
					{
						return new SqlGeneralColumn((SqlTable)(object)val, column.GetColumnName(), column.GetAlias(), column.GetValueExpr(), column.HasAlias());
					}
				}
				return base.Visit(column);
			}
		}

		#endregion

		/// <summary>
		/// Builds the instance with the type's parameterless constructor, and key1 and key2 do not
		/// affect the result.
		/// </summary>
		internal static object CreateInstance<T0>(T0 type, int key1, int key2) where T0 : System.Type
		{
			return System.Activator.CreateInstance(type);
		}
	}
}
