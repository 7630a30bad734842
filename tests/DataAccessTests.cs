using System.Collections.Generic;
using System.Linq;
using App.Messaging;
using EvdeFen.Sql;
using Xunit;

namespace Tests
{
	public class DataAccessTests
	{
		// GetSchema's Tables and Columns come from the embedded table scripts, read through the data
		// access layers the connection builds (no shop call is made for metadata).
		[Fact]
		public void TablesAndColumnsComeFromTheScripts()
		{
			PooledConnection connection = new PooledConnection(null);

			List<string> tables = connection.GetTables(null, null, null).Select(t => t.GetTableName()).ToList();
			List<string> views = connection.GetViews(null, null, null).Select(t => t.GetTableName()).ToList();
			// Scripts with POST, MERGE or DELETE besides GET are tables, the GET-only ones views.
			Assert.Contains("Members", tables);
			Assert.Contains("Orders", views);
			Assert.Contains("Products", views);
			Assert.Contains("OrderNotes", views);
			Assert.DoesNotContain("OrderNotes", tables);
			Assert.DoesNotContain("Sys_Connect", tables);

			ColumnInfo[] columns = connection.GetColumns(null, null, "Members");
			List<string> names = columns.Select(c => c.GetColumnName()).ToList();
			Assert.Equal("MemberId", names[0]);
			Assert.Contains("MemberName", names);
			Assert.Contains("JoinDate", names);
			ColumnInfo memberId = columns.First(c => c.GetColumnName() == "MemberId");
			Assert.True(memberId.GetIsKey());
			Assert.Equal("Members", memberId.GetTableName());
			ColumnInfo joinDate = columns.First(c => c.GetColumnName() == "JoinDate");
			Assert.True(joinDate.GetIsReadonly());
			Assert.False(memberId.GetIsReadonly());
		}

		// The Members script names the element its rows repeat under; its XML reader turns a reply
		// of the shop, fed in pieces as it arrives, into one row per member, with nested elements and
		// attributes flattened into column names.
		[Fact]
		public void TheScriptsXmlReaderTurnsAReplyIntoRows()
		{
			ScriptCompiler compiler = new ScriptCompiler((string)null);
			compiler.ParseScript(null, "Members.rsd", ScriptRegistry.ForDefaultShop().GetFile("MEMBERS.RSD"), null, null);
			string repeatPath = null;
			// The parsed script sits in the compiler's root block; its set elements are its children.
			for (int i = 0; i < compiler.rootNode.GetChildCount(); i++)
			{
				ElementNode block = compiler.rootNode.GetChildAt(i);
				for (int j = 0; j < block.GetChildCount(); j++)
				{
					ElementNode node = block.GetChildAt(j);
					if (node.ScriptBuilder is SetElement && AttributeValue(node, "attr") == "repeatelementxpath")
						repeatPath = AttributeValue(node, "value");
				}
			}
			Assert.Equal("result_data/member_list/member", repeatPath);

			string reply = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
				+ "<result_data><total_count>2</total_count><member_list>"
				+ "<member><member_id>M001</member_id><member_name>Taro &amp; Co</member_name><group_id>3</group_id>"
				+ "<notes><note num=\"1\">first</note></notes></member>"
				+ "<member><member_id>M002</member_id><member_name><![CDATA[Hanako <b>]]></member_name><group_id>4</group_id></member>"
				+ "</member_list></result_data>";

			PooledConnection connection = new PooledConnection(null);
			RequestContext3 call = new RequestContext2(connection, connection.GetDataAccess()).CreateRequest(null, new RowBatch());
			XmlRecordReader reader = new XmlRecordReader(call);
			reader.ConfigureWithPath(new PropertyMap(), repeatPath, true);
			char[] text = reply.ToCharArray();
			for (int offset = 0; offset < text.Length; offset += 17)
				reader.FeedBuffer(text, offset, System.Math.Min(17, text.Length - offset));

			List<DataRow2> rows = reader.GetRecords().ToList();
			Assert.Equal(2, rows.Count);
			Assert.Equal("M001", rows[0].GetValue("member_id"));
			Assert.Equal("Taro & Co", rows[0].GetValue("member_name"));
			Assert.Equal("3", rows[0].GetValue("group_id"));
			Assert.Equal("first", rows[0].GetValue("notes_note"));
			Assert.Equal("1", rows[0].GetValue("notes_note@num"));
			Assert.Equal("M002", rows[1].GetValue("member_id"));
			Assert.Equal("Hanako <b>", rows[1].GetValue("member_name"));
		}

