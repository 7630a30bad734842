/*
 * Supplies the PostgreSQL-specific parts of a data-access provider: catalog and schema queries,
 * type mapping, connection-string assembly and SQL for moving rows from a temp table into a target
 * table. Connect stores the database name, and GetCatalogs, GetProcedureParameters and the
 * catalog-name getters then reuse it, so most metadata calls depend on it having run. Temp-table
 * work runs in two steps: CreateTempTable clones a table's structure with CREATE TABLE LIKE, then
 * MergeTempTable reads the target's columns through GetColumns and builds SQL keyed on the columns
 * flagged as keys. ToTypeCode, BuildTypeInfoList, ConvertParameterValue and ReadValue share one
 * set of integer type codes; for example, 3 is boolean and 6 is timestamp in the type list.
 */
using System;
using EvdeFen.Sql;
using System.Data.Common;
using System.Data;
using System.Text;
namespace App.Messaging
{
   internal class PostgreSqlCatalogProvider : BaseDataAccess
   {
      /// <summary>
      /// The same provider string also appears as a literal in CreateQueryProcessor and
      /// IsPostgresProvider, so a change here has to be repeated there.
      /// </summary>
      private	const string PostgreSqlProviderName = "System.Data.CData.PostgreSQL";
      private	string databaseName;
      /// <summary>
      /// Picks between a MERGE statement and an UPDATE-then-INSERT batch in MergeTempTable. Connect
      /// sets it to false, so a connected provider builds the two-statement batch.
      /// </summary>
      private	bool useMergeStatement; 
      public PostgreSqlCatalogProvider(EvdeFen.Sql.IDataConnection ae) : base(ae) { }
	  
      /// <summary>
      /// Answers without querying the server: the result always has exactly one element, the
      /// connected database name, which is null if Connect has not assigned it yet.
      /// </summary>
      public override string[] GetCatalogs()
      {
	  	   EnsureOpen();
           Log("Invoking getCatalogs()", BaseDataAccess.LogLevel);
	  	   Log("Single Catalog:" + databaseName, BaseDataAccess.LogLevel);
	  	   return new String[] {databaseName};
      }

