/*
 * Holds fixed tables of connection-property metadata for four provider kinds and walks one of them
 * row by row, optionally skipping rows whose visible flag is not set. Each table is a flat string
 * array in which every nine consecutive entries form one row. The constructor picks a table by
 * matching the lowercased provider name. A caller calls MoveNext until it returns false and, after
 * each true result, reads the current row's fields through the accessor methods, which index from
 * the row start stored in position. MoveNext relies on FindNext, which looks ahead from position
 * without changing it and hands back the next row's start through nextPosition.
 */
using System;

namespace App.Messaging
{
	/// <summary>
	/// Non-generic IEnumerator over one property table. The element is not exposed through Current,
	/// so the object is only usable by calling MoveNext directly and then the named accessor
	/// methods.
	/// </summary>
	class ConnectionPropertyEnumerator : System.Collections.IEnumerator
	{
	    /// <summary>
	    /// Number of strings in one row: name, display name, default value, allowed values,
	    /// description, required flag, category, data type and visible flag, in that order. The
	    /// accessors and FindNext use the literal 9 and offsets 0 to 8 rather than this constant,
	    /// so a change to the row layout has to be made in all of those places and in every table.
	    /// </summary>
	    public const int RowWidth = 9;

	    /// <summary>
	    /// Provider name as passed to the constructor, kept unchanged; only its lowercased form is
	    /// used, and only once, to choose the table.
	    /// </summary>
	    private string provider;
	    /// <summary>
	    /// Array index of the first string of the current row, so it is a multiple of 9 whenever a
	    /// row is current. It starts at -9, one row before index 0, so that the first lookahead in
	    /// FindNext lands on index 0.
	    /// </summary>
	    private int position;
	    /// <summary>
	    /// Table chosen for the name "ado". The required and visible flags are the strings "true"
	    /// or "false", and allowed values, where given, is a comma-separated list as on
	    /// FirewallType. Default values are handed out as written, so a value holding %APPDATA% is
	    /// not expanded here.
	    /// </summary>
	    internal readonly string[] AdoProperties = new string[] {"AutoCache", "Auto Cache", "false", "", "SELECT クエリの結果を、 CacheLocation 、または&rpCacheConnection と CacheProvider の両方で指定されたキャッシュデータベースに自動的にキャッシュします。", "false", "Caching", "bool", "true", "CacheConnection", "Cache Connection", "", "", "キャッシュデータベースの接続文字列。このプロパティは、常に CacheProvider と一緒に使用します。両プロパティを設定すると、データをキャッシュするための CacheLocation のバリューセットがオーバーライドされます。", "false", "Caching", "string", "true", "CacheLocation", "Cache Location", "%APPDATA%\\EvdeFen\\DrabeDex Data Provider", "", "キャッシュデータベースへのパスとファイル名を指定します。", "false", "Caching", "string", "true", "CacheMetadata", "Cache Metadata", "false", "", "このプロパティは、テーブルメタデータをファイルストアにキャッシュするかどうかを決定します。", "false", "Caching", "bool", "true", "CacheProvider", "Cache Provider", "", "", "データのキャッシュに使用されるプロバイダーの名前。", "false", "Caching", "string", "true", "ConnectionLifeTime", "Connection Life Time", "0", "", "接続の最大有効期間（秒単位）。その時間が経過すると、接続オブジェクトは削除されます。", "false", "", "string", "true", "FirewallPassword", "Firewall Password", "", "", "プロキシベースのファイアウォールへの認証に使われるパスワード。", "false", "Firewall", "string", "true", "FirewallPort", "Firewall Port", "", "", "プロキシベースのファイアウォールのTCP ポート。", "false", "Firewall", "string", "true", "FirewallServer", "Firewall Server", "", "", "プロキシベースのファイアウォールの名前もしくはIP アドレス。", "false", "Firewall", "string", "true", "FirewallType", "Firewall Type", "NONE", "NONE,TUNNEL,SOCKS4,SOCKS5", "プロキシベースのファイアウォールで使われるプロトコル。", "false", "Firewall", "string", "true", "FirewallUser", "Firewall User", "", "", "プロキシベースのファイアウォールに認証するために使うユーザー名。", "false", "Firewall", "string", "true", "Location", "Location", "%APPDATA%\\EvdeFen\\DrabeDex Data Provider\\Schema", "", "テーブル、ビュー、およびストアドプロシージャを定義するスキーマファイルを格納するディレクトリへのパス。", "false", "Schema", "string", "true", "Logfile", "Logfile", "", "", "ログファイルへのパス。", "false", "Logging", "string", "true", "MaxLogFileSize", "Max Log File Size", "100MB", "", "ログファイルの最大バイトサイズ（例えば、10MB）を指定する文字列。サイズリミットを超えると、日付と時刻が末尾に追加された新しいログが同じフォルダ内に作成されます。", "false", "Logging", "string", "true", "MaxRows", "Max Rows", "-1", "", "クエリで集計またはグループ化を使用しない場合に返される行数を制限します。これにより、設計時にパフォーマンスの問題を回避できます。", "false", "", "string", "true", "MemberAuthenticationCode", "Member Authentication Code", "", "", "Authentication code you get from your DrabeDex store account to access the MemberAuthenticationConfirm stored procedure.", "false", "Authentication", "string", "true", "MembersAccessCode", "Members Access Code", "", "", "Access code you get from your DrabeDex store account to access the Members API.", "true", "Authentication", "string", "true", "Offline", "Offline", "false", "", "オフラインモードを使用して、ライブソースではなくキャッシュからデータを取得します。", "false", "Caching", "bool", "true", "OrdersAccessCode", "Orders Access Code", "", "", "Access code you get from your DrabeDex store account to access the Orders API.", "true", "Authentication", "string", "true", "Other", "Other", "", "", "これらの隠しプロパティは特定のユースケースでのみ使用されます。", "false", "", "string", "true", "Password", "Password", "", "", "Password of the currently authenticated user.", "false", "Authentication", "string", "true", "PoolIdleTimeout", "Pool Idle Timeout", "", "", "接続が閉じられる前に許容されたアイドル時間。", "false", "", "string", "true", "PoolMaxSize", "Pool Max Size", "100", "", "プールの最大接続数。", "false", "", "string", "true", "PoolMinSize", "Pool Min Size", "1", "", "プール内の最小接続数。", "false", "", "string", "true", "PoolWaitTime", "Pool Wait Time", "", "", "使用可能な接続を待機する最大秒数。", "false", "", "string", "true", "ProductsAccessCode", "Products Access Code", "", "", "Access code you get from your DrabeDex store account to access the Products API.", "true", "Authentication", "string", "true", "ProxyAuthScheme", "Proxy Auth Scheme", "BASIC", "BASIC,DIGEST,NONE,NEGOTIATE,NTLM,PROPRIETARY", "ProxyServer プロキシへの認証で使われる認証タイプ。", "false", "Proxy", "string", "true", "ProxyAutoDetect", "Proxy Auto Detect", "True", "", "これは、システムプロキシ設定を使用するかどうかを示します。カスタムプロキシ設定を使用するには、ProxyAutoDetect をFALSE に設定します。これは他のプロキシ設定より優先されます。", "false", "Proxy", "bool", "true", "ProxyExceptions", "Proxy Exceptions", "", "", "ProxyServer 経由での接続が免除されるホストまたはIP のセミコロン区切りのリスト。", "false", "Proxy", "string", "true", "ProxyPassword", "Proxy Password", "", "", "ProxyServer プロキシへの認証に使われるパスワード。", "false", "Proxy", "string", "true", "ProxyPort", "Proxy Port", "80", "", "ProxyServer プロキシが起動しているTCP ポート。", "false", "Proxy", "string", "true", "ProxyServer", "Proxy Server", "", "", "HTTP トラフィックをルートするためのプロキシのホストネームもしくはIP アドレス。", "false", "Proxy", "string", "true", "ProxySSLType", "Proxy SSL Type", "AUTO", "AUTO,ALWAYS,NEVER,TUNNEL", "ProxyServer プロキシへの接続時に使用するSSL タイプ。", "false", "Proxy", "string", "true", "ProxyUser", "Proxy User", "", "", "ProxyServer プロキシへの認証に使われるユーザー名。", "false", "Proxy", "string", "true", "PseudoColumns", "Pseudo Columns", "", "", "このプロパティは、テーブルのカラムとして疑似カラムが含まれているかどうかを示します。", "false", "", "string", "true", "Readonly", "Readonly", "false", "", "このプロパティを使用して、provider からDrabeDex へのアクセスを読み取り専用に設定できます。", "false", "", "bool", "true", "RTK", "RTK", "", "", "ライセンス供与で使用されるランタイムキー。", "false", "", "string", "true", "ShopId", "Shop Id", "", "", "Store account ID of your DrabeDex store.", "true", "Authentication", "string", "true", "SSLServerCert", "SSL Server Cert", "", "", "TLS/SSL を使用して接続するときに、サーバーが受け入れ可能な証明書。", "false", "", "string", "true", "SupportEnhancedSQL", "Support Enhanced SQL", "true", "", "このプロパティは、API から直接サポートされる範囲を超えるSQL 機能の拡張は、インメモリによるクライアントサイド処理を有効にすることで可能になります。", "false", "", "bool", "true", "Tables", "Tables", "", "", "このプロパティは、レポートされたテーブルを使用可能なテーブルのサブセットに制限します。例えば、Tables=TableA,TableB,TableC です。", "false", "Schema", "string", "true", "Timeout", "Timeout", "60", "", "タイムアウトエラーがスローされ、処理をキャンセルするまでの秒数。", "false", "", "string", "true", "UseConnectionPooling", "Use Connection Pooling", "False", "", "このプロパティは、コネクションプーリングを有効にします。", "false", "", "bool", "true", "Verbosity", "Verbosity", "1", "", "ログファイルに含まれる詳細の量を決定するメッセージレベル。", "false", "Logging", "string", "true", "Views", "Views", "", "", "レポートされたビューを使用可能なテーブルのサブセットに制限します。例えば、Views=ViewA,ViewB,ViewC です。", "false", "Schema", "string", "true"};