		// A snapshot of the metadata cache keeps what it held when taken, whatever the cache is given or
		// loses afterwards, and the other way round.
		[Fact]
		public void MetadataCacheSnapshotStandsApart()
		{
			SchemaCache cache = new SchemaCache("shop", "main", 300);
			cache.AddCatalogs(new[] { "shop" });
			cache.StoreSchemas("shop", new[] { new SchemaInfo("shop", "main", (PropertyMap)null) });
			cache.SetStateFor(CachingDataAccess.MetadataKind.Schemas, "shop", null, CachingDataAccess.CacheState.Complete);
			cache.StoreTables("shop", "main", new[] { new TableInfo("shop", "main", "Members", "TABLE", null, null, false, null) });
			cache.SetStateFor(CachingDataAccess.MetadataKind.Views, "shop", "main", CachingDataAccess.CacheState.Complete);
			SchemaCache snapshot = cache.Snapshot();

			cache.StoreTables("shop", "main", new[] { new TableInfo("shop", "main", "Orders", "VIEW", null, null, false, null) });
			snapshot.StoreSchemas("shop", new[] { new SchemaInfo("shop", "other", (PropertyMap)null) });
			Assert.Equal(new[] { "Members" }, snapshot.GetTables(null, null, null).Select(t => t.GetTableName()).ToArray());
			Assert.Equal(new[] { "main" }, cache.GetSchemas("shop").Select(s => s.GetSchemaName()).ToArray());
			cache.Invalidate(CachingDataAccess.MetadataKind.Schemas, "shop", null, null);
			Assert.Equal(new[] { "main", "other" }, snapshot.GetSchemas("shop").Select(s => s.GetSchemaName()).ToArray());
		}

		// The public provider class answers GetSchema's Tables and Columns from the same scripts once
		// opened; no shop call is made (the base URL points at a closed port).
		[Fact]
		public void GetSchemaThroughTheProviderClass()
		{
			using (var connection = new System.Data.CData.DrabeDex.GMOMakeShopConnection("Shop Id=stubshop;DisableTelemetry=true;Other=\"BaseURL=http://127.0.0.1:1/api/\""))
			{
				connection.Open();
				System.Data.DataTable tables = connection.GetSchema("Tables");
				System.Data.DataRow members = tables.Select("TABLE_NAME = 'Members'").Single();
				Assert.Equal("BASE TABLE", members["TABLE_TYPE"]);
				Assert.Equal("VIEW", tables.Select("TABLE_NAME = 'Orders'").Single()["TABLE_TYPE"]);

				System.Data.DataTable columns = connection.GetSchema("Columns", new string[] { null, null, "Members" });
				System.Data.DataRow memberId = columns.Rows[0];
				Assert.Equal("MemberId", memberId["COLUMN_NAME"]);
				Assert.Equal(1, System.Convert.ToInt32(memberId["ORDINAL_POSITION"]));
				Assert.True((bool)memberId["IS_KEY"]);
				System.Data.DataRow joinDate = columns.Select("COLUMN_NAME = 'JoinDate'").Single();
				Assert.True((bool)joinDate["IS_READONLY"]);
				Assert.Equal("YES", joinDate["IS_NULLABLE"]);
			}
		}

		// The source's indexes, passed up through the connection's logging layer; the settings
		// that rewrite them (UpperCaseIdentifiers, ReturnSchema) keep each index's name.
		private sealed class IndexSource : ProxyIDataAccess
		{
			public IndexSource() : base(null, null) { }

			public override IndexInfo[] GetIndexes(string catalog, string schema, string table)
			{
				return new[] { new IndexInfo("Shop", "Main", "Orders", "IX_Orders_Customer", "Customer", false, false, 3, "A", 1, (PropertyMap)null) };
			}
		}

		[Fact]
		public void IndexesRewrittenByTheSettingsKeepTheirNames()
		{
			PooledConnection connection = new PooledConnection(null);
			connection.SetConnectionProperty("ReturnSchema", "false");
			IndexInfo index = new ConnectionBase.LoggingDataAccess(new IndexSource(), connection).GetIndexes(null, null, "Orders").Single();
			Assert.Null(index.GetSchemaName());
			Assert.Equal("IX_Orders_Customer", index.GetIndexName());
			Assert.Equal("Customer", index.GetColumnName());

			connection = new PooledConnection(null);
			connection.SetConnectionProperty("UpperCaseIdentifiers", "true");
			index = new ConnectionBase.LoggingDataAccess(new IndexSource(), connection).GetIndexes(null, null, "Orders").Single();
			Assert.Equal("ORDERS", index.GetTableName());
			Assert.Equal("IX_Orders_Customer", index.GetIndexName());
			Assert.Equal("CUSTOMER", index.GetColumnName());
		}

		// A base location that names the db.rsc file resolves a relative name in its folder.
		[Fact]
		public void AResourcePathBesideTheDbFileHasOneSeparator()
		{
			Assert.Equal("x/q", DataAccessBase.CombinePath("x/db.rsc", "q"));
			Assert.Equal("x/q", DataAccessBase.CombinePath("x/", "q"));
			Assert.Equal("x/q", DataAccessBase.CombinePath("x", "q"));
		}

