/*
 * Base for authentication handlers. Configure stores the connection and settings, runs the OAuth
 * setup that matches the chosen mode, and then calls the LoadProperties hook. Subclasses override
 * LoadProperties with LoadProperty calls. Each call reads one connection property, rejects it when
 * it is required but fails the StringHelper.bw check, and validates it against an optional
 * comma-separated list. It can also trim a trailing slash before passing the value to Settings.De.
 */
namespace App.ConnectionSettings
{
    /// <summary>
    /// DrabeDexの認証情報を格納したクラスです。
    /// </summary>
    internal abstract partial class AuthenticationBase : IConfigurable
    {
        /// <summary>
        /// These are used only in the OAuth branches of Configure, where they are handed to
        /// settings.De, so a subclass must assign them before base.Configure runs.
        /// </summary>
        protected string AuthorizeUrl; /*AuthorizeURL*/
        protected string RequestTokenUrl; /*RequestTokenURL*/
        protected string AccessTokenUrl; /*AccessTokenURL*/
        protected string Scope; /*Scope*/
        protected EvdeFen.Sql.IDataConnection Connection;
        protected ConnectionSettings2 Settings;

        /// <summary>
        /// 認証に利用が必要な接続情報を登録
        /// </summary>
        public virtual void Configure(ConnectorRequest request, EvdeFen.Sql.IDataConnection connection, ConnectionSettings2 settings)
        {
            // Stored first because LoadProperties, called at the end, reads through Connection and
            // Settings.
            Connection = connection;
            Settings = settings;
            SqlHelper.f(settings, connection);
            // Any mode other than OAuth2 and OAuth1, such as AccessCode, skips both branches and
            // goes straight to LoadProperties.
            if (Authentication == AuthenticationMode.OAuth2)
            {
                OAuthRequests.c(connection, settings, this.ServiceUrl, CredentialSet, null);
                settings.De("access_token_url", this.AccessTokenUrl);
                settings.De("authorize_url", AuthorizeUrl);
            }
            else if (Authentication == AuthenticationMode.OAuth1)
            {
                OAuthRequests.d(connection, settings, this.ServiceUrl, CredentialSet, null);
                settings.De("authorize_url", AuthorizeUrl);
                settings.De("request_token_url", RequestTokenUrl);
                settings.De("access_token_url", this.AccessTokenUrl);
                settings.De("scope", this.Scope);
            }
            LoadProperties();
        }

        /// <summary>
        /// 接続情報のチェックメソッド
        /// 値の不正検知
        /// </summary>
        public virtual void LoadProperties()
        {
        }

        /// <summary>
        /// 指定した接続プロパティが指定されていないかをチェックします。
        /// </summary>
        /// <param name="name">接続プロパティ名</param>
        /// <param name="required">必須かどうか</param>
        protected void LoadProperty(string name, bool required)
        {
            LoadPropertyValue(name, required, null, false);
        }

        /// <summary>
        /// 指定した接続プロパティが指定されていないかをチェックします。
        /// </summary>
        /// <param name="name">接続プロパティ名</param>
        /// <param name="required">必須かどうか</param>
        /// <param name="allowedValues">取り得る値</param>
        /// <param name="removeTrailingSlash">最後にスラッシュが付いた場合に除外するかどうか</param>
        protected void LoadPropertyValue(string name, bool required, string allowedValues, bool removeTrailingSlash)
        {
            string value;
            // The connection property is read twice, once for this check and once for the value.
            // When StringHelper.bw holds for it, nothing is written, and only a required property
            // raises the "500" error.
            if (!StringHelper.bw(Connection.GetConnectionProperty(name)))
            {
                value = Connection.GetConnectionProperty(name);
                ValidateAllowedValue(name, value, allowedValues);
                value = NormalizeUrl(value, removeTrailingSlash);
                // The check uses the plain name, but the write uses GetSettingKey(name).
                // Settings.De is called only when StringHelper.bw holds for Settings.UJ(name);
                // otherwise the validated value is discarded.
                if (StringHelper.bw(Settings.UJ(name)))
                {
                    Settings.De(GetSettingKey(name), value);
                }
            }
            else if (required)
            {
                throw ErrorFactory.BuildError("500", "{0} connection property is required.", new object[] { name });
            }
        }

        /// <summary>
        /// URL編集用
        /// </summary>
        protected virtual string NormalizeUrl(string url, bool removeTrailingSlash)
        {
            string result;
            if (!removeTrailingSlash)
            {
                result = url;
            }
            else if (url.EndsWith("/"))
            {
                result = TextMatcher.l(url, 0, url.Length - 1);
            }
            else
            {
                result = url;
            }
            return result;
        }

        /// <summary>
        /// 取得用コネクションステータスへの書き込みキー。
        /// </summary>
        protected virtual string GetSettingKey(string name)
        {
            // Identity mapping. An override changes only the key used for the write in
            // LoadPropertyValue, not the key used in its preceding check.
            string key = name;
            return key;
        }

        /// <summary>
        /// 接続プロパティで入力された値が適正か判定する
        /// </summary>
        private void ValidateAllowedValue(string name, string value, string allowedValues)
        {
            // A null list accepts any value. Otherwise each candidate from
            // StringHelper.ts(allowedValues, ",") is compared with StringHelper.tH; once one
            // matches, the || skips the remaining calls.
            if (allowedValues != null)
            {
                bool matched = false;
                string[] candidates = StringHelper.ts(allowedValues, ",");
                for (int index = 0; index < candidates.Length; ++index)
                {
                    string candidate = candidates[index];
                    matched = matched || StringHelper.tH(candidate, value);
                }
                if (!matched)
                {
                    throw ErrorFactory.BuildError("500", "The specified value: [{0}] is not valid for property: [{1}].", new object[] { value, name });
                }
            }
        }

        /// <summary>
        /// Defaults to OAuth2. A subclass that leaves it unchanged before base.Configure gets the
        /// OAuth2 setup, with ServiceUrl and CredentialSet null unless it assigns them.
        /// </summary>
        protected AuthenticationMode Authentication = AuthenticationMode.OAuth2;
        protected string ServiceUrl = null;
        protected string CredentialSet = null;
    }
}
