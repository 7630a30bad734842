using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.CData.DrabeDex;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Common.CommandTrees.ExpressionBuilder;
using System.Data.Entity.Core.Mapping;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure.Interception;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Xunit;

namespace Tests
{
	// Entity Framework finds the provider of a store model by its invariant name.
	public class GMOMakeShopEfConfiguration : DbConfiguration
	{
		public GMOMakeShopEfConfiguration()
		{
			SetProviderServices("System.Data.CData.GMOMakeShop", GMOMakeShopProviderServices.Instance);
			SetProviderFactory("System.Data.CData.GMOMakeShop", GMOMakeShopProviderFactory.Instance);
			AddInterceptor(new ShopReaderInterceptor());
		}
	}

	// EF's queries run behind the beta-expiry check (see Shop.cs): EF reads the provider's reader for each, and
	// SaveChanges runs each INSERT, UPDATE and DELETE as Shop.NonQuery does.
	public class ShopReaderInterceptor : DbCommandInterceptor
	{
		public override void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
		{
			interceptionContext.Result = Shop.Read((GMOMakeShopCommand)command);
		}

		public override void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
		{
			interceptionContext.Result = Shop.NonQuery((GMOMakeShopCommand)command);
		}
	}

	[Table("Members")]
	public class ShopMember
	{
		[System.ComponentModel.DataAnnotations.Key]
		public string MemberId { get; set; }
		public string MemberName { get; set; }
		public string GroupName { get; set; }
		public System.DateTime? JoinDate { get; set; }
	}

	[Table("Orders")]
	public class ShopOrder
	{
		[System.ComponentModel.DataAnnotations.Key]
		public string OrderNumber { get; set; }
		public string BuyerId { get; set; }
	}

	// A member as the shop takes a new one (the columns an insert needs).
	[Table("Members")]
	public class ShopMemberEntry
	{
		[System.ComponentModel.DataAnnotations.Key]
		public string MemberId { get; set; }
		public string MemberName { get; set; }
		public string MemberNameKana { get; set; }
		public string MemberPassword { get; set; }
		public string Email { get; set; }
		public string HomePost { get; set; }
		public string HomePhone { get; set; }
		public string HomeAddress1 { get; set; }
		public string HomePrefecture { get; set; }
		public string HomePrefectureCode { get; set; }
		public string Memo { get; set; }
	}

	public class ShopEntryContext : DbContext
	{
		static ShopEntryContext()
		{
			Database.SetInitializer<ShopEntryContext>(null);
		}

		public ShopEntryContext(DbConnection connection) : base(connection, false)
		{
		}

		public DbSet<ShopMemberEntry> Members { get; set; }
	}

	public class ShopContext : DbContext
	{
		static ShopContext()
		{
			Database.SetInitializer<ShopContext>(null);
		}

		public ShopContext(DbConnection connection) : base(connection, false)
		{
		}

		public DbSet<ShopMember> Members { get; set; }
		public DbSet<ShopOrder> Orders { get; set; }
	}

	public class EntityFrameworkTests
	{
		private const string StoreModel =
			"<Schema Namespace='Shop' Provider='System.Data.CData.GMOMakeShop' ProviderManifestToken='GMOMakeShop' Alias='Self' xmlns='http://schemas.microsoft.com/ado/2009/11/edm/ssdl'>" +
			"<EntityContainer Name='ShopStore'><EntitySet Name='Products' EntityType='Self.Product' Table='Products' /></EntityContainer>" +
			"<EntityType Name='Product'><Key><PropertyRef Name='Id' /></Key>" +
			"<Property Name='Id' Type='int' Nullable='false' /><Property Name='Name' Type='varchar' MaxLength='100' />" +
			"<Property Name='Price' Type='decimal' Precision='10' Scale='2' /></EntityType></Schema>";

		static EntityFrameworkTests()
		{
			DbConfiguration.SetConfiguration(new GMOMakeShopEfConfiguration());
		}

