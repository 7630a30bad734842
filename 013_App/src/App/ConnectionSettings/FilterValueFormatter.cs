/*
 * Connector core for an API that receives every request as a POST of key=value data. Initialize
 * sets the error paths, runs the base, loads ApiConfiguration and sets BaseUrl. CreateComponents
 * supplies the executor, the access-code authenticator and the criteria builder.
 * PreparePostRequest adds credentials to the filters, either as shopid and token fields or by
 * fetching a token URL, and then serializes the filters into postdata. Fetched token URLs are kept
 * on the connection with their key and expiry.
 */
namespace App.ConnectionSettings
{
    /// <summary>
    /// DrabeDexの基幹となるクラス
    /// 共通的な処理はこのクラスで行われます。
    /// </summary>
    internal class FilterValueFormatter : ConnectorCoreBase
    {
        public override void Initialize(ConnectorRequest request)
        {
            // Assigned before base.Initialize, because the base passes these static paths to
            // StringHelper.J. The new arrays replace the defaults for all ConnectorCoreBase
            // instances.
            string[] paths = new string[2];
            paths[0] = "/result_data/error_message";
            paths[1] = "/response/message";
            ConnectorCoreBase.ErrorMessagePaths = paths;
            paths = new string[2];
            paths[0] = "/result_data/status_code";
            paths[1] = "/response/code";
            ConnectorCoreBase.ErrorCodePaths = paths;
            base.Initialize(request);
            // Runs after the base, so nothing inside base.Initialize, including
            // AccessCodeAuthenticator.Configure, can use ApiConfiguration. AddAccessCredentials
            // reads it, so it must be called after this point.
            ApiConfiguration.Initialize();
            // TableName is changed only after ConfigureStatement and AuthHandler.Configure have
            // already used the unchanged name.
            TableName = StringHelper.bD(TableName);
            BaseUrl = "https://www.makeshop.jp/api/";
        }

        /// <summary>
        /// 必要な初期化を行います。
        /// </summary>
        public override void CreateComponents()
        {
            // Called from base.Initialize before authentication is configured, so Configure runs
            // on the AccessCodeAuthenticator created here.
            Transport = new ResponseParsingExecutor();
            this.AuthHandler = new AccessCodeAuthenticator();
            StatementWriter = new CriteriaBuilder();
        }

        public void PreparePostRequest(KeyValueMap<string, QueryFilterCondition> filters)
        {
            // BaseUrl is prefixed first, and AddAccessCredentials may then replace RequestUrl
            // entirely with a token URL.
            RequestUrl = BaseUrl + RequestUrl;
            AddAccessCredentials(filters);
            HttpMethod = "post";
            // Written after AddAccessCredentials so that the credential filters it adds are
            // serialized too.
            Settings.De("postdata", BuildQueryString(filters));
        }

        private void AddAccessCredentials(KeyValueMap<string, QueryFilterCondition> filters)
        {
            // The endpoint entry for TableName gives, under "ACCESSSCODE", the settings key that
            // holds the access code. The property name itself is used in the error text.
            string accessCodeProperty = ApiConfiguration.endpoints.j(TableName).j("ACCESSSCODE");
            string accessCode = Settings.UJ(accessCodeProperty);
            if (StringHelper.bw(accessCode))
            {
                throw ErrorFactory.BuildError("500", "{0} connection property is required.", new object[] { StringHelper.bI(accessCodeProperty) });
            }
            // When StringHelper.bw holds for the event path, the shop id and access code go into
            // the filters as shopid and token. Otherwise the code is exchanged for a token URL
            // that replaces RequestUrl.
            string tokenPath = GetAccessCodeEvent(accessCodeProperty);
            if (StringHelper.bw(tokenPath))
            {
                filters.p("shopid", new QueryFilterCondition("shopid", Settings.UJ("shopid"), EvdeFen.Sql.ComparisonType.EQUAL, (EvdeFen.Sql.ColumnInfo)null));
                filters.p("token", new QueryFilterCondition("token", accessCode, EvdeFen.Sql.ComparisonType.EQUAL, (EvdeFen.Sql.ColumnInfo)null));
            }
            else
            {
                RequestUrl = ResolveTokenUrl(accessCode, tokenPath, filters);
            }
        }