      /// <summary>
      /// Every schema in information_schema is read without an SQL filter; the normalized catalog
      /// is handed to GetSchemas2 together with the reader, and the selected columns are aliased to
      /// TABLE_CATALOG and TABLE_SCHEMA.
      /// </summary>
      public override EvdeFen.Sql.SchemaInfo[] GetSchemas(string ae)
      {
			EnsureOpen();
			ae = NormalizeIdentifier(ae);
			Log(StringUtil.Format("Invoking getSchemas({0})", new string[]{ae}), BaseDataAccess.LogLevel);
			return this.GetSchemas2(OpenReader("select catalog_name as TABLE_CATALOG, schema_name as TABLE_SCHEMA from information_schema.schemata", (EvdeFen.Sql.QueryParameterCollection) null), ae);
      }
      /// <summary>
      /// Built once and cached in DbOptions, so later calls return the same object. The SqlCap
      /// assigned here replaces whatever the base set, leaving exactly two entries.
      /// </summary>
      public override EvdeFen.Sql.DbOption GetDbOption()
      {
			if(DbOptions == null)
			{
				DbOptions = base.GetDbOption();
				DbOptions.SqlCap = new string[] {"bulkinsert", "bulkupdate"};
			}
			return DbOptions;
      }
      /// <summary>
      /// Reads pg_catalog rather than information_schema. Every row is labelled 'Function' with a
      /// NULL catalog, and rows are sorted by schema and then name.
      /// </summary>
      public override EvdeFen.Sql.SpInfo[] GetProcedures(string ae, string ag, string ak)
      {
			EnsureOpen();
			ae = NormalizeIdentifier(ae);
			ag = NormalizeIdentifier(ag);
			ak = NormalizeIdentifier(ak);
			Log(StringUtil.Format("Invoking getProcedures({0}, {1})", new string[]{ae, ag}), BaseDataAccess.LogLevel);
			// The LEFT JOINs keep procedures that have no description; their REMARKS is then NULL.
			string al = "SELECT NULL AS specific_catalog, n.nspname AS specific_schema, p.proname AS specific_name, d.description AS REMARKS, 'Function' AS routine_type " + " FROM pg_catalog.pg_namespace n, pg_catalog.pg_proc p " + " LEFT JOIN pg_catalog.pg_description d ON (p.oid=d.objoid) " + " LEFT JOIN pg_catalog.pg_class c ON (d.classoid=c.oid AND c.relname='pg_proc') " + " LEFT JOIN pg_catalog.pg_namespace pn ON (c.relnamespace=pn.oid AND pn.nspname='pg_catalog') " +	" WHERE p.pronamespace=n.oid ";
			EvdeFen.Sql.QueryParameterCollection parameters = null;
			// The schema filter uses LIKE, so pattern characters in the argument act as wildcards;
			// for example, "pub%" matches public. With no schema, parameters stays null and every
			// schema is listed.
			if (!string.IsNullOrEmpty(ag))
			{
				al = al + " AND n.nspname LIKE @schema ";
				parameters = new EvdeFen.Sql.QueryParameterCollection();
				parameters.Add(new EvdeFen.Sql.QueryParameter("schema", ag));
			}
			// ORDER BY is appended after the optional filter so it always ends the statement.
			al += " ORDER BY specific_schema, specific_name ";
			RowReader an = OpenReader(al, parameters);
			return this.GetProcedureList(an, ae, ag);
      }
      public override EvdeFen.Sql.SpParameterInfo[] GetProcedureParameters(string ae, string ag, string ak)
      {
			EnsureOpen();
			ae = NormalizeIdentifier(ae);
			ag = NormalizeIdentifier(ag);
			ak = NormalizeIdentifier(ak);
			Log(StringUtil.Format("Invoking getProcedureParameters({0}, {1}, {2})", new string[]{ae, ag, ak}), BaseDataAccess.LogLevel);
			// The LEFT OUTER JOIN on specific_name brings in the routine's plain name, which the
			// query returns under the alias specific_name in place of the parameter table's own
			// specific_name.
			string al = "select information_schema.PARAMETERS.ordinal_position as ordinal_position, information_schema.PARAMETERS.specific_catalog as specific_catalog, information_schema.PARAMETERS.specific_schema as specific_schema, information_schema.PARAMETERS.parameter_mode as parameter_mode, information_schema.PARAMETERS.parameter_name as parameter_name, information_schema.PARAMETERS.data_type as data_type, information_schema.routines.routine_name as specific_name from information_schema.PARAMETERS LEFT OUTER JOIN information_schema.routines ON information_schema.PARAMETERS.specific_name = information_schema.routines.specific_name Where information_schema.PARAMETERS.specific_catalog = @catalog";
			EvdeFen.Sql.QueryParameterCollection an = new EvdeFen.Sql.QueryParameterCollection();
			an.Add(new EvdeFen.Sql.QueryParameter("catalog", this.databaseName));
			if (!StringUtil.IsNullOrEmpty(ag))
			{
				al += " AND information_schema.PARAMETERS.specific_schema LIKE @schema ";
				an.Add(new EvdeFen.Sql.QueryParameter("schema", ag));
			}
			if (!StringUtil.IsNullOrEmpty(ak))
			{
				al += " AND information_schema.routines.routine_name LIKE @procedure ";
				an.Add(new EvdeFen.Sql.QueryParameter("procedure", ak));
			}
			RowReader ao = OpenReader(al, an);
			return this.GetProcedureParameterList(ao, ae, ag, ak);
      }
      public override EvdeFen.Sql.ColumnInfo[] GetColumns(string ae, string ag, string ak)
      {
			EnsureOpen();
			ae = NormalizeIdentifier(ae);
			ag = NormalizeIdentifier(ag);
			ak = NormalizeIdentifier(ak);
			Log(StringUtil.Format("Invoking getColumns({0}, {1}, {2})", new string[]{ae, ag, ak}), BaseDataAccess.LogLevel);
			// Column metadata comes from the ADO.NET GetSchema("Columns") collection, restricted
			// by catalog, schema and table in that order, not from a hand-written query. Each row
			// is then mapped by GetColumnInfo.
			RowReader al = new RowReader(NativeConnection.GetSchema("Columns", new[] {ae, ag, ak}));
			return this.GetColumnList(al, new ItemList<string>(), ae, ag, ak);
      }
      public override ResultTable Transform(EvdeFen.Sql.IResultSet ae, EvdeFen.Sql.SqlTable ag, ResultOptions ak)
      {
			ResultOptions al = ak.Clone();
			// When both option checks hold, flag bit 32 is cleared (-33 is every bit but 32),
			// which turns off column type alteration for this transform. The caller's options
			// object is not the one changed; a copy from Clone() is.
			if (al.HasAction(1) && al.HasSchemaPolicy(32))
			{
				al.SchemaPolicy &= -33;
				this.LogMessage(BaseDataAccess.TertiaryStatus, "", "The column data type alteration is disabled.", (string[]) null);
			}
			return base.Transform(ae, ag, al);
      }
      /// <summary>
      /// ae is the source (temp) table and ag is the target. Column metadata is read from the
      /// target, and the whole generated batch runs as one command.
      /// </summary>
      public override void MergeTempTable(EvdeFen.Sql.SqlTable ae, EvdeFen.Sql.SqlTable ag)
      {
			string ak;
			if (useMergeStatement)
			{
				ak = this.BuildMergeSql(ae, ag);
			}
			else
			{
				ak = this.BuildUpdateThenInsertSql(ae, ag);
			}
			// The SQL is parsed with statement type UNKNOWN and run with no parameters, because
			// every value comes from the source table inside the statement.
			this.ExecuteAndClose(new EvdeFen.Sql.SQLQuery(new EvdeFen.Sql.SqlParser(ak, (EvdeFen.Sql.SqlStatement) null, EvdeFen.Sql.StatementType.UNKNOWN), 1), (EvdeFen.Sql.QueryParameterCollection) null, 0);
      }
      /// <summary>
      /// ae is the table whose structure is copied and ag names the new table. Only ag's parts are
      /// normalized, and that normalized table is returned so callers can pass the same name to
      /// MergeTempTable. When ak is false and the table already exists, PostgreSQL rejects the
      /// CREATE.
      /// </summary>
      public override EvdeFen.Sql.SqlTable CreateTempTable(EvdeFen.Sql.SqlTable ae, EvdeFen.Sql.SqlTable ag, bool ak)
      {
			EvdeFen.Sql.SqlTable al = new EvdeFen.Sql.SqlTable(NormalizeIdentifier(ag.GetCatalog()), NormalizeIdentifier(ag.GetSchema()), NormalizeIdentifier(ag.GetName()));
			string  an = BuildTableName(al);
			string  ao = BuildTableName(ae);
			if (ak)
			{
				// IF EXISTS keeps the drop from erroring when the table is absent, for example on
				// a first run.
				string  au = StringUtil.Format("DROP TABLE IF EXISTS {0};\n", new string[]{an});
				this.ExecuteAndClose(new EvdeFen.Sql.SQLQuery(new EvdeFen.Sql.SqlParser(au, (EvdeFen.Sql.SqlStatement) null, EvdeFen.Sql.StatementType.UNKNOWN), 1), (EvdeFen.Sql.QueryParameterCollection) null, 0);
			}
			// LIKE ... INCLUDING ALL copies column definitions together with defaults, constraints
			// and indexes from the source table.
			string  ap = StringUtil.Format("CREATE TABLE {0} ( LIKE {1} INCLUDING ALL);", new string[]{an, ao});
			this.ExecuteAndClose(new EvdeFen.Sql.SQLQuery(new EvdeFen.Sql.SqlParser(ap, (EvdeFen.Sql.SqlStatement) null, EvdeFen.Sql.StatementType.UNKNOWN), 1), (EvdeFen.Sql.QueryParameterCollection) null, 0);
			return al;
      }