		[Fact]
		public void CommandTreesBecomeSql()
		{
			IList<EdmSchemaError> errors;
			StoreItemCollection store = StoreItemCollection.Create(new[] { XmlReader.Create(new StringReader(StoreModel)) }, null, null, out errors);
			Assert.Empty(errors);
			MetadataWorkspace workspace = new MetadataWorkspace(() => new EdmItemCollection(new XmlReader[0]), () => store, () => null);
			EntitySet products = store.GetEntityContainer("ShopStore").GetEntitySetByName("Products", false);

			DbExpressionBinding scan = products.Scan().BindAs("Extent1");
			DbExpressionBinding filter = scan.Filter(scan.Variable.Property("Price").GreaterThan(Constant(products, "Price", 10m))).BindAs("Filter1");
			DbExpression query = filter.Project(DbExpressionBuilder.NewRow(new[] {
				new KeyValuePair<string, DbExpression>("Id", filter.Variable.Property("Id")),
				new KeyValuePair<string, DbExpression>("Name", filter.Variable.Property("Name")) }));
			Assert.Equal("SELECT [Extent1].[Id] AS [Id], [Extent1].[Name] AS [Name] FROM [Products] AS [Extent1] WHERE [Extent1].[Price] > 10",
				Command(new DbQueryCommandTree(workspace, DataSpace.SSpace, query)).CommandText);

			DbExpressionBinding target = products.Scan().BindAs("target");
			DbExpression idIs7 = target.Variable.Property("Id").Equal(Constant(products, "Id", 7));
			DbCommand insert = Command(new DbInsertCommandTree(workspace, DataSpace.SSpace, target, new List<DbModificationClause> {
				DbExpressionBuilder.SetClause(target.Variable.Property("Id"), Constant(products, "Id", 7)),
				DbExpressionBuilder.SetClause(target.Variable.Property("Name"), Constant(products, "Name", "Pen")) }.AsReadOnly(), null));
			Assert.Equal("INSERT INTO [Products] ([Id], [Name]) VALUES (@p0, @p1)", insert.CommandText);
			Assert.Equal(new object[] { 7, "Pen" }, insert.Parameters.Cast<DbParameter>().Select(p => p.Value).ToArray());

			DbCommand update = Command(new DbUpdateCommandTree(workspace, DataSpace.SSpace, target, idIs7, new List<DbModificationClause> {
				DbExpressionBuilder.SetClause(target.Variable.Property("Name"), Constant(products, "Name", "Pencil")) }.AsReadOnly(), null));
			Assert.Equal("UPDATE [Products] SET [Name] = @p0 WHERE [Products].[Id] = 7", update.CommandText);
			Assert.Equal("Pencil", update.Parameters[0].Value);

			Assert.Equal("DELETE FROM [Products] WHERE [Products].[Id] = 7",
				Command(new DbDeleteCommandTree(workspace, DataSpace.SSpace, target, idIs7)).CommandText);
		}

		// A LINQ query's SQL (as EF's ToString gives it) runs behind the beta-expiry check (see Shop.cs).
		private static DataTable Run(GMOMakeShopConnection connection, IQueryable query)
		{
			return Shop.Table(new GMOMakeShopCommand(query.ToString(), connection));
		}

		[Fact]
		public void LinqStartsWithAndContainsFindTheirMembers()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			using (var context = new ShopContext(connection))
			{
				Assert.Equal("taro", Run(connection, context.Members.Where(m => m.MemberName.StartsWith("Ta")).Select(m => m.MemberId)).Rows.Cast<DataRow>().Single()[0]);
				Assert.Equal("hanako", Run(connection, context.Members.Where(m => m.MemberName.Contains("ak")).Select(m => m.MemberId)).Rows.Cast<DataRow>().Single()[0]);
			}
		}