	    /// <summary>
	    /// Table chosen for "cloudhub". It lists the same property names in the same order as
	    /// AdoProperties but flags rows such as AutoCache, all Firewall rows and all Proxy rows as
	    /// "false". A filtered walk of it therefore skips straight to MaxRows, the first row marked
	    /// "true".
	    /// </summary>
	    internal readonly string[] CloudHubProperties = new string[] {"AutoCache", "Auto Cache", "false", "", "SELECT クエリの結果を、 CacheLocation 、または&rpCacheConnection と CacheProvider の両方で指定されたキャッシュデータベースに自動的にキャッシュします。", "false", "Caching", "bool", "false", "CacheConnection", "Cache Connection", "", "", "キャッシュデータベースの接続文字列。このプロパティは、常に CacheProvider と一緒に使用します。両プロパティを設定すると、データをキャッシュするための CacheLocation のバリューセットがオーバーライドされます。", "false", "Caching", "string", "false", "CacheLocation", "Cache Location", "%APPDATA%\\EvdeFen\\DrabeDex Data Provider", "", "キャッシュデータベースへのパスとファイル名を指定します。", "false", "Caching", "string", "false", "CacheMetadata", "Cache Metadata", "false", "", "このプロパティは、テーブルメタデータをファイルストアにキャッシュするかどうかを決定します。", "false", "Caching", "bool", "false", "CacheProvider", "Cache Provider", "", "", "データのキャッシュに使用されるプロバイダーの名前。", "false", "Caching", "string", "false", "ConnectionLifeTime", "Connection Life Time", "0", "", "接続の最大有効期間（秒単位）。その時間が経過すると、接続オブジェクトは削除されます。", "false", "", "string", "false", "FirewallPassword", "Firewall Password", "", "", "プロキシベースのファイアウォールへの認証に使われるパスワード。", "false", "Firewall", "string", "false", "FirewallPort", "Firewall Port", "", "", "プロキシベースのファイアウォールのTCP ポート。", "false", "Firewall", "string", "false", "FirewallServer", "Firewall Server", "", "", "プロキシベースのファイアウォールの名前もしくはIP アドレス。", "false", "Firewall", "string", "false", "FirewallType", "Firewall Type", "NONE", "NONE,TUNNEL,SOCKS4,SOCKS5", "プロキシベースのファイアウォールで使われるプロトコル。", "false", "Firewall", "string", "false", "FirewallUser", "Firewall User", "", "", "プロキシベースのファイアウォールに認証するために使うユーザー名。", "false", "Firewall", "string", "false", "Location", "Location", "%APPDATA%\\EvdeFen\\DrabeDex Data Provider\\Schema", "", "テーブル、ビュー、およびストアドプロシージャを定義するスキーマファイルを格納するディレクトリへのパス。", "false", "Schema", "string", "false", "Logfile", "Logfile", "", "", "ログファイルへのパス。", "false", "Logging", "string", "false", "MaxLogFileSize", "Max Log File Size", "100MB", "", "ログファイルの最大バイトサイズ（例えば、10MB）を指定する文字列。サイズリミットを超えると、日付と時刻が末尾に追加された新しいログが同じフォルダ内に作成されます。", "false", "Logging", "string", "false", "MaxRows", "Max Rows", "-1", "", "クエリで集計またはグループ化を使用しない場合に返される行数を制限します。これにより、設計時にパフォーマンスの問題を回避できます。", "false", "", "string", "true", "MemberAuthenticationCode", "Member Authentication Code", "", "", "Authentication code you get from your DrabeDex store account to access the MemberAuthenticationConfirm stored procedure.", "false", "Authentication", "string", "true", "MembersAccessCode", "Members Access Code", "", "", "Access code you get from your DrabeDex store account to access the Members API.", "true", "Authentication", "string", "true", "Offline", "Offline", "false", "", "オフラインモードを使用して、ライブソースではなくキャッシュからデータを取得します。", "false", "Caching", "bool", "false", "OrdersAccessCode", "Orders Access Code", "", "", "Access code you get from your DrabeDex store account to access the Orders API.", "true", "Authentication", "string", "true", "Other", "Other", "", "", "これらの隠しプロパティは特定のユースケースでのみ使用されます。", "false", "", "string", "false", "Password", "Password", "", "", "Password of the currently authenticated user.", "false", "Authentication", "string", "true", "PoolIdleTimeout", "Pool Idle Timeout", "", "", "接続が閉じられる前に許容されたアイドル時間。", "false", "", "string", "false", "PoolMaxSize", "Pool Max Size", "100", "", "プールの最大接続数。", "false", "", "string", "false", "PoolMinSize", "Pool Min Size", "1", "", "プール内の最小接続数。", "false", "", "string", "false", "PoolWaitTime", "Pool Wait Time", "", "", "使用可能な接続を待機する最大秒数。", "false", "", "string", "false", "ProductsAccessCode", "Products Access Code", "", "", "Access code you get from your DrabeDex store account to access the Products API.", "true", "Authentication", "string", "true", "ProxyAuthScheme", "Proxy Auth Scheme", "BASIC", "BASIC,DIGEST,NONE,NEGOTIATE,NTLM,PROPRIETARY", "ProxyServer プロキシへの認証で使われる認証タイプ。", "false", "Proxy", "string", "false", "ProxyAutoDetect", "Proxy Auto Detect", "True", "", "これは、システムプロキシ設定を使用するかどうかを示します。カスタムプロキシ設定を使用するには、ProxyAutoDetect をFALSE に設定します。これは他のプロキシ設定より優先されます。", "false", "Proxy", "bool", "false", "ProxyExceptions", "Proxy Exceptions", "", "", "ProxyServer 経由での接続が免除されるホストまたはIP のセミコロン区切りのリスト。", "false", "Proxy", "string", "false", "ProxyPassword", "Proxy Password", "", "", "ProxyServer プロキシへの認証に使われるパスワード。", "false", "Proxy", "string", "false", "ProxyPort", "Proxy Port", "80", "", "ProxyServer プロキシが起動しているTCP ポート。", "false", "Proxy", "string", "false", "ProxyServer", "Proxy Server", "", "", "HTTP トラフィックをルートするためのプロキシのホストネームもしくはIP アドレス。", "false", "Proxy", "string", "false", "ProxySSLType", "Proxy SSL Type", "AUTO", "AUTO,ALWAYS,NEVER,TUNNEL", "ProxyServer プロキシへの接続時に使用するSSL タイプ。", "false", "Proxy", "string", "false", "ProxyUser", "Proxy User", "", "", "ProxyServer プロキシへの認証に使われるユーザー名。", "false", "Proxy", "string", "false", "PseudoColumns", "Pseudo Columns", "", "", "このプロパティは、テーブルのカラムとして疑似カラムが含まれているかどうかを示します。", "false", "", "string", "true", "Readonly", "Readonly", "false", "", "このプロパティを使用して、provider からDrabeDex へのアクセスを読み取り専用に設定できます。", "false", "", "bool", "false", "RTK", "RTK", "", "", "ライセンス供与で使用されるランタイムキー。", "false", "", "string", "false", "ShopId", "Shop Id", "", "", "Store account ID of your DrabeDex store.", "true", "Authentication", "string", "true", "SSLServerCert", "SSL Server Cert", "", "", "TLS/SSL を使用して接続するときに、サーバーが受け入れ可能な証明書。", "false", "", "string", "false", "SupportEnhancedSQL", "Support Enhanced SQL", "true", "", "このプロパティは、API から直接サポートされる範囲を超えるSQL 機能の拡張は、インメモリによるクライアントサイド処理を有効にすることで可能になります。", "false", "", "bool", "true", "Tables", "Tables", "", "", "このプロパティは、レポートされたテーブルを使用可能なテーブルのサブセットに制限します。例えば、Tables=TableA,TableB,TableC です。", "false", "Schema", "string", "false", "Timeout", "Timeout", "60", "", "タイムアウトエラーがスローされ、処理をキャンセルするまでの秒数。", "false", "", "string", "true", "UseConnectionPooling", "Use Connection Pooling", "False", "", "このプロパティは、コネクションプーリングを有効にします。", "false", "", "bool", "false", "Verbosity", "Verbosity", "1", "", "ログファイルに含まれる詳細の量を決定するメッセージレベル。", "false", "Logging", "string", "false", "Views", "Views", "", "", "レポートされたビューを使用可能なテーブルのサブセットに制限します。例えば、Views=ViewA,ViewB,ViewC です。", "false", "Schema", "string", "false"};