       /// <summary>
       /// Also used as the source name in the exceptions raised by BuildConnectionString.
       /// </summary>
       protected internal override string GetProviderName()
       {
			return "PostgreSQL";
       }
       /// <summary>
       /// All arguments are ignored; the provider is always created for the fixed PostgreSQL
       /// provider string.
       /// </summary>
       protected internal override ProviderBase CreateQueryProcessor(string ae, string ag, KeyValueMap<string, string> ak)
       {
			return ProviderBase.CreateProvider("System.Data.CData.PostgreSQL");
       }
       /// <summary>
       /// An empty database name is rejected here, so code that runs after a successful Connect can
       /// rely on databaseName being non-empty.
       /// </summary>
       public override void Connect()
       {
			base.Connect();
			databaseName = NativeConnection.Database;
			if (StringUtil.IsNullOrEmpty(databaseName))
			{
				throw this.CreateException("The database name is empty.");
			}
			useMergeStatement = false;
       }
	   
	   
       protected internal override DdlTypeModifier CreateSqlModifier()
       {
			return new DdlTypeModifier(this, true, true);
       }
      
	  
       /// <summary>
       /// The row is ignored: every column is reported under the connected database, whatever
       /// catalog the metadata row carried.
       /// </summary>
       protected internal override string GetCatalogName2(RowReader ae)
       {
			return this.databaseName;
       }
       /// <summary>
       /// The row is ignored, so procedures are reported under the connected database even though
       /// GetProcedures selects NULL as specific_catalog.
       /// </summary>
       protected internal override string GetProcedureCatalogName(RowReader ae)
       {
			return this.databaseName;
       }
       /// <summary>
       /// DbCommand.CommandTimeout is measured in seconds.
       /// </summary>
       protected internal override void SetCommandTimeout(DbCommand ae, int ag)
       {
			ae.CommandTimeout = ag;
       }
       /// <summary>
       /// Host and port are required, and a null or empty value throws. Database, userid and
       /// password are optional and skipped when null or empty. Values are appended as given; for
       /// example, host "dbhost", port "5432" and userid "app" give
       /// "Host=dbhost;Port=5432;UserName=app;".
       /// </summary>
       protected internal override string BuildConnectionString(KeyValueMap<string, string> ae)
       {
			TextBuilder ag = new TextBuilder();
			string  ak = ae.Get("host");
			if (ak == null || ak.Length <= 0)
			{
				throw new MirorelException(GetProviderName(), "You must provide a server to connect.");
			}
			ag.Append("Host=").Append(ak).Append(";");
			string  al = ae.Get("port");
			if (al == null || al.Length <= 0)
			{
				throw new MirorelException( GetProviderName(), "To connect please provide a value for port.");
			}
			ag.Append("Port=").Append(al).Append(";");
			string  an = ae.Get("database");
			if (an != null && an.Length > 0)
			{
				ag.Append("Database=").Append(an).Append(";");
			}
			string  ao = ae.Get("userid");
			if (ao != null && ao.Length > 0)
			{
				ag.Append("UserName=").Append(ao).Append(";");
			}
			string ap = ae.Get("password");
			if (ap != null && ap.Length > 0)
			{
				ag.Append("Password=").Append(ap).Append(";");
			}
			return ag.ToString();
       }
       /// <summary>
       /// Maps one row of the Columns schema table. Catalog, schema and table fall back to the
       /// requested values. Each GetIntOrDefault call takes the next one as its default, so the
       /// size prefers datetime_precision, then numeric_precision, then character_maximum_length,
       /// and finally 2000.
       /// </summary>
       protected internal override EvdeFen.Sql.ColumnInfo GetColumnInfo(RowReader ae, ItemList<string> ag, string ak, string al, string an)
       {
			string  ao = ae.GetStringOrDefault("table_catalog", ak);
			string  ap = ae.GetStringOrDefault("table_schema", al);
			string au = ae.GetStringOrDefault("table_name", an);
			string  aw = ae.GetString("column_name");
			int  ax = this.ToTypeCode(ae.GetString("data_type"));
			// Only a positive is_identity counts as identity; a missing value defaults to 0, so it
			// reads as not identity.
			bool be = ae.GetIntOrDefault("is_identity", 0) > 0;
			int  bg = ae.GetIntOrDefault("datetime_precision", ae.GetIntOrDefault("numeric_precision", ae.GetIntOrDefault("character_maximum_length", 2000)));
			string  bk = this.GetBooleanLiteral(-99, ae.GetString("data_type"));

			
			// Code 3 is the boolean entry in BuildTypeInfoList, so boolean columns get size 1
			// instead of the chain's result.
			if (ax == 3)
			{
				bg = 1;
			}
			// The list alternates names and values: SystemDataType with the type name for the
			// code, then isSearchable with the literal from GetBooleanLiteral.
			ItemList<string> bl = new ItemList<string>();
			bl.Add("SystemDataType");
			bl.Add(BaseDataAccess.GetTypeNameForCode(ax));
			bl.Add("isSearchable");
			bl.Add(bk); 


			return new EvdeFen.Sql.ColumnInfo(ae.GetInt("ordinal_position"), ao, ap, au, aw, ax, 0, bg, SchemaSupport.GetAdjustedLength(ax, bg), ae.GetInt("numeric_scale"), false, true, false, StringUtil.ParseBool(ae.GetString("is_nullable"), false), ae.GetBool("IS_READONLY"), ae.GetBool("IS_KEY"), be, (string) null, (string) null, bl);
       }
       /// <summary>
       /// Returns the highest existing value in the column, not a sequence value. For example,
       /// column "id" gives SELECT MAX("id") AS id FROM followed by the built table name.
       /// </summary>
       protected internal override string GetIdentityValueSql(string ae, string ag, string ak, string al)
       {
			return StringUtil.Format("SELECT MAX(\"{0}\") AS {1} FROM {2}", new string[]{ae, ae, this.BuildTableName(new EvdeFen.Sql.SqlTable(ag, ak, al))});
       }
       /// <summary>
       /// The cast requires the base factory to return a TableSynchronizer; any other type throws
       /// InvalidCastException.
       /// </summary>
       protected internal override IRowTransformer CreateProcessorFactory()
       {
			TableSynchronizer ae = (TableSynchronizer) base.CreateProcessorFactory();
			ae.SetKeepOpen(false);
			return ae;
       }
       /// <summary>
       /// DateValue instances become DateTime according to StoreGmtDateTime. For a boolean target
       /// (code 3), a non-bool value becomes true only when it equals a boxed int 1: int 1 gives
       /// true, while int 0, long 1 or the string "1" give false.
       /// </summary>
       protected internal override object ConvertParameterValue(object ae, int ag, int ak)
       {
			if (ae is DateValue)
			{
				return BaseDataAccess.ConvertToDateTime((DateValue) ae, this.StoreGmtDateTime);
			}
			if (ag == 3 && !(ae is bool))
			{
				return ae.Equals(1);
			}
			return ae;
       }
       /// <summary>
       /// Code 6 is the timestamp entry in BuildTypeInfoList; those values go through the UTC-aware
       /// reader, and every other code falls through to the base.
       /// </summary>
       protected internal override object ReadValue(IDataReader ae, int ag, int ak)
       {
			if (ak == 6)
			{
				return BaseDataAccess.ReadValueUtc(ae, ag, this.StoreGmtDateTime);
			}
			return base.ReadValue(ae, ag, ak);
       }

