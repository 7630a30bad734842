/*
 * Common core for connectors. Initialize takes the connection, parser and settings from the
 * request and resolves the table name. It then lets the subclass create its components, configures
 * authentication, and prepares the statement writer for supported statements. Finally it passes
 * the static response paths to StringHelper.J. Subclasses replace those static paths and override
 * CreateComponents. SerializeRows turns a filter map into XML or JSON.
 */
namespace App.ConnectionSettings
{
    /// <summary>
    /// 基幹となるクラス
    /// 共通的な処理はこのクラスで行われます。
    /// </summary>
    internal abstract class ConnectorCoreBase : IConnectorCore
    {
        /// <summary>
        /// These are static, so a subclass that reassigns them changes them for every instance.
        /// They are read during Initialize, so new values must be set before base.Initialize.
        /// </summary>
        protected static string[] ErrorMessagePaths = { "/json/error/message" };
        protected static string[] ErrorCodePaths = { "/json/error/code" };
        protected static string[] SuccessPaths = null;
        protected static string[] ItemPaths = null;
        protected static string ContainerPath = null;
        protected static string[] IgnorePaths = null;
        protected static string[] KeyPaths = null;
        protected static string RootElement = null;

        public ConnectorRequest RequestContext;
        protected ItemList<ConnectionSettings2> SettingsCollection = new ItemList<ConnectionSettings2>();
        public DataConnectionBase Connection;
        public EvdeFen.Sql.SqlParser Parser;
        public TableDescriptor Table = new TableDescriptor();
        public EvdeFen.Sql.ILogger Logger;
        public ConnectionSettings2 Settings;
        public string TableName, RequestUrl, HttpMethod, BaseUrl = "", ResponseFormat;
        public SqlStatementBuilderBase StatementWriter;
        public AuthenticationBase AuthHandler;
        public HttpRequestExecutor Transport;

        /// <summary>
        /// 必要な初期化を行います。
        /// このメソッドは、エンジンによって自動的に呼び出されます。
        /// </summary>
        /// <param name="request">このコアによって使用されているストア</param>
        public virtual void Initialize(ConnectorRequest request)
        {
            RequestContext = request;
            Connection = (DataConnectionBase)request.Us("connection");
            Parser = (EvdeFen.Sql.SqlParser)request.Us("query");
            Settings = request.UD();
            StringHelper.Ha(request.UG(), Settings, false);
            // Falls back to the "tablename" setting when there is no parser or no parsed
            // statement.
            TableName = Parser == null || Parser.GetStatement() == null ? Settings.UJ("tablename") : Parser.GetStatement().GetTableName();
            // Must run before the AuthHandler check and ConfigureStatement, because subclasses
            // create AuthHandler and StatementWriter here. With the empty base hook, neither
            // exists and both steps are skipped.
            CreateComponents();
            if (this.AuthHandler != null)
            {
                this.AuthHandler.Configure(RequestContext, this.Connection, Settings);
            }
            // Statement checks are skipped when there is no parser, for stored procedures, and
            // when Connection.Dk() is true. By default only SELECT, INSERT, UPDATE and DELETE
            // pass.
            if (Parser != null && !Parser.IsStoredProcedure() && !this.Connection.Dk())
            {
                if (this.IsSupportedStatement(Parser.GetStatementType()))
                {
                    ConfigureStatement();
                }
                else
                {
                    throw ErrorFactory.BuildError("Generic Core", "The SQL statement '{0}' is not supported.", new object[] { SqlHelper.kk(Parser.GetStatementType()) });
                }
            }
            StringHelper.J(Settings, ErrorMessagePaths, ErrorCodePaths, SuccessPaths, ItemPaths, ContainerPath, IgnorePaths, KeyPaths, RootElement);
            Logger = this.Connection.GetLogger();
        }

        /// <summary>
        /// クエリ内にテーブルが存在した時の初期化を行います。
        /// 見つからない場合は無視されます。
        /// </summary>
        public virtual void ConfigureStatement()
        {
            Table = SqlHelper.S(this.Connection, TableName);
            if (StatementWriter != null)
            {
                // The writer takes the table name from the parsed statement, not from the
                // TableName field, so later changes a subclass makes to TableName do not reach it.
                StatementWriter.SetStatement(Parser.GetStatement());
                StatementWriter.SetDataAccessor(Table);
                StatementWriter.SetTableName(Parser.GetStatement().GetTableName());
                StatementWriter.SetStatementType(Parser.GetStatementType());
            }
        }

        public virtual string SerializeRows(object rows, string format)
        {
            XmlBuilder xml = new XmlBuilder();
            JsonBuilder json = new JsonBuilder();
            // Any format for which StringHelper.tH does not match "xml" produces JSON.
            bool isXml = StringHelper.tH("xml", format);
            // rows must be a KeyValueMap<string, QueryFilterCondition>, or the cast throws
            // InvalidCastException. In the JSON branch every condition needs a column, because its
            // data type is read.
            for (KeyEnumerator keys = ((KeyValueMap<string, QueryFilterCondition>)rows).u(); keys.NP();)
            {
                QueryFilterCondition condition = ((KeyValueMap<string, QueryFilterCondition>)rows).j((string)keys.UZ());
                if (isXml)
                {
                    xml.q(condition.GetTag(), condition.GetFieldValue());
                }
                else
                {
                    json.d(condition.GetTag(), condition.GetFieldValue(), SqlHelper.r(condition.GetColumn().GetDataType(), TypeCatalog<DotNetType>.J));
                }
            }
            return isXml ? xml.ToString() : json.ToString();
        }

        public virtual bool IsSupportedStatement(EvdeFen.Sql.StatementType statementType)
        {
            switch (statementType)
            {
                case EvdeFen.Sql.StatementType.SELECT:
                case EvdeFen.Sql.StatementType.INSERT:
                case EvdeFen.Sql.StatementType.UPDATE:
                case EvdeFen.Sql.StatementType.DELETE:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 共通設定の必要なデータを初期化を行います。
        /// </summary>
        public virtual void CreateComponents()
        {
        }
    }
}