	    /// <summary>
	    /// Table chosen for "apiserver". Here AutoCache is visible, while CacheConnection,
	    /// CacheProvider, ConnectionLifeTime, the Pool rows and UseConnectionPooling are flagged
	    /// "false" and are skipped in a filtered walk.
	    /// </summary>
	    internal readonly string[] ApiServerProperties = new string[] {"AutoCache", "Auto Cache", "false", "", "SELECT クエリの結果を、 CacheLocation 、または&rpCacheConnection と CacheProvider の両方で指定されたキャッシュデータベースに自動的にキャッシュします。", "false", "Caching", "bool", "true", "CacheConnection", "Cache Connection", "", "", "キャッシュデータベースの接続文字列。このプロパティは、常に CacheProvider と一緒に使用します。両プロパティを設定すると、データをキャッシュするための CacheLocation のバリューセットがオーバーライドされます。", "false", "Caching", "string", "false", "CacheLocation", "Cache Location", "%APPDATA%\\EvdeFen\\DrabeDex Data Provider", "", "キャッシュデータベースへのパスとファイル名を指定します。", "false", "Caching", "string", "true", "CacheMetadata", "Cache Metadata", "false", "", "このプロパティは、テーブルメタデータをファイルストアにキャッシュするかどうかを決定します。", "false", "Caching", "bool", "true", "CacheProvider", "Cache Provider", "", "", "データのキャッシュに使用されるプロバイダーの名前。", "false", "Caching", "string", "false", "ConnectionLifeTime", "Connection Life Time", "0", "", "接続の最大有効期間（秒単位）。その時間が経過すると、接続オブジェクトは削除されます。", "false", "", "string", "false", "FirewallPassword", "Firewall Password", "", "", "プロキシベースのファイアウォールへの認証に使われるパスワード。", "false", "Firewall", "string", "true", "FirewallPort", "Firewall Port", "", "", "プロキシベースのファイアウォールのTCP ポート。", "false", "Firewall", "string", "true", "FirewallServer", "Firewall Server", "", "", "プロキシベースのファイアウォールの名前もしくはIP アドレス。", "false", "Firewall", "string", "true", "FirewallType", "Firewall Type", "NONE", "NONE,TUNNEL,SOCKS4,SOCKS5", "プロキシベースのファイアウォールで使われるプロトコル。", "false", "Firewall", "string", "true", "FirewallUser", "Firewall User", "", "", "プロキシベースのファイアウォールに認証するために使うユーザー名。", "false", "Firewall", "string", "true", "Location", "Location", "%APPDATA%\\EvdeFen\\DrabeDex Data Provider\\Schema", "", "テーブル、ビュー、およびストアドプロシージャを定義するスキーマファイルを格納するディレクトリへのパス。", "false", "Schema", "string", "true", "Logfile", "Logfile", "", "", "ログファイルへのパス。", "false", "Logging", "string", "true", "MaxLogFileSize", "Max Log File Size", "100MB", "", "ログファイルの最大バイトサイズ（例えば、10MB）を指定する文字列。サイズリミットを超えると、日付と時刻が末尾に追加された新しいログが同じフォルダ内に作成されます。", "false", "Logging", "string", "true", "MaxRows", "Max Rows", "-1", "", "クエリで集計またはグループ化を使用しない場合に返される行数を制限します。これにより、設計時にパフォーマンスの問題を回避できます。", "false", "", "string", "true", "MemberAuthenticationCode", "Member Authentication Code", "", "", "Authentication code you get from your DrabeDex store account to access the MemberAuthenticationConfirm stored procedure.", "false", "Authentication", "string", "true", "MembersAccessCode", "Members Access Code", "", "", "Access code you get from your DrabeDex store account to access the Members API.", "true", "Authentication", "string", "true", "Offline", "Offline", "false", "", "オフラインモードを使用して、ライブソースではなくキャッシュからデータを取得します。", "false", "Caching", "bool", "true", "OrdersAccessCode", "Orders Access Code", "", "", "Access code you get from your DrabeDex store account to access the Orders API.", "true", "Authentication", "string", "true", "Other", "Other", "", "", "これらの隠しプロパティは特定のユースケースでのみ使用されます。", "false", "", "string", "true", "Password", "Password", "", "", "Password of the currently authenticated user.", "false", "Authentication", "string", "true", "PoolIdleTimeout", "Pool Idle Timeout", "", "", "接続が閉じられる前に許容されたアイドル時間。", "false", "", "string", "false", "PoolMaxSize", "Pool Max Size", "100", "", "プールの最大接続数。", "false", "", "string", "false", "PoolMinSize", "Pool Min Size", "1", "", "プール内の最小接続数。", "false", "", "string", "false", "PoolWaitTime", "Pool Wait Time", "", "", "使用可能な接続を待機する最大秒数。", "false", "", "string", "false", "ProductsAccessCode", "Products Access Code", "", "", "Access code you get from your DrabeDex store account to access the Products API.", "true", "Authentication", "string", "true", "ProxyAuthScheme", "Proxy Auth Scheme", "BASIC", "BASIC,DIGEST,NONE,NEGOTIATE,NTLM,PROPRIETARY", "ProxyServer プロキシへの認証で使われる認証タイプ。", "false", "Proxy", "string", "true", "ProxyAutoDetect", "Proxy Auto Detect", "True", "", "これは、システムプロキシ設定を使用するかどうかを示します。カスタムプロキシ設定を使用するには、ProxyAutoDetect をFALSE に設定します。これは他のプロキシ設定より優先されます。", "false", "Proxy", "bool", "true", "ProxyExceptions", "Proxy Exceptions", "", "", "ProxyServer 経由での接続が免除されるホストまたはIP のセミコロン区切りのリスト。", "false", "Proxy", "string", "true", "ProxyPassword", "Proxy Password", "", "", "ProxyServer プロキシへの認証に使われるパスワード。", "false", "Proxy", "string", "true", "ProxyPort", "Proxy Port", "80", "", "ProxyServer プロキシが起動しているTCP ポート。", "false", "Proxy", "string", "true", "ProxyServer", "Proxy Server", "", "", "HTTP トラフィックをルートするためのプロキシのホストネームもしくはIP アドレス。", "false", "Proxy", "string", "true", "ProxySSLType", "Proxy SSL Type", "AUTO", "AUTO,ALWAYS,NEVER,TUNNEL", "ProxyServer プロキシへの接続時に使用するSSL タイプ。", "false", "Proxy", "string", "true", "ProxyUser", "Proxy User", "", "", "ProxyServer プロキシへの認証に使われるユーザー名。", "false", "Proxy", "string", "true", "PseudoColumns", "Pseudo Columns", "", "", "このプロパティは、テーブルのカラムとして疑似カラムが含まれているかどうかを示します。", "false", "", "string", "true", "Readonly", "Readonly", "false", "", "このプロパティを使用して、provider からDrabeDex へのアクセスを読み取り専用に設定できます。", "false", "", "bool", "true", "RTK", "RTK", "", "", "ライセンス供与で使用されるランタイムキー。", "false", "", "string", "true", "ShopId", "Shop Id", "", "", "Store account ID of your DrabeDex store.", "true", "Authentication", "string", "true", "SSLServerCert", "SSL Server Cert", "", "", "TLS/SSL を使用して接続するときに、サーバーが受け入れ可能な証明書。", "false", "", "string", "true", "SupportEnhancedSQL", "Support Enhanced SQL", "true", "", "このプロパティは、API から直接サポートされる範囲を超えるSQL 機能の拡張は、インメモリによるクライアントサイド処理を有効にすることで可能になります。", "false", "", "bool", "true", "Tables", "Tables", "", "", "このプロパティは、レポートされたテーブルを使用可能なテーブルのサブセットに制限します。例えば、Tables=TableA,TableB,TableC です。", "false", "Schema", "string", "true", "Timeout", "Timeout", "60", "", "タイムアウトエラーがスローされ、処理をキャンセルするまでの秒数。", "false", "", "string", "true", "UseConnectionPooling", "Use Connection Pooling", "False", "", "このプロパティは、コネクションプーリングを有効にします。", "false", "", "bool", "false", "Verbosity", "Verbosity", "1", "", "ログファイルに含まれる詳細の量を決定するメッセージレベル。", "false", "Logging", "string", "true", "Views", "Views", "", "", "レポートされたビューを使用可能なテーブルのサブセットに制限します。例えば、Views=ViewA,ViewB,ViewC です。", "false", "Schema", "string", "true"};

