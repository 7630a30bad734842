/*
 * Selects the access-code authentication mode and loads the connection properties it uses through
 * the shared loading in AuthenticationBase; four of those properties are required.
 */
namespace App.ConnectionSettings
{
    /// <summary>
    /// DrabeDex の認証情報を格納したクラスです。
    /// </summary>
    internal class AccessCodeAuthenticator : AuthenticationBase
    {
        /// <summary>
        /// 認証に利用が必要な接続情報を登録
        /// </summary>
        public override void Configure(ConnectorRequest request, EvdeFen.Sql.IDataConnection connection, ConnectionSettings2 settings)
        {
            // Set before base.Configure so that the base skips both OAuth branches, which the
            // default OAuth2 mode would otherwise take.
            Authentication = AuthenticationMode.AccessCode;
            base.Configure(request, connection, settings);
        }

        public override void LoadProperties()
        {
            LoadProperty("productsaccesscode", true);
            LoadProperty("membersaccesscode", true);
            LoadProperty("ordersaccesscode", true);
            LoadProperty("shopid", true);
            LoadProperty("decodevalues", false);
            LoadProperty("memberauthenticationcode", false);
            LoadProperty("password", false);
        }
    }
}