		// ALTER TABLE ... RENAME renames a column with or without the COLUMN keyword (PostgreSQL).
		[Fact]
		public void PostgreSqlColumnRenameWithoutTheColumnKeyword()
		{
			foreach (string action in new[] { "RENAME a TO b", "RENAME COLUMN a TO b" })
			{
				ReNameColumnAction rename = (ReNameColumnAction)new PostgreSqlDialect2().ParseAlterAction(new SqlTokenizer(action));
				Assert.Equal("a", rename.GetSrcColumn().GetColumnName());
				Assert.Equal("b", rename.GetNameToColumn().GetColumnName());
			}
		}

		// A rename backup is restored when no table holds the name any more (its drop fails).
		[Fact]
		public void RenameBackupRestoresWhenTheTableIsGone()
		{
			string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "backup-" + System.Guid.NewGuid().ToString("N") + ".db");
			PropertyMap properties = new PropertyMap();
			properties.Put("providername", "System.Data.SQLite");
			properties.Put("connectionstring", "Data Source=" + file);
			BaseDataAccess cache = (BaseDataAccess)new DataAccessManager(new PooledConnection(null)).CreateDataAccess("System.Data.SQLite", properties);
			cache.Connect();
			try
			{
				cache.ExecuteQuery(new SQLQuery(SqlParser.Parse("CREATE TABLE Picked (MemberId VARCHAR(20))"), QueryType.DDL), new QueryParameterCollection(), 0).Close();
				SqlTable table = new SqlTable("Picked");
				RenameBackup backup = new RenameBackup(cache, null);
				backup.Backup(table);
				backup.Restore(table);
				Assert.Equal("MemberId", cache.GetColumns(null, null, "Picked").Single().GetColumnName());
			}
			finally
			{
				cache.Disconnect();
				System.IO.File.Delete(file);
			}
		}

		// ALTER COLUMN keeps both factors of a decimal type (SQL Server).
		[Fact]
		public void SqlServerAlterColumnKeepsTheScale()
		{
			SqlServerDialect dialect = new SqlServerDialect();
			AlterAction action = dialect.ParseAlterAction(new SqlTokenizer("ALTER COLUMN a DECIMAL(10,2)"));
			Assert.Equal(" ALTER COLUMN [a] DECIMAL(10, 2)", dialect.BuildAlterAction(action));
		}

		// Each column flagged unique gets its own UNIQUE constraint, not one across all of them.
		[Fact]
		public void EachUniqueColumnHasItsOwnConstraint()
		{
			StandardSqlDialect dialect = new StandardSqlDialect();
			dialect.SetRebuildOptions(RebuildOptions.PostgreSQL);
			SqlCollection<SqlColumnDefinition> columns = new SqlCollection<SqlColumnDefinition>();
			columns.Add(new SqlColumnDefinition() { ColumnName = "a", IsUnique = true });
			columns.Add(new SqlColumnDefinition() { ColumnName = "b", IsUnique = true });
			Assert.Equal("UNIQUE(\"a\"), UNIQUE(\"b\")", dialect.BuildTableConstraint(columns));
		}

		// A server-side function whose parameters are functions writes each of them once.
		[Fact]
		public void NestedServerSideFunctionsAreWrittenOnce()
		{
			SqlFormulaColumn formula = (SqlFormulaColumn)SqlParser.Parse("SELECT F(G(a), H(b)) FROM t").GetStatement().GetColumns().Get(0);
			TextBuilder builder = new TextBuilder();
			typeof(SqlTextBuilder).GetMethod("AppendServerSideFunction", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(new SqlTextBuilder(), new object[] { formula, builder });
			Assert.Equal("F(G(a),H(b))", builder.ToString());
		}

		// A builder used for a second query reads that query's table, not the first one's.
		[Fact]
		public void AReusedParameterBuilderReadsTheNewTable()
		{
			PooledConnection connection = new PooledConnection(null);
			QueryParameterCollection parameters = new QueryParameterCollection();
			parameters.Add(new QueryParameter("@d", "2020-01-02"));
			SQLQuery members = new SQLQuery(SqlParser.Parse("SELECT * FROM Members WHERE JoinDate = @d"), QueryType.Select);
			QueryParameterBuilder builder = new QueryParameterBuilder(connection);
			builder.Build(new SQLQuery(SqlParser.Parse("SELECT * FROM Products WHERE ProductName = @d"), QueryType.Select), parameters);
			Assert.Equal(new QueryParameterBuilder(connection).Build(members, parameters)["JoinDate"], builder.Build(members, parameters)["JoinDate"]);
		}

		private static string AttributeValue(ElementNode node, string name)
		{
			foreach (object item in node.AttributeList)
			{
				AttributeNode attribute = (AttributeNode)item;
				if (attribute.GetName() == name)
					return attribute.GetValue();
			}
			return null;
		}
	}
}