	    /// <summary>
	    /// Table chosen for "datasync". The rows from AutoCache through ConnectionLifeTime,
	    /// Offline, the Pool rows and UseConnectionPooling are flagged "false", so a filtered walk
	    /// starts at FirewallPassword, index 54 (row 6 times 9).
	    /// </summary>
	    internal readonly string[] DataSyncProperties = new string[] {"AutoCache", "Auto Cache", "false", "", "SELECT クエリの結果を、 CacheLocation 、または&rpCacheConnection と CacheProvider の両方で指定されたキャッシュデータベースに自動的にキャッシュします。", "false", "Caching", "bool", "false", "CacheConnection", "Cache Connection", "", "", "キャッシュデータベースの接続文字列。このプロパティは、常に CacheProvider と一緒に使用します。両プロパティを設定すると、データをキャッシュするための CacheLocation のバリューセットがオーバーライドされます。", "false", "Caching", "string", "false", "CacheLocation", "Cache Location", "%APPDATA%\\EvdeFen\\DrabeDex Data Provider", "", "キャッシュデータベースへのパスとファイル名を指定します。", "false", "Caching", "string", "false", "CacheMetadata", "Cache Metadata", "false", "", "このプロパティは、テーブルメタデータをファイルストアにキャッシュするかどうかを決定します。", "false", "Caching", "bool", "false", "CacheProvider", "Cache Provider", "", "", "データのキャッシュに使用されるプロバイダーの名前。", "false", "Caching", "string", "false", "ConnectionLifeTime", "Connection Life Time", "0", "", "接続の最大有効期間（秒単位）。その時間が経過すると、接続オブジェクトは削除されます。", "false", "", "string", "false", "FirewallPassword", "Firewall Password", "", "", "プロキシベースのファイアウォールへの認証に使われるパスワード。", "false", "Firewall", "string", "true", "FirewallPort", "Firewall Port", "", "", "プロキシベースのファイアウォールのTCP ポート。", "false", "Firewall", "string", "true", "FirewallServer", "Firewall Server", "", "", "プロキシベースのファイアウォールの名前もしくはIP アドレス。", "false", "Firewall", "string", "true", "FirewallType", "Firewall Type", "NONE", "NONE,TUNNEL,SOCKS4,SOCKS5", "プロキシベースのファイアウォールで使われるプロトコル。", "false", "Firewall", "string", "true", "FirewallUser", "Firewall User", "", "", "プロキシベースのファイアウォールに認証するために使うユーザー名。", "false", "Firewall", "string", "true", "Location", "Location", "%APPDATA%\\EvdeFen\\DrabeDex Data Provider\\Schema", "", "テーブル、ビュー、およびストアドプロシージャを定義するスキーマファイルを格納するディレクトリへのパス。", "false", "Schema", "string", "true", "Logfile", "Logfile", "", "", "ログファイルへのパス。", "false", "Logging", "string", "true", "MaxLogFileSize", "Max Log File Size", "100MB", "", "ログファイルの最大バイトサイズ（例えば、10MB）を指定する文字列。サイズリミットを超えると、日付と時刻が末尾に追加された新しいログが同じフォルダ内に作成されます。", "false", "Logging", "string", "true", "MaxRows", "Max Rows", "-1", "", "クエリで集計またはグループ化を使用しない場合に返される行数を制限します。これにより、設計時にパフォーマンスの問題を回避できます。", "false", "", "string", "true", "MemberAuthenticationCode", "Member Authentication Code", "", "", "Authentication code you get from your DrabeDex store account to access the MemberAuthenticationConfirm stored procedure.", "false", "Authentication", "string", "true", "MembersAccessCode", "Members Access Code", "", "", "Access code you get from your DrabeDex store account to access the Members API.", "true", "Authentication", "string", "true", "Offline", "Offline", "false", "", "オフラインモードを使用して、ライブソースではなくキャッシュからデータを取得します。", "false", "Caching", "bool", "false", "OrdersAccessCode", "Orders Access Code", "", "", "Access code you get from your DrabeDex store account to access the Orders API.", "true", "Authentication", "string", "true", "Other", "Other", "", "", "これらの隠しプロパティは特定のユースケースでのみ使用されます。", "false", "", "string", "true", "Password", "Password", "", "", "Password of the currently authenticated user.", "false", "Authentication", "string", "true", "PoolIdleTimeout", "Pool Idle Timeout", "", "", "接続が閉じられる前に許容されたアイドル時間。", "false", "", "string", "false", "PoolMaxSize", "Pool Max Size", "100", "", "プールの最大接続数。", "false", "", "string", "false", "PoolMinSize", "Pool Min Size", "1", "", "プール内の最小接続数。", "false", "", "string", "false", "PoolWaitTime", "Pool Wait Time", "", "", "使用可能な接続を待機する最大秒数。", "false", "", "string", "false", "ProductsAccessCode", "Products Access Code", "", "", "Access code you get from your DrabeDex store account to access the Products API.", "true", "Authentication", "string", "true", "ProxyAuthScheme", "Proxy Auth Scheme", "BASIC", "BASIC,DIGEST,NONE,NEGOTIATE,NTLM,PROPRIETARY", "ProxyServer プロキシへの認証で使われる認証タイプ。", "false", "Proxy", "string", "true", "ProxyAutoDetect", "Proxy Auto Detect", "True", "", "これは、システムプロキシ設定を使用するかどうかを示します。カスタムプロキシ設定を使用するには、ProxyAutoDetect をFALSE に設定します。これは他のプロキシ設定より優先されます。", "false", "Proxy", "bool", "true", "ProxyExceptions", "Proxy Exceptions", "", "", "ProxyServer 経由での接続が免除されるホストまたはIP のセミコロン区切りのリスト。", "false", "Proxy", "string", "true", "ProxyPassword", "Proxy Password", "", "", "ProxyServer プロキシへの認証に使われるパスワード。", "false", "Proxy", "string", "true", "ProxyPort", "Proxy Port", "80", "", "ProxyServer プロキシが起動しているTCP ポート。", "false", "Proxy", "string", "true", "ProxyServer", "Proxy Server", "", "", "HTTP トラフィックをルートするためのプロキシのホストネームもしくはIP アドレス。", "false", "Proxy", "string", "true", "ProxySSLType", "Proxy SSL Type", "AUTO", "AUTO,ALWAYS,NEVER,TUNNEL", "ProxyServer プロキシへの接続時に使用するSSL タイプ。", "false", "Proxy", "string", "true", "ProxyUser", "Proxy User", "", "", "ProxyServer プロキシへの認証に使われるユーザー名。", "false", "Proxy", "string", "true", "PseudoColumns", "Pseudo Columns", "", "", "このプロパティは、テーブルのカラムとして疑似カラムが含まれているかどうかを示します。", "false", "", "string", "true", "Readonly", "Readonly", "false", "", "このプロパティを使用して、provider からDrabeDex へのアクセスを読み取り専用に設定できます。", "false", "", "bool", "true", "RTK", "RTK", "", "", "ライセンス供与で使用されるランタイムキー。", "false", "", "string", "true", "ShopId", "Shop Id", "", "", "Store account ID of your DrabeDex store.", "true", "Authentication", "string", "true", "SSLServerCert", "SSL Server Cert", "", "", "TLS/SSL を使用して接続するときに、サーバーが受け入れ可能な証明書。", "false", "", "string", "true", "SupportEnhancedSQL", "Support Enhanced SQL", "true", "", "このプロパティは、API から直接サポートされる範囲を超えるSQL 機能の拡張は、インメモリによるクライアントサイド処理を有効にすることで可能になります。", "false", "", "bool", "true", "Tables", "Tables", "", "", "このプロパティは、レポートされたテーブルを使用可能なテーブルのサブセットに制限します。例えば、Tables=TableA,TableB,TableC です。", "false", "Schema", "string", "true", "Timeout", "Timeout", "60", "", "タイムアウトエラーがスローされ、処理をキャンセルするまでの秒数。", "false", "", "string", "true", "UseConnectionPooling", "Use Connection Pooling", "False", "", "このプロパティは、コネクションプーリングを有効にします。", "false", "", "bool", "false", "Verbosity", "Verbosity", "1", "", "ログファイルに含まれる詳細の量を決定するメッセージレベル。", "false", "Logging", "string", "true", "Views", "Views", "", "", "レポートされたビューを使用可能なテーブルのサブセットに制限します。例えば、Views=ViewA,ViewB,ViewC です。", "false", "Schema", "string", "true"};