       /// <summary>
       /// Null or empty gives false. Otherwise it matches "postgresql" or the full provider string,
       /// ignoring case, so GetProviderName's "PostgreSQL" also qualifies.
       /// </summary>
       public static bool IsPostgresProvider(string ae)
       {
			return !StringUtil.IsNullOrEmpty(ae) && (StringUtil.EqualsIgnoreCase(ae, "postgresql") || StringUtil.EqualsIgnoreCase(ae, "System.Data.CData.PostgreSQL"));
       }
      /// <summary>
      /// Maps PostgreSQL's short internal names to the same codes used as DataType in
      /// BuildTypeInfoList: int2 10, int4 11, int8 12, float4 15, float8 8, bytea 1. Other names,
      /// including spelled-out forms such as "integer", go to the base.
      /// </summary>
      protected internal override int ToTypeCode(string ae)
      {
			if (StringUtil.EqualsIgnoreCase(ae, "int2"))
			{
				return 10;
			}
			if (StringUtil.EqualsIgnoreCase(ae, "int4"))
			{
				return 11;
			}
			if (StringUtil.EqualsIgnoreCase(ae, "int8"))
			{
				return 12;
			}
			if (StringUtil.EqualsIgnoreCase(ae, "float4"))
			{
				return 15;
			}
			if (StringUtil.EqualsIgnoreCase(ae, "float8"))
			{
				return 8;
			}
			if (StringUtil.EqualsIgnoreCase(ae, "bytea"))
			{
				return 1;
			}
			return base.ToTypeCode(ae);
      }
      /// <summary>
      /// Lists thirteen creatable types. Each entry pairs a type code with a DDL template whose
      /// placeholders are filled from the parameters named in CreateParams; fixed types have no
      /// placeholders.
      /// </summary>
      protected internal override ObjectList3 BuildTypeInfoList()
      {
			  ObjectList3 bl = new ObjectList3();
					ProviderSettings ae = new ProviderSettings();
					ae.TypeName = "varchar";
					ae.DataType = 16;
					ae.MaxSize = 4000;
					// For example, a length of 100 fills the template as varchar(100).
					ae.CreateFormat = "varchar({0})";
					ae.CreateParams = "length";
					ae.StandardTypeName = "VARCHAR";
					ae.IsFixed = false;
					ae.NoScale = true;
					ae.DefaultPrecision = null;
					ae.DefaultScale = null;
				bl.Add(ae); 
					// text shares code 16 with varchar; the two differ in MaxSize and
					// CreateFormat, and only varchar takes a length.
					ProviderSettings ag = new ProviderSettings();
					ag.TypeName = "text";
					ag.DataType = 16;
					ag.MaxSize = 2147483647;
					ag.CreateFormat = "text";
					ag.CreateParams = null;
					ag.StandardTypeName = "VARCHAR";
					ag.IsFixed = true;
					ag.NoScale = true;
					ag.DefaultPrecision = null;
					ag.DefaultScale = null;
				bl.Add(ag); 
					ProviderSettings ak = new ProviderSettings();
					ak.TypeName = "boolean";
					ak.DataType = 3;
					ak.MaxSize = 5;
					ak.CreateFormat = "boolean";
					ak.CreateParams = null;
					ak.StandardTypeName = "BIT";
					ak.IsFixed = true;
					ak.NoScale = true;
					ak.DefaultPrecision = null;
					ak.DefaultScale = null;
				bl.Add(ak); 
					ProviderSettings al = new ProviderSettings();
					al.TypeName = "bytea";
					al.DataType = 1;
					al.MaxSize = 2147483647;
					al.CreateFormat = "bytea";
					al.CreateParams = null;
					al.StandardTypeName = "BINARY";
					al.IsFixed = true;
					al.NoScale = true;
					al.DefaultPrecision = null;
					al.DefaultScale = null;
				bl.Add(al); 
					ProviderSettings an = new ProviderSettings();
					an.TypeName = "bigint";
					an.DataType = 12;
					an.MaxSize = 19;
					an.CreateFormat = "bigint";
					an.CreateParams = null;
					an.StandardTypeName = "BIGINT";
					an.IsFixed = true;
					an.NoScale = true;
					an.DefaultPrecision = null;
					an.DefaultScale = null;
				bl.Add(an); 
					ProviderSettings ao = new ProviderSettings();
					ao.TypeName = "integer";
					ao.DataType = 11;
					ao.MaxSize = 10;
					ao.CreateFormat = "integer";
					ao.CreateParams = null;
					ao.StandardTypeName = "INTEGER";
					ao.IsFixed = true;
					ao.NoScale = true;
					ao.DefaultPrecision = null;
					ao.DefaultScale = null;
				bl.Add(ao); 
					ProviderSettings ap = new ProviderSettings();
					ap.TypeName = "smallint";
					ap.DataType = 10;
					ap.MaxSize = 5;
					ap.CreateFormat = "smallint";
					ap.CreateParams = null;
					ap.StandardTypeName = "SMALLINT";
					ap.IsFixed = true;
					ap.NoScale = true;
					ap.DefaultPrecision = null;
					ap.DefaultScale = null;
				bl.Add(ap); 
					ProviderSettings au = new ProviderSettings();
					au.TypeName = "float";
					au.DataType = 15;
					au.MaxSize = 24;
					au.CreateFormat = "float({0})";
					au.CreateParams = "precision";
					au.StandardTypeName = "FLOAT";
					au.IsFixed = true;
					au.NoScale = true;
					au.DefaultPrecision = null;
					au.DefaultScale = null;
				bl.Add(au); 
					ProviderSettings aw = new ProviderSettings();
					aw.TypeName = "float8";
					aw.DataType = 8;
					aw.MaxSize = 53;
					aw.CreateFormat = "float8";
					aw.CreateParams = null;
					aw.StandardTypeName = "DOUBLE";
					aw.IsFixed = true;
					aw.NoScale = true;
					aw.DefaultPrecision = null;
					aw.DefaultScale = null;
				bl.Add(aw); 
					ProviderSettings ax = new ProviderSettings();
					ax.TypeName = "decimal";
					ax.DataType = 7;
					ax.MaxSize = 31;
					// The only entry with NoScale false and default precision and scale, so unset
					// values give decimal(31, 0).
					ax.CreateFormat = "decimal({0}, {1})";
					ax.CreateParams = "precision, scale";
					ax.StandardTypeName = "DECIMAL";
					ax.IsFixed = true;
					ax.NoScale = false;
					ax.DefaultPrecision = "31";
					ax.DefaultScale = "0";
				bl.Add(ax); 
					ProviderSettings be = new ProviderSettings();
					be.TypeName = "date";
					be.DataType = 5;
					be.MaxSize = 3;
					be.CreateFormat = "date";
					be.CreateParams = null;
					be.StandardTypeName = "DATE";
					be.IsFixed = true;
					be.NoScale = true;
					be.DefaultPrecision = null;
					be.DefaultScale = null;
				bl.Add(be); 
					ProviderSettings bg = new ProviderSettings();
					bg.TypeName = "time";
					bg.DataType = 17;
					bg.MaxSize = 5;
					bg.CreateFormat = "time";
					bg.CreateParams = null;
					bg.StandardTypeName = "TIME";
					bg.IsFixed = true;
					bg.NoScale = true;
					bg.DefaultPrecision = null;
					bg.DefaultScale = null;
				bl.Add(bg); 
					ProviderSettings bk = new ProviderSettings();
					bk.TypeName = "timestamp";
					bk.DataType = 6;
					bk.MaxSize = 8;
					bk.CreateFormat = "timestamp";
					bk.CreateParams = null;
					bk.StandardTypeName = "TIMESTAMP";
					bk.IsFixed = true;
					bk.NoScale = true;
					bk.DefaultPrecision = null;
					bk.DefaultScale = null;
				bl.Add(bk); 
				return bl;
      }
      /// <summary>
      /// Byte arrays get a second pass: after the base adds the parameter, the last one in the
      /// collection is taken to be it, its Size is set to the array length (1024 for a 1,024-byte
      /// array), and the value is assigned again.
      /// </summary>
      protected internal override void AddParameter(DbCommand ae, int ag, string ak, int al, object an, int ao)
      {
			base.AddParameter(ae, ag, ak, al, an, ao);
			if (an is byte[])
			{
				DbParameter ap = ae.Parameters[ae.Parameters.Count - 1];
				ap.Size = ((byte[]) an).Length;
				ap.Value = an;
			}
      }
      /// <summary>
      /// Collects every target column name and the positions of the key columns. For example,
      /// columns id (key) and name give names [id, name] and keys [0], which are passed with the
      /// target name first and the source name second.
      /// </summary>
      private string BuildMergeSql(EvdeFen.Sql.SqlTable ae, EvdeFen.Sql.SqlTable ag)
      {
			EvdeFen.Sql.ColumnInfo[] ak = this.GetColumns(ag.GetCatalog(), ag.GetSchema(), ag.GetName());
			ItemList<string> al = new ItemList<string>();
			ItemList<int> an = new ItemList<int>();
			for (int ap = 0, au = ak.Length; ap < au; ap++)
			{
				EvdeFen.Sql.ColumnInfo aw = ak[ap];
				al.Add(aw.GetColumnName());
				if (aw.GetIsKey())
				{
					an.Add(ap);
				}
			}
			// Copies the positions into an int[] for BuildMergeStatement.
			int[] ao = new int[an.Size()];
			for (int ax = 0; ax < ao.Length; ax++)
			{
				ao[ax] = an.Get(ax);
			}
			return QueryProcessor.BuildMergeStatement(this.BuildTableName(ag), this.BuildTableName(ae), al, ao);
      }
      private string BuildUpdateThenInsertSql(EvdeFen.Sql.SqlTable ae, EvdeFen.Sql.SqlTable ag)
      {
			// The UPDATE runs before the INSERT in one batch, so rows updated from the temp table
			// already exist when the INSERT's NOT EXISTS check skips them.
			EvdeFen.Sql.ColumnInfo[] ak = this.GetColumns(ag.GetCatalog(), ag.GetSchema(), ag.GetName());
			string  an = this.BuildUpdateSql(ak, ae, ag);
			string  al = this.BuildInsertSql(ak, ae, ag);
			return an + al;
      }
      /// <summary>
      /// Builds UPDATE target AS A SET col=B.col for every column, including keys, FROM source AS
      /// B, with a WHERE that ANDs A.key=B.key for each key column.
      /// </summary>
      private string BuildUpdateSql(EvdeFen.Sql.ColumnInfo[] ae, EvdeFen.Sql.SqlTable ag, EvdeFen.Sql.SqlTable ak)
      {
			TextBuilder al = new TextBuilder();
			TextBuilder an = new TextBuilder();
			al.Append("UPDATE ").Append(this.BuildTableName(ak)).Append(" AS A");
			al.Append(" SET ");
			for (int ao = ae.Length, ap = 0; ap < ao; ap++)
			{
				EvdeFen.Sql.ColumnInfo aw = ae[ap];
				string  au = aw.GetColumnName();
				if (ap != 0)
				{
					al.Append(",");
				}
				// The SET target stays unqualified, while the value is read from the source alias
				// B.
				al.Append(this.QuoteIdentifierWithDot(au)).Append("=").Append("B.").Append(this.QuoteIdentifierWithDot(au));
				if (aw.GetIsKey())
				{
					if (an.Length > 0)
					{
						an.Append(" AND ");
					}
					an.Append("A.").Append(this.QuoteIdentifierWithDot(au)).Append("=");
					an.Append("B.").Append(this.QuoteIdentifierWithDot(au));
				}
			}
			al.Append(" FROM ").Append(this.BuildTableName(ag)).Append(" AS B");
			al.Append(" WHERE ").Append(an.ToString()).Append(";");
			return al.ToString();
      }
      /// <summary>
      /// Builds INSERT INTO target (cols) SELECT cols FROM source AS S WHERE NOT EXISTS on the key
      /// match. The two column lists are built in the same loop, so their positions always line up.
      /// </summary>
      private string BuildInsertSql(EvdeFen.Sql.ColumnInfo[] ae, EvdeFen.Sql.SqlTable ag, EvdeFen.Sql.SqlTable ak)
		{
			TextBuilder al = new TextBuilder();
			TextBuilder an = new TextBuilder();
			TextBuilder ao = new TextBuilder();
			al.Append("INSERT INTO ").Append(this.BuildTableName(ak));
			al.Append(" (");
			an.Append("SELECT ");
			for (int ap = ae.Length, au = 0; au < ap; au++)
			{
				EvdeFen.Sql.ColumnInfo ax = ae[au];
				string aw = ax.GetColumnName();
				if (au != 0)
				{
					al.Append(",");
					an.Append(",");
				}
				al.Append(this.QuoteIdentifierWithDot(aw));
				an.Append(this.QuoteIdentifierWithDot(aw));
				if (ax.GetIsKey())
				{
					if (ao.Length > 0)
					{
						ao.Append(" AND ");
					}
					// A row is inserted only when no target row matches all key values together.
					ao.Append("T.").Append(this.QuoteIdentifierWithDot(aw)).Append("=");
					ao.Append("S.").Append(this.QuoteIdentifierWithDot(aw));
				}
			}
			// Appended after the loop because the key condition in ao is complete only once every
			// column has been visited.
			an.Append(" FROM ").Append(this.BuildTableName(ag)).Append(" AS S");
			an.Append(" WHERE NOT EXISTS (SELECT 1 FROM ").Append(this.BuildTableName(ak)).Append(" AS T WHERE ").Append(ao.ToString()).Append(")");
			// Closes the target column list before the SELECT is attached; no semicolon follows,
			// since this statement ends the batch.
			al.Append(") ");
			al.Append(an.ToString());
			return al.ToString();
		}
   }
}