		// EF reads a query's columns by position, in the order of its projection.
		[Fact]
		public void LinqProjectionsComeInTheirOrder()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			using (var context = new ShopContext(connection))
			{
				Assert.Equal(new[] { "Gold 1", "Regular 2" }, context.Members.GroupBy(m => m.GroupName).Select(g => new { g.Key, Count = g.Count() })
					.ToList().Select(g => g.Key + " " + g.Count).OrderBy(text => text));
				Assert.False(context.Members.Any(m => m.GroupName == "Platinum"));
				Assert.False(context.Members.All(m => m.GroupName == "Regular"));
				Assert.Equal(new[] { "hanako 1 Gold", "jiro 1 Regular", "taro 1 Regular" }, context.Members.OrderBy(m => m.MemberId)
					.Select(m => new { m.MemberId, One = 1, m.GroupName }).ToList().Select(m => m.MemberId + " " + m.One + " " + m.GroupName));
				// A projection over a projection (here one a sort or a filter stands between) names the inner one's columns.
				Assert.Equal(new[] { "Regular 2", "Gold 1" }, context.Members.GroupBy(m => m.GroupName).Select(g => new { g.Key, N = g.Count() })
					.OrderByDescending(g => g.N).ToList().Select(g => g.Key + " " + g.N));
				Assert.Equal(new[] { "Gold 1", "Regular 2" }, context.Members.Where(m => m.MemberId != "x").GroupBy(m => m.GroupName)
					.Select(g => new { g.Key, N = g.Count() }).OrderBy(g => g.Key).ToList().Select(g => g.Key + " " + g.N));
			}
		}

		// A subquery, a projected function and a join's aggregates and sort keys read the columns of the query's own tables.
		[Fact]
		public void LinqSubqueriesAndJoinsReadTheOuterTables()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			using (var context = new ShopContext(connection))
			{
				Assert.Equal(new[] { "hanako", "taro" }, context.Members.Where(m => context.Orders.Any(o => o.BuyerId == m.MemberId))
					.Select(m => m.MemberId).ToList().OrderBy(id => id));
				Assert.Equal(3, context.Members.Where(m => context.Members.Any(x => x.GroupName == "Gold")).ToList().Count);
				Assert.Equal(new[] { "1001 4", "1002 6" }, (from m in context.Members join o in context.Orders on m.MemberId equals o.BuyerId
					select new { o.OrderNumber, L = m.JoinDate.Value.Month }).ToList().Select(r => r.OrderNumber + " " + r.L).OrderBy(text => text));
				// A join's aggregates, group keys and sort keys (of Skip too) read the side they name.
				Assert.Equal(2, (from m in context.Members join o in context.Orders on m.MemberId equals o.BuyerId select o).Count());
				Assert.Equal("Taro Yamada", (from m in context.Members join o in context.Orders on m.MemberId equals o.BuyerId select m.MemberName).Max());
				Assert.Equal(new[] { "Gold 1", "Regular 1" }, (from m in context.Members join o in context.Orders on m.MemberId equals o.BuyerId
					group o by m.GroupName into g select new { g.Key, N = g.Count() }).ToList().Select(g => g.Key + " " + g.N).OrderBy(text => text));
				Assert.Equal(new[] { "1002", "1001" }, (from m in context.Members join o in context.Orders on m.MemberId equals o.BuyerId
					orderby o.OrderNumber descending select new { o.OrderNumber, m.MemberName }).ToList().Select(r => r.OrderNumber));
				Assert.Equal(new[] { "1001" }, (from m in context.Members join o in context.Orders on m.MemberId equals o.BuyerId
					orderby m.MemberName select o.OrderNumber).Skip(1).ToList());
				// A self-join reads each side's own columns.
				Assert.Equal(new[] { "jiro taro", "taro jiro" }, (from a in context.Members join b in context.Members on a.GroupName equals b.GroupName
					where a.MemberId != b.MemberId select new { A = a.MemberId, B = b.MemberId }).ToList().Select(r => r.A + " " + r.B).OrderBy(text => text));
			}
		}

		// SaveChanges adds, changes and deletes members on the shop.
		[Fact]
		public void SaveChangesWritesMembers()
		{
			using (var shop = new Shop())
			using (GMOMakeShopConnection connection = shop.Open())
			{
				using (var context = new ShopEntryContext(connection))
				{
					context.Members.Add(new ShopMemberEntry { MemberId = "saburo", MemberName = "Saburo Ito", MemberNameKana = "ITO SABURO",
						MemberPassword = "saburo-pass", Email = "saburo@example.com", HomePost = "1000001", HomePhone = "0300000000",
						HomeAddress1 = "1-1 Chiyoda", HomePrefecture = "Tokyo", HomePrefectureCode = "13", Memo = "New" });
					context.Members.Single(m => m.MemberId == "hanako").Memo = "VIP";
					context.Members.Remove(context.Members.Single(m => m.MemberId == "jiro"));
					Assert.Equal(3, context.SaveChanges());
				}
				Assert.Equal(new[] { "hanako VIP", "saburo New", "taro Prefers morning delivery" }, Shop.Table(new GMOMakeShopCommand(
					"SELECT MemberId, Memo FROM Members", connection)).Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]).OrderBy(text => text));
			}
		}

		// The embedded store schema maps Entity Framework's own schema-information model completely.
		[Fact]
		public void StoreSchemaResourcesMapTheSchemaInformationModel()
		{
			DbProviderManifest manifest = GMOMakeShopProviderServices.Instance.GetProviderManifest("GMOMakeShop");
			IList<EdmSchemaError> errors;
			EdmItemCollection conceptual = EdmItemCollection.Create(new[] { XmlReader.Create(typeof(DbProviderServices).Assembly
				.GetManifestResourceStream("System.Data.Resources.DbProviderServices.ConceptualSchemaDefinition.csdl")) }, null, out errors);
			StoreItemCollection store = StoreItemCollection.Create(new[] { manifest.GetInformation(DbProviderManifest.StoreSchemaDefinition) }, null, null, out errors);
			Assert.Empty(errors);
			StorageMappingItemCollection mapping = StorageMappingItemCollection.Create(conceptual, store,
				new[] { manifest.GetInformation(DbProviderManifest.StoreSchemaMapping) }, null, out errors);
			Assert.Empty(errors);
			List<EdmSchemaError> viewErrors = new List<EdmSchemaError>();
			mapping.GenerateViews(viewErrors);
			Assert.Empty(viewErrors);
		}

		private static DbExpression Constant(EntitySet set, string property, object value)
		{
			return DbExpressionBuilder.Constant(set.ElementType.Properties[property].TypeUsage, value);
		}

		private static DbCommand Command(DbCommandTree tree)
		{
			return GMOMakeShopProviderServices.Instance.CreateCommandDefinition(tree).CreateCommand();
		}
	}
}