	    /// <summary>
	    /// When true, FindNext accepts every row and the visible flag is ignored; it is set once in
	    /// the constructor and never changed.
	    /// </summary>
	    private bool includeAll;
	    /// <summary>
	    /// Start index of the row found by the last successful FindNext. It is written only when
	    /// FindNext returns true and read only right after that by MoveNext, so its value between
	    /// calls carries no meaning.
	    /// </summary>
	    private int nextPosition;

	    /// <summary>
	    /// The table selected by the constructor, or null when the provider name is null or matches
	    /// none of the four names; in that case FindNext finds nothing and the walk is empty. It
	    /// refers to one of this instance's own arrays, not a copy of it.
	    /// </summary>
	    private readonly string[] rows;
	    /// <summary>
	    /// Filtered form: only rows whose visible flag is exactly "true" are returned.
	    /// </summary>
	    public ConnectionPropertyEnumerator(string providerName) : this(providerName, false) { }
	    /// <summary>
	    /// Chooses the table and sets the starting state; no row is current until MoveNext has
	    /// returned true.
	    /// </summary>
	    public ConnectionPropertyEnumerator(string providerName, bool includeAll) {
	        this.provider = providerName;
	        // One row width before index 0, because FindNext adds 9 before testing; Reset uses the
	        // same value.
	        this.position = -9;
	        this.includeAll = includeAll;
	        // A null name skips the lookup, which would otherwise call ToLower on null, and leaves
	        // rows null so the walk is empty.
	        if (providerName != null) {
	            // Lowercasing lets names such as "Ado" or "ApiServer" match the lowercase entries
	            // below.
	            String key = this.provider.ToLower();
	            // names and tables are parallel arrays: the table at an index belongs to the name
	            // at the same index, so their order must be kept in step.
	            string[] names = {"ado", "cloudhub", "apiserver", "datasync"};
	            string[][] tables = {AdoProperties, this.CloudHubProperties, ApiServerProperties, DataSyncProperties};
	            // Equals compares the lowercased name ordinally and exactly, so a name with extra
	            // spaces or another spelling matches nothing and leaves rows null.
	            for (int index = 0; index < names.Length; index++) {
	                if (names[index].Equals(key)) {
	                    // The names are distinct, so the first match is the only one and the scan
	                    // can stop.
	                    rows = tables[index];
	                    break;
	                }
	            }
	        }
	    }