        /// <summary>
        /// アクセストークンを取得しトークンのURLを生成
        /// </summary>
        private string ResolveTokenUrl(string accessCode, string tokenPath, KeyValueMap<string, QueryFilterCondition> filters)
        {
            // tokenKey joins the path and the process name; for example, path "P" with a SELECT
            // gives "Psearch". A stored URL is therefore reused only for the same endpoint and
            // operation.
            string processName = GetProcessName(Parser.GetStatementType()), tokenKey = tokenPath + processName, tokenUrl;
            if (IsTokenValid(tokenKey))
            {
                // Stored-URL branch: a display_page filter is built from StringHelper.tO with the
                // setting and "1", and the saved _tokenurl is returned.
                string displayPage = StringHelper.tO(Settings.UJ("display_page"), "1");
                filters.p("display_page", new QueryFilterCondition("", displayPage, EvdeFen.Sql.ComparisonType.EQUAL, (EvdeFen.Sql.ColumnInfo)null));
                tokenUrl = this.Connection.GetConnectionProperty("_tokenurl");
            }
            else
            {
                // The auth request reuses Settings, so these four values and the subrepeatelement
                // list are saved first. They are restored only after a successful response, and
                // url and requesttype keep the auth values.
                string repeatElementXPath = Settings.UJ("repeatelementxpath");
                string contentType = Settings.UJ("contenttype");
                string postData = Settings.UJ("postdata");
                string acceptType = Settings.UJ("accepttype");
                ItemList<string> subRepeatElements = GetSubRepeatElements();
                Settings.De("repeatelementxpath", "result_data/");
                Settings.De("subrepeatelement", (string)null);
                Settings.De("contenttype", "application/x-www-form-urlencoded");
                Settings.De("accepttype", "application/xml");
                string authUrl = BaseUrl + tokenPath;
                KeyValueMap<string, QueryFilterCondition> authParameters = new KeyValueMap<string, QueryFilterCondition>();
                authParameters.p("auth_code", new QueryFilterCondition("auth_code", accessCode, EvdeFen.Sql.ComparisonType.EQUAL, (EvdeFen.Sql.ColumnInfo)null));
                authParameters.p("shop_id", new QueryFilterCondition("shop_id", Settings.UJ("shopid"), EvdeFen.Sql.ComparisonType.EQUAL, (EvdeFen.Sql.ColumnInfo)null));
                authParameters.p("process", new QueryFilterCondition("process", processName, EvdeFen.Sql.ComparisonType.EQUAL, (EvdeFen.Sql.ColumnInfo)null));
                Settings.De("url", authUrl);
                Settings.De("requesttype", "post");
                Settings.De("postdata", BuildQueryString(authParameters));
                // The auth call must yield exactly one result; zero or several results raise
                // "Could not authenticate".
                ConnectionSettings2[] results = RequestContext.eK(new ResponseParsingExecutor(), Settings);
                if (results.Length != 1)
                {
                    throw ErrorMessages.CreateError("DrabeDex Core", "Could not authenticate");
                }
                ConnectionSettings2 result = results[0];
                string accessUrl = result.UJ("access_url");
                // A status that fails the StringHelper.tH match with "200" raises the response's
                // error_message. An access_url for which StringHelper.bw holds raises "Could not
                // authenticate".
                if (!StringHelper.tH(result.UJ("statuscode"), "200"))
                {
                    throw ErrorMessages.CreateError("DrabeDex Core", result.UJ("error_message"));
                }
                if (StringHelper.bw(accessUrl))
                {
                    throw ErrorMessages.CreateError("DrabeDex Core", "Could not authenticate");
                }
                accessUrl = StringHelper.bc(accessUrl);
                // The expiry gets a "+09:00" suffix for IsTokenValid to parse. _tokenvalidity
                // records tokenKey so that the stored URL is tied to this endpoint and process.
                this.Connection.SetConnectionProperty("_tokenurlexpiretime", result.UJ("expire_date") + "+09:00");
                this.Connection.SetConnectionProperty("_tokenvalidity", tokenKey);
                this.Connection.SetConnectionProperty("_tokenurl", accessUrl);
                Settings.De("repeatelementxpath", repeatElementXPath);
                Settings.De("contenttype", contentType);
                Settings.De("postdata", postData);
                Settings.De("accepttype", acceptType);
                for (int index = 0; index < subRepeatElements.T(); ++index)
                {
                    Settings.GD("subrepeatelement", subRepeatElements.bW(index), index);
                }
                tokenUrl = accessUrl;
            }
            return tokenUrl;
        }

        private string GetProcessName(EvdeFen.Sql.StatementType statementType)
        {
            string processName;
            switch (statementType)
            {
                case EvdeFen.Sql.StatementType.SELECT:
                    processName = "search";
                    break;
                case EvdeFen.Sql.StatementType.INSERT:
                    processName = "entry";
                    break;
                case EvdeFen.Sql.StatementType.UPDATE:
                    processName = "modify";
                    break;
                case EvdeFen.Sql.StatementType.DELETE:
                    processName = "delete";
                    break;
                default:
                    // Only the four statement types the base accepts have a process name; any
                    // other type raises the unsupported-statement error.
                    throw ErrorFactory.BuildError("Generic Core", "The SQL statement '{0}' is not supported.", new object[] { SqlHelper.kk(statementType) });
            }
            return processName;
        }

