/*
 * Supplies an Entity Framework provider layer for the GMOMakeShop data source. It has provider
 * services that turn command trees into commands, a manifest that maps between EDM and store types
 * using embedded XML resources, a parameter subtype that formats its next string value through a
 * pending pattern, a coded exception, and a visitor that pulls the target table, filter condition
 * and count flag out of a query tree. CreateCommand asks ExpressionHelper.GenerateSql for the SQL
 * text, handing it the cached dialect and a pattern map that generation may fill. That map decides
 * which command-tree parameters become PatternParameter instances. The manifest and the provider
 * services are each exposed as a static Instance, and the dialect is queried once and kept in a
 * static field.
 */
using System;
using System.Text;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using EvdeFen.Sql;
using System.Data;
using System.Data.CData.DrabeDex;
using DataAccess.SqlGeneration;
using DataAccess;
namespace DataAccess.SqlGeneration
{
/// <summary>
/// Parameter whose next string value is passed through a format pattern before it is stored; null
/// or non-string values, or an empty pattern, leave the value untouched.
/// </summary>
internal sealed class PatternParameter
	: GMOMakeShopParameter
{
	[global::System.Runtime.CompilerServices.MethodImpl(
		global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public string GetPattern()
	{
		return pattern;
	}
	[global::System.Runtime.CompilerServices.MethodImpl(
		global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public void SetPattern(string newPattern)
	{
		pattern = newPattern;
	}
	public override object Value
	{
		get
		{
			return base.Value;
		}
		set
		{
			// storeAsGiven is true when the value is null, is not a string, or no pattern is
			// pending, so only a non-null string with a pattern gets formatted.
			var storeAsGiven =
				!(
									(!(
										value == null)
									& value is string)) 
									|| string.IsNullOrEmpty(GetPattern());
			if(!storeAsGiven)
			{
				// Example: with pattern "%{0}%" and value "abc" the stored value becomes "%abc%".
				// Clearing the pattern afterwards makes the formatting one-shot, so a later string
				// assignment is stored as given rather than wrapped again.
				base.Value = string.Format(GetPattern(),
					value);
				this.SetPattern(null);
			}
			else 
			{
				base.Value = value;
			}
		}
	}
	public PatternParameter()
		: base()
	{
	}
	public PatternParameter(string parameterName, object value)
		: base(parameterName, value)
	{
	}
	/// <summary>
	/// Format string applied by the Value setter; null or empty means no formatting is pending.
	/// </summary>
	private string pattern;
	/// <summary>
	/// Copies the name, the current value, the type, the direction and any still-pending pattern
	/// into a new instance.
	/// </summary>
	public override GMOMakeShopParameter Clone()
	{
		var clone = new PatternParameter(this.ParameterName, Value);
		clone.DbType = this.DbType;
		clone.Direction = this.Direction;
		clone.SetPattern(GetPattern());
		return clone;
	}
}
}
namespace System.Data.CData.DrabeDex
{
	/// <summary>
	/// Database exception carrying a numeric code that is also put in front of the message in
	/// square brackets; for example, code 42 with "Table not found" gives "[42] Table not found".
	/// </summary>
	[System.Serializable]
	public class GMOMakeShopEntityException : DbException 
	{
		/// <summary>
		/// Numeric error code, carried across serialization under the key "code".
		/// </summary>
		internal int code;
		public GMOMakeShopEntityException(int code, string message) : base(
"[" + code + "] " + message)
		{
			this.code = code;
		}
		public GMOMakeShopEntityException(int code, string message, System.Exception innerException) : base(
"[" + code + "] " + message, innerException) 
		{
			this.code = code;
		}
		protected GMOMakeShopEntityException(System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext ctxt)
			: base(info,
				ctxt) 
		{
			// Restores the code written by GetObjectData; the key name must match the one used
			// there.
			code = (int)info.GetValue("code",
				typeof(int));
		}
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand,
			Flags=System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context) {
			// Stores the code alongside the base data so the deserializing constructor can read it
			// back.
			info.AddValue("code",
				code);
			base.GetObjectData(info,
				context);
		}
	}
}
namespace DataAccess.SqlGeneration
{
/// <summary>
/// Provider manifest whose type definitions come from the embedded ProviderManifest.xml resource
/// and which translates between store type names and EDM primitive types in both directions.
/// </summary>
internal sealed class GMOMakeShopManifest
	: DbXmlEnabledProviderManifest
{
	internal GMOMakeShopManifest(string manifestToken)
		: base(OpenManifest())
	{
	}
	internal static global::System.Xml.XmlReader OpenManifest()
	{
		var reader = OpenResource("ProviderManifest.xml");
		return reader;
	}
	/// <summary>
	/// Only the two schema information types are served, each from its own embedded resource; any
	/// other request fails with ProviderIncompatibleException.
	/// </summary>
	protected override global::System.Xml.XmlReader GetDbInformation(string informationType)
	{
		global::System.Xml.XmlReader reader;
		var isSchemaDefinition =
			informationType == "StoreSchemaDefinition";
		if (isSchemaDefinition)
		{
			reader = GetStoreSchemaDefinition();
		}
		else 
		{
			var isSchemaMapping =
				informationType == "StoreSchemaMapping";
			if (isSchemaMapping)
			{
				reader = this.GetStoreSchemaMapping();
			}
			else 
			{
				var format = "The provider does not support the information type {0}.";
				object[] args = new object[]{informationType};
				throw new System.Data.Entity.Core.ProviderIncompatibleException(MessageFormatter.Format(format, args));
			}
		}
		return reader;
	}
	/// <summary>
	/// Builds the store type list from the base class on the first call and returns the same
	/// collection on every later call.
	/// </summary>
	public override global::System.Collections.ObjectModel.ReadOnlyCollection<System.Data.Entity.Core.Metadata.Edm.PrimitiveType> GetStoreTypes()
	{
		global::System.Collections.ObjectModel.ReadOnlyCollection<PrimitiveType> result;
		var notCached = storeTypes == null;
		if (notCached)
		{
			storeTypes = base.GetStoreTypes();
		}
		result = storeTypes;
		return result;
	}
	private global::System.Collections.ObjectModel.ReadOnlyCollection<PrimitiveType> storeTypes = null;
	public override TypeUsage GetEdmType(TypeUsage storeType)
	{
		// Store type names are matched in lower case, so "VARCHAR" and "varchar" resolve alike.
		// The name must exist in the manifest's store-to-EDM map, or an ArgumentException is
		// thrown.
		string typeName = storeType.EdmType.Name.ToLowerInvariant();
		var isKnownType = 
			base.StoreTypeNameToEdmPrimitiveType.ContainsKey(typeName);
		if (!isKnownType)
		{
			var format = "The underlying provider does not support the type {0}.";
			object[] args = new object[]{typeName};
			throw new System.ArgumentException(MessageFormatter.Format(format, args));
		}
		PrimitiveType edmPrimitiveType = base.StoreTypeNameToEdmPrimitiveType[ typeName ];
		// A name present in the map but not listed below still fails, with NotSupportedException.
		// Date and time kinds are created with a null precision, and decimal with default facets.
		switch(typeName)
		{
			case
			"binary"
			:
			case
			"tinyint"
			:
			case
			"byte"
			:
			case
			"bool"
			:
			case
			"boolean"
			:
			case
			"real"
			:
			case
			"double"
			:
			case
			"smallint"
			:
			case
			"int16"
			:
			case
			"int"
			:
			case
			"int32"
			:
			case
			"bigint"
			:
			case
			"int64"
			:
			case
			"single"
			:
			case
			"float"
			:
			case
			"varchar"
			:
			case
			"string"
			:
			{
				var usage = TypeUsage.CreateDefaultTypeUsage(edmPrimitiveType);
				return usage;
			}
			case
			"decimal"
			:
			{
				var usage = TypeUsage.CreateDecimalTypeUsage(edmPrimitiveType);
				return usage;
			}
			case
			"date"
			:
			case
			"datetime"
			:
			{
				var usage =
					TypeUsage.CreateDateTimeTypeUsage(edmPrimitiveType,
					null);
				return usage;
			}
			case
			"time"
			:
			{
				var usage =
					TypeUsage.CreateTimeTypeUsage(edmPrimitiveType,
					null);
				return usage;
			}
			default:
			{
				var format = "The underlying provider does not support the type {0}.";
				object[] args = new object[]{typeName};
				throw new System.NotSupportedException(MessageFormatter.Format(format, args));
			}
		}
	}
	public override TypeUsage GetStoreType(TypeUsage edmType)
	{
		// Only primitive EDM types can be mapped; any non-primitive type is rejected before the
		// switch.
		PrimitiveType primitiveType = (edmType.EdmType as PrimitiveType);
		var isNotPrimitive = primitiveType == null;
		if (isNotPrimitive) {
			var format = "The underlying provider does not support the type {0}.";
			object[] args = new object[]{edmType};
			throw new System.ArgumentException(MessageFormatter.Format(format, args));
		}
		var facets = edmType.Facets;
		switch (primitiveType.PrimitiveTypeKind)
		{
		case PrimitiveTypeKind.Boolean :
		{
			var usage = TypeUsage.CreateDefaultTypeUsage(base.StoreTypeNameToStorePrimitiveType["boolean"]);
			return usage;
		}
		case PrimitiveTypeKind.Byte :
		{
			var usage = TypeUsage.CreateDefaultTypeUsage(base.StoreTypeNameToStorePrimitiveType["byte"]);
			return usage;
		}
		case PrimitiveTypeKind.Int16 :
		{
			var usage = TypeUsage.CreateDefaultTypeUsage(base.StoreTypeNameToStorePrimitiveType["int16"]);
			return usage;
		}
		case PrimitiveTypeKind.Int32 :
		{
			var usage = TypeUsage.CreateDefaultTypeUsage(base.StoreTypeNameToStorePrimitiveType["int32"]);
			return usage;
		}
		case PrimitiveTypeKind.Int64 :
		{
			var usage = TypeUsage.CreateDefaultTypeUsage(base.StoreTypeNameToStorePrimitiveType["int64"]);
			return usage;
		}
		case PrimitiveTypeKind.Double :
		{
			var usage = TypeUsage.CreateDefaultTypeUsage(base.StoreTypeNameToStorePrimitiveType["double"]);
			return usage;
		}
		case PrimitiveTypeKind.Single :
		{
			var usage = TypeUsage.CreateDefaultTypeUsage(base.StoreTypeNameToStorePrimitiveType["single"]);
			return usage;
		}
		case PrimitiveTypeKind.Decimal :
		{
			// A store type named extDecimal is preferred when the manifest defines one. Either way
			// the usage is fixed at precision 18 and scale 0, not taken from the incoming facets.
			var hasExtDecimal =
				base.StoreTypeNameToStorePrimitiveType.ContainsKey("extDecimal");
			if (hasExtDecimal) {
				var usage =
					TypeUsage.CreateDecimalTypeUsage(base.StoreTypeNameToStorePrimitiveType["extDecimal"],
					18,
					0);
				return usage;
			}
			else {
				var usage =
					TypeUsage.CreateDecimalTypeUsage(base.StoreTypeNameToStorePrimitiveType["decimal"],
					18,
					0);
				return usage;
			}
		}
		case PrimitiveTypeKind.String :
		{
			// Strings map to the store string type as Unicode and not fixed length.
			var usage =
				TypeUsage.CreateStringTypeUsage(base.StoreTypeNameToStorePrimitiveType["string"],
				true,
				false);
			return usage;
		}
		case PrimitiveTypeKind.DateTime :
		{
			var usage = TypeUsage.CreateDefaultTypeUsage(base.StoreTypeNameToStorePrimitiveType["datetime"]);
			return usage;
		}
		case PrimitiveTypeKind.Binary :
		{
			var usage = TypeUsage.CreateDefaultTypeUsage(base.StoreTypeNameToStorePrimitiveType["binary"]);
			return usage;
		}
		case PrimitiveTypeKind.Time:
		{
			var usage = TypeUsage.CreateDefaultTypeUsage(base.StoreTypeNameToStorePrimitiveType["time"]);
			return usage;
		}
		// EDM kinds with no case above, such as Guid or DateTimeOffset, end here.
		default :
		{
			var format = "There is no store type corresponding to the EDM type '{0}' of the primitive type '{1}'.";
			object[] args = new object[]{edmType,primitiveType.PrimitiveTypeKind};
			throw new System.NotSupportedException(MessageFormatter.Format(format, args));
		}
		}
	}
	private global::System.Xml.XmlReader GetStoreSchemaMapping()
	{
		var reader =
			OpenResource("StoreSchemaMapping.msl");
		return reader;
	}
	private global::System.Xml.XmlReader GetStoreSchemaDefinition()
	{
		var reader =
			OpenResource("StoreSchemaDefinition.ssdl");
		return reader;
	}
	/// <summary>
	/// Resources are looked up by exact name in the executing assembly. A missing resource yields a
	/// null stream, which XmlReader.Create rejects with an exception.
	/// </summary>
	internal static global::System.Xml.XmlReader OpenResource(string resourceName)
	{
		var assembly =
			global::System.Reflection.Assembly.GetExecutingAssembly();
		var stream =
			assembly.GetManifestResourceStream(resourceName);
		var reader =
			global::System.Xml.XmlReader.Create(stream);
		return reader;
	}
	public override
global::System.String NamespaceName
	{
		get
		{
			string namespaceName = "GMOMakeShop";
			return namespaceName;
		}
	}
	/// <summary>
	/// Shared manifest that the provider services return for every version hint.
	/// </summary>
	internal static readonly GMOMakeShopManifest Instance = new GMOMakeShopManifest("GMOMakeShop");
}
}
namespace System.Data.CData.DrabeDex
{
	/// <summary>
	/// Entity Framework provider services entry point: converts command trees into
	/// GMOMakeShopCommand objects and hands out the shared manifest.
	/// </summary>
	public class GMOMakeShopProviderServices
		: DbProviderServices 
	{
		/// <summary>
		/// Cached SQL dialect name. Null means not yet loaded; after the first GetDialect call it
		/// is never null again, and an empty string marks a failed or missing lookup.
		/// </summary>
		private static string Dialect = null;
		protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest manifest, DbCommandTree commandTree)
		{
			DbCommand dbCommand = CreateCommand(manifest, commandTree);
			DbCommandDefinition definition =
				CreateCommandDefinition(dbCommand);
			return definition;
		}
		/// <summary>
		/// The same token is reported for every connection, so the connection is not consulted.
		/// </summary>
		protected override string GetDbProviderManifestToken(global::System.Data.Common.DbConnection connection)
		{
			string token = "GMOMakeShop";
			return token;
		}
		protected override DbProviderManifest GetDbProviderManifest(string versionHint)
		{
			var manifest =
				GMOMakeShopManifest.Instance;
			return manifest;
		}
		public static readonly GMOMakeShopProviderServices Instance = new
GMOMakeShopProviderServices();
		/// <summary>
		/// Builds a command in three steps: generate the SQL text and command type, add one input
		/// parameter per command-tree parameter, then append any parameters the generator itself
		/// produced.
		/// </summary>
		public global::System.Data.Common.DbCommand CreateCommand(DbProviderManifest manifest, DbCommandTree commandTree)
		{
			var noManifest = manifest == null;
			if (noManifest)
			{
				throw new System.ArgumentNullException(MessageFormatter.Format("Could not create command: The DbProviderManifest input was null.", new object[0]));
			}
			var noCommandTree = commandTree == null;
			if (noCommandTree)
			{
				throw new System.ArgumentNullException(MessageFormatter.Format("Could not create command: The DbCommandTree input was null.", new object[0]));
			}
			GMOMakeShopCommand comm =
				new GMOMakeShopCommand();
			QueryParameterCollection parameters =
				new QueryParameterCollection();
			// Passed by reference to generation, which can record a format pattern per parameter
			// name; those names are looked up in the loop below.
			PatternMap<string, string> vpatterns = new PatternMap<string, string>();
			CommandType commandType;
			comm.CommandText = ExpressionHelper.GenerateSql(manifest,
				commandTree,
				parameters,
				out commandType,
				GetDialect(),
				ref vpatterns);
			comm.CommandType = commandType;
			// Each command-tree parameter starts with DBNull as its value and the input direction.
			// When a pattern was recorded for its name, it becomes a PatternParameter, so the real
			// value assigned later gets formatted.
			foreach(var p in commandTree.Parameters)
			{
				string patt = p.Key;
				string ppat = null;
				var hasPattern = 
					vpatterns.ContainsKey(
						patt);
				if (hasPattern)
				{
					ppat =
						vpatterns.GetValue(
							patt);
				}
				GMOMakeShopParameter gomParam =
					CreateParameter(p.Key,
						p.Value,
						ParameterDirection.Input,
						System.DBNull.Value,
						ppat);
				comm.Parameters.Add(gomParam);
			}
			// Generated parameters are accepted only for insert, update and delete trees. Any
			// other tree that produced them throws InvalidOperationException instead of returning
			// a command.
			var hasGeneratedParameters =
				parameters != null
				& 0 < parameters.Count();
			if (hasGeneratedParameters)
			{
				var isModification =
					commandTree is DbInsertCommandTree
						|| commandTree is DbUpdateCommandTree
						|| commandTree is DbDeleteCommandTree;
				if (!isModification)
				{
					throw new InvalidOperationException(MessageFormatter.Format("SQL generation is not available for SELECT statements.", new object[0]));
				}
				foreach(QueryParameter p in parameters)
				{
					GMOMakeShopParameter gomParam =
						new GMOMakeShopParameter();
					// Generated names receive an "@" prefix; for example, a parameter named id
					// becomes @id.
					gomParam.ParameterName = "@"
						+ p.GetName();
					gomParam.Value = p.GetOriginalValue();
					// Any direction code other than out and in-out is treated as input.
					switch(p.GetDirection()) {
						case
QueryParameter.DIR_OUT:
							gomParam.Direction =
								ParameterDirection.Output;
							break;
						case
QueryParameter.DIR_INOUT:
							gomParam.Direction =
								ParameterDirection.InputOutput;
							break;
						default:
							gomParam.Direction =
								ParameterDirection.Input;
							break;
					}
					// The data type code is cast straight to DbType, so it must use DbType's
					// numeric values.
					gomParam.DbType =
						(DbType)p.GetDataType();
					comm.Parameters.Add(gomParam);
				}
			}
			return comm;
		}
		/// <summary>
		/// Assigning DBNull does not consume the pattern, because DBNull is not a string. The
		/// pattern stays pending on the PatternParameter until a string value is assigned.
		/// </summary>
		private GMOMakeShopParameter CreateParameter(string name, TypeUsage usage, ParameterDirection dir, object value,
			string valuePattern)
		{
			GMOMakeShopParameter param = null;
			var noPattern =
				string.IsNullOrEmpty(
					valuePattern);
			if (noPattern)
			{
				param = new GMOMakeShopParameter();
			}
			else
			{
				param = new PatternParameter();
				((PatternParameter)param).SetPattern(valuePattern);
			}
			param.ParameterName = name;
			param.Value = value;
			param.Direction =dir;
			return param;
		}
		/// <summary>
		/// Looks up the DIALECT row in sys_sqlinfo only while the cache is null. Any exception or a
		/// missing row leaves it null, and it is then set to an empty string, so a failed lookup is
		/// not retried on later calls.
		/// </summary>
		public static string GetDialect()
		{
			var notLoaded = Dialect == null;
			if (notLoaded)
			{
				try
				{
					GMOMakeShopConnection con =
						new GMOMakeShopConnection();
					GMOMakeShopCommand cmd =
						new GMOMakeShopCommand("SELECT * FROM " + "sys_sqlinfo" +
							" WHERE NAME='DIALECT'",
					con);
					GMOMakeShopDataReader dr =
						cmd.ExecuteReader();
					var hasRow =
						dr.Read();
					if (hasRow)
					{
						// Only the VALUE column of the first row read is used.
						Dialect = dr.GetString("VALUE");
					}
				}catch{
					Dialect = null;
				}
			}
			var noDialect = Dialect == null;
			if (noDialect)
			{
				Dialect = "";
			}
			return Dialect;
		}
	}
}
namespace DataAccess.SqlGeneration
{
/// <summary>
/// Walks a command tree to collect the target table name, the translated filter condition and
/// whether a count aggregate appears. Most scalar expression kinds are ignored here, and a few
/// set-based ones throw.
/// </summary>
internal sealed class SqlExpressionVisitor
	: DbExpressionVisitor
{
	public string TableName = "";
	public SqlConditionNode Condition = 
		null;
	/// <summary>
	/// Set by a group-by whose aggregates include a function named count, compared
	/// case-insensitively.
	/// </summary>
	public bool HasCountAggregate = false;
	
	private PatternMap<string, string> patterns;
	private DbProviderManifest manifest;
	
	internal static char[] TrimChars;
	
	/// <summary>
	/// The map is kept and passed by reference to each PredicateTranslator created for a filter, so
	/// translation works on the caller's pattern map.
	/// </summary>
	public SqlExpressionVisitor(DbProviderManifest providerManifest, ref PatternMap<string, string> valuePatterns)
	{
		patterns = valuePatterns;
		manifest = providerManifest;
	}
	public void VisitExpression(DbExpression expression)
	{
		expression.Accept(this);
	}
	/// <summary>
	/// The input is visited before the projection, so TableName is already set when the projection
	/// is walked.
	/// </summary>
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbProjectExpression expression)
	{
		expression.Input.Expression.Accept(this);
		expression.Projection.Accept(this);
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbScanExpression expression)
	{
		global::System.Data.Entity.Core.Metadata.Edm.EntitySetBase entitySet = expression.Target;
		// The table name is chosen in this order: the entity set's Table metadata property, then
		// the table of a simple defining query, then the entity type's name. If none applies,
		// TableName keeps its previous value.
		string table = MetadataHelper.GetMetadataProperty<string>(entitySet, "Table");
		var hasTable = !string.IsNullOrEmpty(table);
		if (hasTable)
		{
			TableName = table;
		}
		else
		{
			var definingQuery = 
				MetadataHelper.GetMetadataProperty<string>(entitySet, "DefiningQuery");
			var hasDefiningQuery = 
				!string.IsNullOrEmpty(definingQuery);
			if (hasDefiningQuery)
			{
				try
				{
					global::EvdeFen.Sql.SqlParser parser =
						global::EvdeFen.Sql.SqlParser.Parse(definingQuery);
					var hasSelect = parser.GetSelect() != null;
					if (hasSelect)
					{
						global::EvdeFen.Sql.SqlQueryStatement select = parser.GetSelect();
						// A defining query is accepted only when it has no WHERE criteria, no
						// GROUP BY and no joins; its table name is then used.
						var isSimpleSelect = 
							select.GetCriteria() == null
							& select.GetGroupBy().Size() == 0
							& select.GetJoins().Size() == 0;
						if (isSimpleSelect)
						{
							TableName = select.GetTableName();
							return;
						}
					}
				}
				catch (System.Exception)
				{
				}
				// Reached when the query is not a simple select or when parsing threw, since the
				// empty catch lets parser errors fall through to this throw.
				throw new System.NotSupportedException(
					MessageFormatter.Format("Scan expressions backed by DefiningQuery are not supported.", new object[0])
				);
			}
			else 
			{
				var noElementTypeName
					= string.IsNullOrEmpty(
						entitySet.ElementType.Name);
				if (!noElementTypeName)
				{
					TableName =
						entitySet.ElementType.Name;
				}
			}
		}
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbNewInstanceExpression expression)
	{
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbFilterExpression expression)
	{
		// The input is visited first so that the scan sets TableName. The predicate is then
		// translated into a condition tree, and a later filter replaces any earlier Condition.
		expression.Input.Expression.Accept(this);
		var translator
			= new PredicateTranslator(manifest, ref patterns);
		this.Condition =
			(SqlConditionNode)expression.Predicate.Accept(translator);
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbLimitExpression expression)
	{
		expression.Argument.Accept(this);
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbSortExpression expression)
	{
		expression.Input.Expression.Accept(this);
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbGroupByExpression expression)
	{
		expression.Input.Expression.Accept(this);
		// Only the aggregates are inspected; grouping keys are not visited.
		foreach(var aggregate in expression.Aggregates)
		{
			var functionAggregate =
				aggregate as global::System.Data.Entity.Core.Common.CommandTrees.DbFunctionAggregate;
			var isFunctionAggregate =
				functionAggregate != null;
			if (isFunctionAggregate)
			{
				var isCount =
					functionAggregate.Function.Name.ToLower()
				== "count";
				if (isCount)
				{
					this.HasCountAggregate = true;
				}
			}
		}
	}
	/// <summary>
	/// Expression kinds with no more specific override are rejected through
	/// ExpressionHelper.ThrowUnsupported.
	/// </summary>
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbExpression expression)
	{
		ExpressionHelper.ThrowUnsupported(expression);
	}
	public override void Visit(global::System.Data.Entity.Core.Common.CommandTrees.DbConstantExpression expression)
	{
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbAndExpression expression)
	{
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbOrExpression expression)
	{
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbIsNullExpression expression)
	{
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbApplyExpression expression) {
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbArithmeticExpression expression) {
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbCaseExpression expression) {
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbCastExpression expression) {
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbComparisonExpression expression) {
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbCrossJoinExpression expression) {
		// Inputs are visited in order, so TableName ends up holding the table of the last input
		// that sets one.
		foreach(var input in expression.Inputs)
		{
			input.Expression.Accept(this);
		}
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbDerefExpression expression) {
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbDistinctExpression expression) {
		expression.Argument.Accept(this);
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbElementExpression expression) {
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbEntityRefExpression expression) {
		expression.Argument.Accept(this);
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbExceptExpression expression) {
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbFunctionExpression expression) {
	}
	/// <summary>
	/// Intersect, union-all and relationship navigation are refused outright, whereas except and
	/// most scalar kinds are passed over without effect.
	/// </summary>
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbIntersectExpression expression) {
		ExpressionHelper.ThrowUnsupported(expression);
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbIsEmptyExpression expression) {
		expression.Argument.Accept(this);
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbIsOfExpression expression) {
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbLikeExpression expression) {
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbNotExpression expression) {
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbNullExpression expression) {
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbOfTypeExpression expression) {
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbParameterReferenceExpression expression) {
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbPropertyExpression expression) {
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbQuantifierExpression expression) {
		expression.Input.Expression.Accept(this);
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbRefExpression expression) {
		expression.Argument.Accept(this);
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbRefKeyExpression expression) {
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbRelationshipNavigationExpression expression) {
		ExpressionHelper.ThrowUnsupported(expression);
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbSkipExpression expression) {
		expression.Input.Expression.Accept(this);
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbTreatExpression expression) {
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbVariableReferenceExpression expression)
	{
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbUnionAllExpression expression) {
		ExpressionHelper.ThrowUnsupported(expression);
	}
	public override void Visit(System.Data.Entity.Core.Common.CommandTrees.DbJoinExpression expression)
	{
		// Left is visited before right, so when both sides are scans with a table, the right
		// side's table name wins.
		expression.Left.Expression.Accept(this);
		expression.Right.Expression.Accept(this);
	}
}
}