	    /// <summary>
	    /// Reading Current through the IEnumerator interface always throws NotSupportedException,
	    /// so code that depends on Current cannot use this enumerator; row data is read with the
	    /// accessor methods instead.
	    /// </summary>
	    object System.Collections.IEnumerator.Current {
	        get { throw new System.NotSupportedException(); }
	    }

	    /// <summary>
	    /// Advances to the next acceptable row. FindNext searches without touching position, and
	    /// only on success is the found index committed, so a false result leaves position on the
	    /// last current row. A further call after false returns false again, because the search
	    /// restarts from the same position and still finds nothing. Example: AdoProperties walked
	    /// with includeAll moves position to 0, 9, 18 and so on on successive calls.
	    /// </summary>
	    public bool MoveNext() {
	        if (FindNext()) {
	            this.position = this.nextPosition;
	            return true;
	        }
	        return false;
	    }

	    /// <summary>
	    /// Puts position back to its constructed value so the next MoveNext starts again from index
	    /// 0; rows and includeAll are kept, and nextPosition needs no reset because it is rewritten
	    /// before use.
	    /// </summary>
	    public void Reset() {
	        this.position = -9;
	    }

	    /// <summary>
	    /// Each accessor reads field k of the current row as rows[position + k]. They are valid
	    /// only after MoveNext has returned true: before that position is -9, so the index is
	    /// negative and an IndexOutOfRangeException is thrown, and with rows null a
	    /// NullReferenceException is thrown. After MoveNext returns false they still read the last
	    /// current row.
	    /// </summary>
	    public string Name() {
	        return rows[position + 0];
	    }