        private bool IsTokenValid(string tokenKey)
        {
            bool valid;
            // The URL is valid only when _tokenvalidity passes the StringHelper.bw check and
            // matches tokenKey under StringHelper.tH. An expiry must also be stored, and the
            // current time after now.w(5) must still be earlier by RB().
            if (!StringHelper.bw(this.Connection.GetConnectionProperty("_tokenvalidity")) && StringHelper.tH(this.Connection.GetConnectionProperty("_tokenvalidity"), tokenKey))
            {
                string expireTime = this.Connection.GetConnectionProperty("_tokenurlexpiretime");
                if (!StringHelper.bw(expireTime))
                {
                    DateValue now = DateValue.Y();
                    now.w(5);
                    DateValue expiry = DateValue.B(expireTime, "");
                    valid = now.RB() < expiry.RB();
                }
                else
                {
                    valid = false;
                }
            }
            else
            {
                valid = false;
            }
            return valid;
        }

        private ItemList<string> GetSubRepeatElements()
        {
            ItemList<string> elements = new ItemList<string>();
            // Reads subrepeatelement entries by index from 0 up to
            // Settings.UF("subrepeatelement"), so that ResolveTokenUrl can restore them after the
            // auth request.
            for (int index = 0; index < Settings.UF("subrepeatelement"); ++index)
            {
                elements.Add(Settings.Do("subrepeatelement", index));
            }
            return elements;
        }

        /// <summary>
        /// リクエストのキー値からイベントキーを取得する
        /// </summary>
        private string GetAccessCodeEvent(string key)
        {
            string eventKey;
            // A null map or a missing key returns "", the same result as an entry holding that
            // value.
            if (ApiConfiguration.accessCodeEndpoints != null && ApiConfiguration.accessCodeEndpoints.ContainsKey(key))
            {
                eventKey = ApiConfiguration.accessCodeEndpoints.j(key);
            }
            else
            {
                eventKey = "";
            }
            return eventKey;
        }

        /// <summary>
        /// POSTデータ作成
        /// </summary>
        public static string BuildQueryString(KeyValueMap<string, QueryFilterCondition> filters)
        {
            MessageBuilder builder = new MessageBuilder();
            for (KeyEnumerator keys = filters.u(); keys.NP();)
            {
                string key = (string)keys.UZ();
                QueryFilterCondition condition = filters.j(key);
                EvdeFen.Sql.ColumnInfo column = condition.GetColumn();
                // A column's "other:filtername" replaces the map key as the parameter name.
                // Conditions without a column, such as the credential filters, keep their map key.
                if (column != null && !StringHelper.bw(column.GetExtraInfo("other:filtername")))
                {
                    key = column.GetExtraInfo("other:filtername");
                }
                // "&" is passed only when builder.T() is nonzero, so the first pair gets none.
                // Each value goes through StringHelper.bk, while keys are passed unchanged.
                builder.NC(builder.T() != 0 ? "&" : "");
                builder.NC(key).NC("=").NC(StringHelper.bk(condition.GetFieldValue()));
            }
            return builder.ToString();
        }

        public static string FormatDateValue(string value, EvdeFen.Sql.ColumnInfo column)
        {
            DateValue date = ParseDate(value);
            string formatted = FormatDate(date, column);
            return formatted;
        }

        /// <summary>
        /// 日付文字列をDateTimeにする
        /// </summary>
        public static DateValue ParseDate(string value)
        {
            DateValue date = DateValue.Y(value, false, true);
            return date;
        }

        /// <summary>
        /// 日付をMakeShop用文字列にして返す
        /// </summary>
        public static string FormatDate(DateValue date, EvdeFen.Sql.ColumnInfo column)
        {
            // Without a column or its "other:dateformat", the format is "yyyyMMddHHmmss". Data
            // type 6 uses date.L with the invariant culture and "JST"; other types and a null
            // column use date.H.
            string format = column != null && !StringHelper.bw(column.GetExtraInfo("other:dateformat")) ? column.GetExtraInfo("other:dateformat") : "yyyyMMddHHmmss";
            string formatted = column == null || column.GetDataType() != 6 ? date.H(format, false) : date.L(format, false, System.Globalization.CultureInfo.InvariantCulture, "JST");
            return formatted;
        }
    }
}
