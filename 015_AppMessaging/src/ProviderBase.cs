/*
 * Abstract base for database providers. Subclasses supply type names, quoting and SQL shapes,
 * while the base resolves an ADO.NET connection from a provider name and keeps per-instance
 * settings. A static registry maps uppercased driver names to prototype providers, and
 * CreateProvider hands out a fresh copy from CreateInstance, so settings made on one copy do not
 * reach the prototype. Connection creation tries the configured name and then each fallback name
 * in order, and it records the name that succeeded in providerName, which GetProviderName then
 * reports. GetRebuildOptions caches the quoting and feature flags that BuildSelect passes to the
 * SQL builder.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Reflection;
using EvdeFen.Sql;

namespace App.Messaging {
    internal abstract class ProviderBase {
        public abstract string GetDefaultProviderName();

        public abstract string TinyIntTypeName();

        public abstract string BooleanTypeName();

        public abstract string Int32TypeName();

        public abstract string Int64TypeName();

        public abstract string DoubleTypeName();

        protected internal abstract int GetMaxPrecision();

        public abstract string TimeTypeName();

        public abstract string DateTimeTypeName();

        public abstract string MaxStringTypeName();

        public abstract string GetStringTypeName(bool isKey, int length);

        /// <summary>
        /// Only the primary name's error text reaches the message, because fallback attempts
        /// discard theirs. The connection comes back with its connection string set, and Open is
        /// not called here.
        /// </summary>
        public virtual DbConnection OpenConnection(string connectionString) {
            string empty;
            DbConnection dbConnection = CreateConnection(out empty);
            if (dbConnection == null) {
                // Building the message calls GetProviderName, which makes one more creation
                // attempt when fallbacks are set, before the name is read.
                throw ErrorFactory2.Create("ConnectionException", "Unable to establish a connection using provider [{0}]. Details: {1}", new object[]
                {
                    GetProviderName(),
                    empty
                });
            }
            dbConnection.ConnectionString = connectionString;
            return dbConnection;
        }

        public abstract bool SupportsAutoIncrement();

        public abstract bool SupportsNationalStrings();

        public abstract bool SupportsDuplicateKeyUpdate();

        public abstract string BuildRenameSql(string tableName, string newName);

        protected internal abstract ProviderBase CreateInstance();

        /// <summary>
        /// Runs once before ProviderBase is first used and fills the registry. Keys are uppercased,
        /// and CreateProvider uppercases its argument, so names match without regard to case.
        /// Several entries are also kept in the internal static fields for direct use.
        /// </summary>
        static ProviderBase() {
            providers = new KeyValueMap<string, ProviderBase>();
            sqlServerShared = new SqlServerProvider();
            SharedCsharpSqlite = new SqliteDialect();
            SharedSystemDataSqlite = new SystemDataSqliteProvider();
            MySqlShared = new MySqlProvider();
            CDataMySqlShared = new CDataMySqlProvider();
            OracleDataAccessShared = new OracleProvider();
            GenericOracleClient = new OracleProvider("System.Data.OracleClient");
            OracleClientShared = new OracleClientProvider();
            AceOleDbShared = new AccessDialect();
            NpgsqlShared = new NpgsqlDialect();
            Db2Shared = new Db2Dialect2();
            MariaDbShared = new MariaDbProvider();
            jetShared = new JetDialect();
            providers.Put("redshift".ToUpper(), new RedshiftProviderDialect());
            providers.Put("System.Data.CData.Redshift".ToUpper(), new RedshiftDialect());
            providers.Put("System.Data.SqlClient".ToUpper(), sqlServerShared);
            providers.Put("Community.CsharpSqlite.SQLiteClient.SqliteConnection".ToUpper(), SharedCsharpSqlite);
            providers.Put("System.Data.SQLite".ToUpper(), SharedSystemDataSqlite);
            providers.Put("MySql.Data.MySqlClient".ToUpper(), MySqlShared);
            providers.Put("System.Data.CData.MySQL".ToUpper(), CDataMySqlShared);
            providers.Put("Oracle.DataAccess.Client".ToUpper(), OracleDataAccessShared);
            providers.Put("System.Data.OracleClient".ToUpper(), GenericOracleClient);
            providers.Put("System.Data.OracleClient".ToUpper(), OracleClientShared);
            providers.Put("Microsoft.ACE.OLEDB.12.0".ToUpper(), AceOleDbShared);
            providers.Put("Microsoft.Jet.OLEDB.4.0".ToUpper(), jetShared);
            providers.Put("Npgsql".ToUpper(), NpgsqlShared);
            providers.Put("IBM.Data.DB2".ToUpper(), Db2Shared);
            providers.Put("org.mariadb.jdbc.Driver".ToUpper(), MariaDbShared);
            providers.Put("System.Data.CData.PostgreSQL".ToUpper(), new PostgreSqlDialect());
        }

        /// <summary>
        /// An unset or empty name falls back to GetDefaultProviderName. With fallbacks configured,
        /// a connection is created and disposed at once, only for its side effect. A successful
        /// creation stores the name that worked, so the value returned can be a fallback name.
        /// </summary>
        public string GetProviderName() {
            if (providerName == null || providerName.Length <= 0) {
                providerName = GetDefaultProviderName();
            }
            if (fallbackProviders.Length != 0) {
                using (CreateDefaultConnection()) {
                }
            }
            return providerName;
        }

        public void SetProviderName(string name) {
            providerName = name;
        }

        /// <summary>
        /// A null array is ignored, so fallbackProviders is never null and the Length checks
        /// elsewhere hold.
        /// </summary>
        public void SetFallbackProviders(string[] names) {
            if (names != null) {
                fallbackProviders = names;
            }
        }

        private DbConnection CreateDefaultConnection() {
            string empty;
            return CreateConnection(out empty);
        }

        /// <summary>
        /// error only ever holds the primary name's failure. Fallback names are tried through
        /// TryCreateConnection, and the first non-null connection wins.
        /// </summary>
        private DbConnection CreateConnection(out string error) {
            error = "";
            if (string.IsNullOrEmpty(providerName)) {
                providerName = GetDefaultProviderName();
            }
            DbConnection dbConnection = CreateConnection(providerName, out error);
            if (dbConnection == null && fallbackProviders.Length != 0) {
                string[] array = fallbackProviders;
                foreach (string fallback in array) {
                    dbConnection = TryCreateConnection(fallback);
                    if (dbConnection != null) {
                        break;
                    }
                }
            }
            return dbConnection;
        }

        private DbConnection TryCreateConnection(string name) {
            string empty;
            return CreateConnection(name, out empty);
        }

        /// <summary>
        /// There are three routes, tried in this order. A name containing a comma is treated as a
        /// type and assembly pair and loaded directly, with error left empty. The Csharp-SQLite
        /// connection class name, matched without regard to case, is instantiated by reflection.
        /// Any other name goes through ProviderFactoryLoader. Each successful route stores the name
        /// in providerName.
        /// </summary>
        private DbConnection CreateConnection(string name, out string error) {
            if (string.IsNullOrEmpty(name)) {
                error = "The cache provider cannot be empty.";
                return null;
            }
            error = "";
            if (name.IndexOf(',') > -1) {
                return LoadFromAssembly(name);
            }
            DbConnection dbConnection = null;
            if (string.Compare(name, "Community.CsharpSqlite.SQLiteClient.SqliteConnection", true) == 0) {
                dbConnection = (DbConnection)Activator.CreateInstance(Type.GetType("Community.CsharpSqlite.SQLiteClient.SqliteConnection"));
                providerName = name;
            }
            if (dbConnection == null) {
                dbConnection = CreateFromFactory(name, out error);
                if (dbConnection != null) {
                    providerName = name;
                }
            }
            return dbConnection;
        }

        /// <summary>
        /// For Foo.Factory, FooLib the type Foo.Factory is looked up in FooLib, and any parts after
        /// the second comma are ignored. A name that splits into fewer than two parts leaves
        /// assemblyName empty, so the method returns null.
        /// </summary>
        private DbConnection LoadFromAssembly(string name) {
            string typeName = "";
            string assemblyName = "";
            if (name.IndexOf(',') > -1) {
                string[] array = name.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (array.Length > 1) {
                    typeName = array[0].Trim();
                    assemblyName = array[1].Trim();
                }
            }
            DbConnection result = null;
            if (result == null && !string.IsNullOrEmpty(assemblyName)) {
                try {
                    Assembly assembly = null;
                    try {
                        // First tries FooLib.dll in the directory of the executing assembly. A
                        // failure here is swallowed so the partial-name lookup below can run.
                        assembly = Assembly.Load(AssemblyName.GetAssemblyName(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), assemblyName + ".dll")));
                    } catch (Exception) { }
                    if (assembly == null) {
                        try {
                            assembly = Assembly.LoadWithPartialName(assemblyName);
                        } catch (Exception) { }
                    }
                    if (assembly != null) {
                        Type type = assembly.GetType(typeName);
                        if (type != null) {
                            object obj = null;
                            try {
                                obj = Activator.CreateInstance(type);
                            } catch (Exception e) {
                                throw e;
                            }
                            // The type may be a DbProviderFactory, which then creates the
                            // connection, or a DbConnection itself. Any other type yields null.
                            if (obj is DbProviderFactory) {
                                result = ((DbProviderFactory)obj).CreateConnection();
                                providerName = name;
                            } else if (obj is DbConnection) {
                                result = (DbConnection)obj;
                                providerName = name;
                            }
                        }
                    }
                } catch (Exception) { }
            }
            return result;
        }

        /// <summary>
        /// Exceptions from loading the factory or creating the connection become error text. A null
        /// factory returns null with error left empty.
        /// </summary>
        private DbConnection CreateFromFactory(string name, out string error) {
            error = "";
            try {
                DbProviderFactory dbProviderFactory = ProviderFactoryLoader.LoadProviderFactory(name);
                if (dbProviderFactory != null) {
                    return dbProviderFactory.CreateConnection();
                }
            } catch (Exception ex) {
                error = ex.Message;
            }
            return null;
        }

        public virtual string QuoteFormat() {
            return "\"{0}\"";
        }

        public virtual object ConvertValue(object value, DbType type) {
            return value;
        }

        public virtual DbType MapDbType(DbType type) {
            return type;
        }

        public virtual Dialect GetDialect() {
            return null;
        }

        /// <summary>
        /// Clamps in this order: precision to the range 1 to GetMaxPrecision, scale to the range 0
        /// to GetMaxScale, then scale to at most precision. With a maximum precision of 38 and the
        /// default scale limit equal to it, precision 0 with scale 5 becomes decimal(1, 1).
        /// </summary>
        public virtual string GetDecimalTypeName(int precision, int scale) {
            if (precision < 1) {
                precision = 1;
            }
            if (precision > GetMaxPrecision()) {
                precision = GetMaxPrecision();
            }
            if (scale < 0) {
                scale = 0;
            }
            if (scale > GetMaxScale()) {
                scale = GetMaxScale();
            }
            if (scale > precision) {
                scale = precision;
            }
            return "decimal(" + precision + ", " + scale + ")";
        }

        public virtual string GetAutoIncrementClause() {
            return " INTEGER Primary Key AUTOINCREMENT ";
        }

        /// <summary>
        /// By default the scale limit equals the precision limit; MySqlProvider overrides it with
        /// 30.
        /// </summary>
        protected internal virtual int GetMaxScale() {
            return GetMaxPrecision();
        }

        public virtual string GetDateTypeName() {
            return DateTimeTypeName();
        }

        public virtual bool SupportsTransactions() {
            return true;
        }

        public virtual bool SupportsBatchInsert() {
            return true;
        }

        public virtual bool SupportsSelectLimit() {
            return true;
        }

        public virtual bool RequiresRowIdColumn() {
            return false;
        }

        public virtual bool SupportsDefaultValues() {
            return false;
        }

        /// <summary>
        /// Built on the first call from this provider's virtual members and then reused, so the
        /// overrides feeding it must return stable values. SetRebuildOptions replaces the cached
        /// value, and passing null makes the next call build it again.
        /// </summary>
        public virtual RebuildOptions GetRebuildOptions() {
            if (rebuildOptions == null) {
                rebuildOptions = new RebuildOptions(QuoteFormat(), GetParameterFormat(), SupportsAutoIncrement(), SupportsNationalStrings(), SupportsDuplicateKeyUpdate(), RequiresRowIdColumn(), SupportsDefaultValues(), false);
            }
            return rebuildOptions;
        }

        public virtual bool SupportsTableRebuild() {
            return true;
        }

        public void SetRebuildOptions(RebuildOptions options) {
            rebuildOptions = options;
        }

        public virtual string GetParameterFormat() {
            return "@{0}";
        }

        public void SetNullOnOverflow(bool value) {
            nullOnOverflow = value;
        }

        public bool GetNullOnOverflow() {
            return nullOnOverflow;
        }

        /// <summary>
        /// name must be non-null because it is uppercased before the lookup. A registered name gets
        /// a fresh instance from the prototype's CreateInstance. An unregistered name starting with
        /// System.Data.CData., checked with case, gets a NamedSqliteDialect, and any other name
        /// gets a GenericDialect carrying that name.
        /// </summary>
        public static ProviderBase CreateProvider(string name) {
            ProviderBase provider = providers.Get(name.ToUpper());
            if (provider != null) {
                provider = provider.CreateInstance();
            } else if (name.StartsWith("System.Data.CData.")) {
                provider = new NamedSqliteDialect(name);
            } else {
                provider = new GenericDialect(name);
            }
            return provider;
        }

        /// <summary>
        /// Any value not listed gets a GenericDialect with an empty name.
        /// </summary>
        public static ProviderBase CreateFromKind(ConnectionState2 kind) {
            switch (kind) {
                case ConnectionState2.Closed:
                    return new MySqlProvider();
                case ConnectionState2.Executing:
                    return new OracleProvider();
                case ConnectionState2.Fetching:
                    return new NpgsqlDialect();
                case ConnectionState2.Open:
                    return new SqlServerProvider();
                case ConnectionState2.Broken:
                    return new RedshiftProviderDialect();
                default:
                    return new GenericDialect("");
            }
        }

        /// <summary>
        /// A provider without a dialect is built with the builder registered under "Sqlite".
        /// </summary>
        public virtual string BuildSelect(SqlParser parser) {
            SqlBuilder sqlBuilder;
            if (GetDialect() == null) {
                sqlBuilder = SqlBuilder.CreateBuilder("Sqlite");
            } else {
                sqlBuilder = SqlBuilder.CreateBuilder(GetDialect());
            }
            sqlBuilder.SetBuildOptions(GetRebuildOptions());
            return sqlBuilder.Build(parser.GetStatement());
        }

        /// <summary>
        /// For Oracle providers the quoted result is uppercased again. Every other provider returns
        /// the FormatQuoted result unchanged.
        /// </summary>
        public string QuoteName(string name) {
            if (!(this is OracleProvider)) {
                return FormatQuoted(name);
            }
            return FormatQuoted(name).ToUpper();
        }

        /// <summary>
        /// null signals that this provider supplies no merge statement.
        /// </summary>
        public virtual string BuildMergeStatement(string target, string source, ItemList<string> columns, int[] keyIndexes) {
            return null;
        }

        public virtual string GetVersion() {
            return null;
        }

        public virtual string FormatQuoted(string name) {
            return string.Format(QuoteFormat(), name);
        }

        /// <summary>
        /// Starts as an empty array, so the Length tests in GetProviderName and CreateConnection
        /// need no null check.
        /// </summary>
        private string[] fallbackProviders = new string[0];

        public const string ColumnNameLiteral = "COLUMN_NAME";
        private static KeyValueMap<string, ProviderBase> providers;
        internal static SqlServerProvider sqlServerShared;
        internal static SqliteDialect SharedCsharpSqlite;
        internal static SystemDataSqliteProvider SharedSystemDataSqlite;
        internal static MySqlProvider MySqlShared;
        internal static CDataMySqlProvider CDataMySqlShared;
        internal static OracleProvider OracleDataAccessShared;
        internal static OracleProvider GenericOracleClient;
        internal static OracleClientProvider OracleClientShared;
        internal static AccessDialect AceOleDbShared;
        internal static NpgsqlDialect NpgsqlShared;
        internal static Db2Dialect2 Db2Shared;
        internal static MariaDbProvider MariaDbShared;
        private static JetDialect jetShared;

        private RebuildOptions rebuildOptions;

        private bool nullOnOverflow;

        /// <summary>
        /// Null until it is set or resolved. Each successful connection creation updates it to the
        /// name that produced the connection.
        /// </summary>
        private string providerName;
    }
}