	    public string DisplayName() {
	        return rows[position + 1];
	    }

	    /// <summary>
	    /// Returned exactly as stored, for example "100MB" for MaxLogFileSize or "-1" for MaxRows;
	    /// no conversion is done, and DataType gives the type name only as a string such as "bool"
	    /// or "string".
	    /// </summary>
	    public string DefaultValue() {
	        return rows[position + 2];
	    }

	    /// <summary>
	    /// A comma-separated list of permitted values, for example "AUTO,ALWAYS,NEVER,TUNNEL" on
	    /// ProxySSLType; callers split it themselves.
	    /// </summary>
	    public string AllowedValues() {
	        return rows[position + 3];
	    }

	    public string Description() {
	        return rows[position + 4];
	    }

	    /// <summary>
	    /// Returns the flag as the string "true" or "false", not as a bool; in the tables, rows
	    /// such as ShopId and the Members, Orders and Products access-code rows carry "true".
	    /// </summary>
	    public string IsRequired() {
	        return rows[position + 5];
	    }

	    public string Category() {
	        return rows[position + 6];
	    }

	    public string DataType() {
	        return rows[position + 7];
	    }

	    /// <summary>
	    /// This is the field FindNext tests, so in a filtered walk it always returns "true"; in an
	    /// includeAll walk it can also return "false".
	    /// </summary>
	    public string IsVisible() {
	        return rows[position + 8];
	    }

	    /// <summary>
	    /// Lookahead that scans forward one row at a time from the row after position and stores
	    /// the start of the first acceptable row in nextPosition. It never changes position, which
	    /// lets MoveNext keep the current row when nothing more is found.
	    /// </summary>
	    private bool FindNext() {
	        // With no table selected there is nothing to scan, and control falls through to the
	        // false result.
	        if (rows != null) {
	            int candidate;
	            // Distance from the current row start to the candidate row: it begins at one row
	            // width and grows by one row for each rejected row.
	            int offset = 9;
	            // The loop ends once the candidate start reaches the array length. Reading
	            // rows[candidate+8] stays in range only while each table's length is a multiple of
	            // 9, which holds as long as every row has all nine fields.
	            while ((candidate = position + offset) < rows.Length) {
	                // Unfiltered walk: the first candidate is taken, so rows come back one after
	                // another in table order.
	                if (includeAll){
	                    this.nextPosition = candidate;
	                    return true;	
	                }
	                // Filtered walk: the visible field must equal "true" exactly, so the test is
	                // case-sensitive and a value such as "True" would count as hidden. Example:
	                // CloudHubProperties from position -9 tries 0, 9, 18 and so on and first
	                // accepts 126, the MaxRows row, because the fourteen rows before it are
	                // flagged "false".
	                if (("true".Equals(rows[candidate+8])))
	                {
	                    this.nextPosition = candidate;
	                    return true;
	                }
	                // Steps past the rejected row to the start of the next one.
	                offset += 9;
	            }
	        }
	        // Reached when rows is null or no acceptable row remains; nextPosition is left as it
	        // was and MoveNext does not move.
	        return false;
	    }
	}
}
