/*
 * Exposes a fixed set of typed connection settings on top of the base connection-string dictionary
 * and converts them to and from connection-string text. Each typed property keeps its value in a
 * private field and also writes a string copy into the base dictionary under its spaced display
 * name. That base entry is what marks a keyword for output. The indexer, TryGetValue and
 * TrySetValue accept a keyword in any case with its whitespace removed and map it to the matching
 * property; failing that, they fall back to a fixed list of extra lower-case keywords whose values
 * live in a separate dictionary. The ConnectionString getter walks Keys and then that extra list,
 * writing only keywords that were assigned, while the setter normalizes the text and hands it to
 * the base setter. Clear, Remove and the DefaultValue attributes hold the same literal defaults
 * and must change together.
 */
using System;
using App.Messaging;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;

namespace System.Data.CData.DrabeDex {
    /// <summary>
    /// DefaultProperty is the standard ComponentModel attribute naming MemberAuthenticationCode as
    /// the property a property grid selects first when it shows this builder.
    /// </summary>
    [DefaultProperty("MemberAuthenticationCode")]
    [TypeConverter(typeof(GMOMakeShopConnectionStringBuilderPropertySorter))]
  public class GMOMakeShopConnectionStringBuilder : DbConnectionStringBuilder {
    /// <summary>
    /// Chains to the string constructor with an empty string, so a builder made this way still runs
    /// Clear. It therefore starts with every documented default rather than with the null and false
    /// values the fields hold before Clear.
    /// </summary>
    public GMOMakeShopConnectionStringBuilder() : this("") { }
    /// <summary>
    /// Typed backing fields, one per documented keyword, hold what each property getter returns,
    /// while the base dictionary holds a string copy only for keywords that were assigned. Settings
    /// that look numeric, such as ports, sizes and timeouts, are kept as strings and are never
    /// parsed or range-checked here, so any text is stored unchanged.
    /// </summary>
    private bool _AutoCache;
    private string _CacheConnection;
    private string _CacheLocation;
    private bool _CacheMetadata;
    private string _CacheProvider;
    private string _ConnectionLifeTime;
    private string _FirewallPassword;
    private string _FirewallPort;
    private string _FirewallServer;
    private string _FirewallType;
    private string _FirewallUser;
    private string _Location;
    private string _Logfile;
    private string _MaxLogFileSize;
    private string _MaxRows;
    private string _MemberAuthenticationCode;
    private string _MembersAccessCode;
    private bool _Offline;
    private string _OrdersAccessCode;
    private string _Other;
    private string _Password;
    private string _PoolIdleTimeout;
    private string _PoolMaxSize;
    private string _PoolMinSize;
    private string _PoolWaitTime;
    private string _ProductsAccessCode;
    private string _ProxyAuthScheme;
    private bool _ProxyAutoDetect;
    private string _ProxyExceptions;
    private string _ProxyPassword;
    private string _ProxyPort;
    private string _ProxyServer;
    private string _ProxySSLType;
    private string _ProxyUser;
    private string _PseudoColumns;
    private bool _Readonly;
    private string _RTK;
    private string _ShopId;
    private string _SSLServerCert;
    private bool _SupportEnhancedSQL;
    private string _Tables;
    private string _Timeout;
    private bool _UseConnectionPooling;
    private string _Verbosity;
    private string _Views;
    /// <summary>
    /// Ordinal, case-insensitive comparison used for every match against a fixed property name in
    /// Remove, ContainsKey, TryGetValue and TrySetValue, so 'PROXYPORT' and 'proxyport' select the
    /// same property.
    /// </summary>
    private StringComparer _comparer = StringComparer.OrdinalIgnoreCase;
    /// <summary>
    /// Cache for Keys, built on first read and never rebuilt; Clear does not reset it because the
    /// set of documented names does not change.
    /// </summary>
    private ReadOnlyCollection<string> _validKeyWords;
    /// <summary>
    /// Values for the extra keywords, keyed by their lower-case, whitespace-free names. It is
    /// created lazily by UndocumentedProperties and dropped by Clear, so extra values assigned
    /// before a Clear are forgotten.
    /// </summary>
    private Dictionary<string, string> _undocumentedProperties;
    /// <summary>
    /// Per-instance list of accepted extra keyword names, filled on first use from
    /// GetDefaultUndocumentedPropertyList and left alone by Clear.
    /// </summary>
    private List<string> _providerUndocumentedPropertyList;


    /// <summary>
    /// Clear has to run before the connection string is applied. The fields have no initializers,
    /// so without it string settings would start as null, and ProxyAutoDetect and
    /// SupportEnhancedSQL would start as false instead of their documented true. The text is then
    /// applied through this class's own ConnectionString setter.
    /// </summary>
    public GMOMakeShopConnectionStringBuilder(string connString) {
      Clear();
      ConnectionString = connString;
    }

      /// <summary>
      /// Declared without override, this property hides the base ConnectionString. It is used only
      /// when the caller's reference is typed as this class; code holding a
      /// DbConnectionStringBuilder reference reaches the base property directly.
      /// </summary>
      public string ConnectionString {
      get {
        // The getter rebuilds the text from the current state on every read instead of returning
        // stored text.
        ConnectionStringWriter connectionString = new ConnectionStringWriter();
        // Walks the documented names in the fixed order of Keys, so the output follows that order,
        // not the order in which settings were assigned.
        foreach (string kwd in Keys) {
          // Lower-casing turns 'Proxy Port' into 'proxy port'. The base dictionary matches keys
          // without regard to case, and TryGetValue removes the space, so both lookups still find
          // the entry; the emitted keyword is the lower-case spaced name.
          string lowerKwd = ((string)kwd).ToLowerInvariant();
          object value;
          // ShouldSerialize is true only when the base dictionary holds an entry, and only a
          // property setter creates one, through SetValue. Untouched settings are left out even
          // though TryGetValue would report their defaults. The value is read again through the
          // indexer and converted with the invariant culture, so a bool comes out as 'True' or
          // 'False'. Example: after ProxyPort = "8080", the pair 'proxy port' and '8080' is
          // appended; on a fresh builder nothing is appended for it.
          if (ShouldSerialize(lowerKwd) && TryGetValue(lowerKwd, out value))
            connectionString.AppendKeyValue(lowerKwd, this[lowerKwd] == null ? null : Convert.ToString(this[lowerKwd], CultureInfo.InvariantCulture));
        }
        // Extra keywords never reach the base dictionary, because TrySetValue keeps them only in
        // UndocumentedProperties. This second pass is therefore the only way they reach the
        // output. They follow the documented ones, in the order of the extra list, and names never
        // assigned are skipped.
        foreach (string kwd in ProviderUndocumentedPropertyList) {
          string lowerKwd = kwd.ToLowerInvariant();
          if (UndocumentedProperties.ContainsKey(lowerKwd)) {
            connectionString.AppendKeyValue(lowerKwd, UndocumentedProperties[lowerKwd]);
          }
        }
        return connectionString.ToConnectionString();
      }
      set {
        // Null or empty text goes straight to the base setter, which resets the builder; parsing
        // is skipped because there are no pairs to read.
        if (string.IsNullOrEmpty(value)) {
          base.ConnectionString = value;
          return;
        }
        // Non-empty text is read pair by pair until ReadNextPair returns null, and each key and
        // value is copied unchanged into a fresh writer of the same kind the getter uses.
        ConnectionStringParser connstring = new ConnectionStringParser(value);
        ConnectionStringPair keyRecord = null;
        ConnectionStringWriter sb = new ConnectionStringWriter();
        while ((keyRecord = connstring.ReadNextPair()) != null) {
          sb.AppendKeyValue(keyRecord.Key, keyRecord.Value);
        }
        // The rewritten text is handed to the base setter, which clears the builder and applies
        // each pair through this class's indexer. Every keyword therefore lands in TrySetValue:
        // unknown names are rejected, bool settings are converted, and extra keywords go into
        // UndocumentedProperties.
        base.ConnectionString = sb.ToConnectionString();
      }
    }

    /// <summary>
    /// Every documented property has the same shape. DisplayName and the key passed to SetValue
    /// equal the matching entry in Keys, DefaultValue equals the literal in Clear and Remove, and
    /// the setter updates the field and then the base dictionary. If a SetValue key and its Keys
    /// entry ever differed, ShouldSerialize would not find the entry and the setting would drop out
    /// of ConnectionString.
    /// </summary>
    [DisplayName("Auto Cache")]
    [Label("Caching")]
    [Named("SELECT クエリの結果を、 CacheLocation 、または&rpCacheConnection と CacheProvider の両方で指定されたキャッシュデータベースに自動的にキャッシュします。")]
    [DefaultValue(false)]
    [RefreshProperties(RefreshProperties.All)]
    public bool AutoCache {
      get { return _AutoCache; }
      // Assigning the property, even to its default false, creates a base entry, so the keyword is
      // written out from then on; SetValue stores the bool as the string 'True' or 'False'.
      set {  _AutoCache = value; SetValue("Auto Cache", value); }
    }
    [DisplayName("Cache Connection")]
    [Label("Caching")]
    [Named("キャッシュデータベースの接続文字列。このプロパティは、常に CacheProvider と一緒に使用します。両プロパティを設定すると、データをキャッシュするための CacheLocation のバリューセットがオーバーライドされます。")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    public string CacheConnection {
      get { return _CacheConnection; }
      set {  _CacheConnection = value; SetValue("Cache Connection", value); }
    }
    /// <summary>
    /// The default keeps the %APPDATA% token as literal text; nothing in this class expands
    /// environment variables.
    /// </summary>
    [DisplayName("Cache Location")]
    [Label("Caching")]
    [Named("キャッシュデータベースへのパスとファイル名を指定します。")]
    [DefaultValue("%APPDATA%\\CData\\GMOMakeShop Data Provider")]
    [RefreshProperties(RefreshProperties.All)]
    public string CacheLocation {
      get { return _CacheLocation; }
      set {  _CacheLocation = value; SetValue("Cache Location", value); }
    }
    [DisplayName("Cache Metadata")]
    [Label("Caching")]
    [Named("このプロパティは、テーブルメタデータをファイルストアにキャッシュするかどうかを決定します。")]
    [DefaultValue(false)]
    [RefreshProperties(RefreshProperties.All)]
    public bool CacheMetadata {
      get { return _CacheMetadata; }
      set {  _CacheMetadata = value; SetValue("Cache Metadata", value); }
    }
    [DisplayName("Cache Provider")]
    [Label("Caching")]
    [Named("データのキャッシュに使用されるプロバイダーの名前。")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    public string CacheProvider {
      get { return _CacheProvider; }
      set {  _CacheProvider = value; SetValue("Cache Provider", value); }
    }
    /// <summary>
    /// Stored as text: '0' is the default written by Clear and Remove, and values such as '-5' or
    /// 'abc' are stored as given.
    /// </summary>
    [DisplayName("Connection Life Time")]
    [Label("")]
    [Named("接続の最大有効期間（秒単位）。その時間が経過すると、接続オブジェクトは削除されます。")]
    [DefaultValue("0")]
    [RefreshProperties(RefreshProperties.All)]
    public string ConnectionLifeTime {
      get { return _ConnectionLifeTime; }
      set {  _ConnectionLifeTime = value; SetValue("Connection Life Time", value); }
    }
    /// <summary>
    /// PasswordPropertyText is the standard ComponentModel marker that makes a property grid mask
    /// the value. It affects display only: the value still goes into the base dictionary and into
    /// ConnectionString as entered.
    /// </summary>
    [DisplayName("Firewall Password")]
    [Label("Firewall")]
    [Named("プロキシベースのファイアウォールへの認証に使われるパスワード。")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    [PasswordPropertyText(true)]
    public string FirewallPassword {
      get { return _FirewallPassword; }
      set {  _FirewallPassword = value; SetValue("Firewall Password", value); }
    }
    [DisplayName("Firewall Port")]
    [Label("Firewall")]
    [Named("プロキシベースのファイアウォールのTCP ポート。")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    public string FirewallPort {
      get { return _FirewallPort; }
      set {  _FirewallPort = value; SetValue("Firewall Port", value); }
    }
    [DisplayName("Firewall Server")]
    [Label("Firewall")]
    [Named("プロキシベースのファイアウォールの名前もしくはIP アドレス。")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    public string FirewallServer {
      get { return _FirewallServer; }
      set {  _FirewallServer = value; SetValue("Firewall Server", value); }
    }
    /// <summary>
    /// The CandidateValue and TypeConverter attributes carry the listed choices, but the setter
    /// does not check them, so any string, including a lower-case 'socks5', is stored as given.
    /// </summary>
    [DisplayName("Firewall Type")]
    [Label("Firewall")]
    [Named("プロキシベースのファイアウォールで使われるプロトコル。")]
    [DefaultValue("NONE")]
    [RefreshProperties(RefreshProperties.All)]
    [CandidateValue("NONE,TUNNEL,SOCKS4,SOCKS5")]
    [TypeConverter(typeof(GMOMakeShopConnectionStringBuilderConverter))]
    public string FirewallType {
      get { return _FirewallType; }
      set {  _FirewallType = value; SetValue("Firewall Type", value); }
    }
    [DisplayName("Firewall User")]
    [Label("Firewall")]
    [Named("プロキシベースのファイアウォールに認証するために使うユーザー名。")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    public string FirewallUser {
      get { return _FirewallUser; }
      set {  _FirewallUser = value; SetValue("Firewall User", value); }
    }
    [DisplayName("Location")]
    [Label("Schema")]
    [Named("テーブル、ビュー、およびストアドプロシージャを定義するスキーマファイルを格納するディレクトリへのパス。")]
    [DefaultValue("%APPDATA%\\CData\\GMOMakeShop Data Provider\\Schema")]
    [RefreshProperties(RefreshProperties.All)]
    public string Location {
      get { return _Location; }
      set {  _Location = value; SetValue("Location", value); }
    }
    [DisplayName("Logfile")]
    [Label("Logging")]
    [Named("ログファイルへのパス。")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    public string Logfile {
      get { return _Logfile; }
      set {  _Logfile = value; SetValue("Logfile", value); }
    }
    /// <summary>
    /// The size stays in its text form such as '100MB'; no unit parsing happens here.
    /// </summary>
    [DisplayName("Max Log File Size")]
    [Label("Logging")]
    [Named("ログファイルの最大バイトサイズ（例えば、10MB）を指定する文字列。サイズリミットを超えると、日付と時刻が末尾に追加された新しいログが同じフォルダ内に作成されます。")]
    [DefaultValue("100MB")]
    [RefreshProperties(RefreshProperties.All)]
    public string MaxLogFileSize {
      get { return _MaxLogFileSize; }
      set {  _MaxLogFileSize = value; SetValue("Max Log File Size", value); }
    }
    /// <summary>
    /// '-1' is the default written by Clear and Remove; the builder keeps it as text and does not
    /// interpret it.
    /// </summary>
    [DisplayName("Max Rows")]
    [Label("")]
    [Named("クエリで集計またはグループ化を使用しない場合に返される行数を制限します。これにより、設計時にパフォーマンスの問題を回避できます。")]
    [DefaultValue("-1")]
    [RefreshProperties(RefreshProperties.All)]
    public string MaxRows {
      get { return _MaxRows; }
      set {  _MaxRows = value; SetValue("Max Rows", value); }
    }
    /// <summary>
    /// The class-level DefaultProperty attribute names this property. Like the other codes in the
    /// Authentication group, it defaults to the empty string.
    /// </summary>
    [DisplayName("Member Authentication Code")]
    [Label("Authentication")]
    [Named("Authentication code you get from your GMOMakeShop store account to access the MemberAuthenticationConfirm stored procedure.")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    public string MemberAuthenticationCode {
      get { return _MemberAuthenticationCode; }
      set {  _MemberAuthenticationCode = value; SetValue("Member Authentication Code", value); }
    }
    [DisplayName("Members Access Code")]
    [Label("Authentication")]
    [Named("Access code you get from your GMOMakeShop store account to access the Members API.")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    [MyBrowsable]
    public string MembersAccessCode {
      get { return _MembersAccessCode; }
      set {  _MembersAccessCode = value; SetValue("Members Access Code", value); }
    }
    [DisplayName("Offline")]
    [Label("Caching")]
    [Named("オフラインモードを使用して、ライブソースではなくキャッシュからデータを取得します。")]
    [DefaultValue(false)]
    [RefreshProperties(RefreshProperties.All)]
    public bool Offline {
      get { return _Offline; }
      set {  _Offline = value; SetValue("Offline", value); }
    }
    [DisplayName("Orders Access Code")]
    [Label("Authentication")]
    [Named("Access code you get from your GMOMakeShop store account to access the Orders API.")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    [MyBrowsable]
    public string OrdersAccessCode {
      get { return _OrdersAccessCode; }
      set {  _OrdersAccessCode = value; SetValue("Orders Access Code", value); }
    }
    /// <summary>
    /// Other holds a single free-text value; this class does not split or parse its contents.
    /// </summary>
    [DisplayName("Other")]
    [Label("")]
    [Named("これらの隠しプロパティは特定のユースケースでのみ使用されます。")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    public string Other {
      get { return _Other; }
      set {  _Other = value; SetValue("Other", value); }
    }
    /// <summary>
    /// Masked in a property grid by PasswordPropertyText, but like every setting it is kept as
    /// plain text in both the field and the base dictionary.
    /// </summary>
    [DisplayName("Password")]
    [Label("Authentication")]
    [Named("Password of the currently authenticated user.")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    [PasswordPropertyText(true)]
    public string Password {
      get { return _Password; }
      set {  _Password = value; SetValue("Password", value); }
    }
    [DisplayName("Pool Idle Timeout")]
    [Label("")]
    [Named("接続が閉じられる前に許容されたアイドル時間。")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    public string PoolIdleTimeout {
      get { return _PoolIdleTimeout; }
      set {  _PoolIdleTimeout = value; SetValue("Pool Idle Timeout", value); }
    }
    /// <summary>
    /// The pool sizes are separate strings, '100' and '1' by default. This builder stores each
    /// independently and checks no relation between them or against UseConnectionPooling.
    /// </summary>
    [DisplayName("Pool Max Size")]
    [Label("")]
    [Named("プールの最大接続数。")]
    [DefaultValue("100")]
    [RefreshProperties(RefreshProperties.All)]
    public string PoolMaxSize {
      get { return _PoolMaxSize; }
      set {  _PoolMaxSize = value; SetValue("Pool Max Size", value); }
    }
    [DisplayName("Pool Min Size")]
    [Label("")]
    [Named("プール内の最小接続数。")]
    [DefaultValue("1")]
    [RefreshProperties(RefreshProperties.All)]
    public string PoolMinSize {
      get { return _PoolMinSize; }
      set {  _PoolMinSize = value; SetValue("Pool Min Size", value); }
    }
    [DisplayName("Pool Wait Time")]
    [Label("")]
    [Named("使用可能な接続を待機する最大秒数。")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    public string PoolWaitTime {
      get { return _PoolWaitTime; }
      set {  _PoolWaitTime = value; SetValue("Pool Wait Time", value); }
    }
    [DisplayName("Products Access Code")]
    [Label("Authentication")]
    [Named("Access code you get from your GMOMakeShop store account to access the Products API.")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    [MyBrowsable]
    public string ProductsAccessCode {
      get { return _ProductsAccessCode; }
      set {  _ProductsAccessCode = value; SetValue("Products Access Code", value); }
    }
    /// <summary>
    /// The default 'BASIC' must match the literal in Clear and Remove; the candidate list is not
    /// enforced by the setter.
    /// </summary>
    [DisplayName("Proxy Auth Scheme")]
    [Label("Proxy")]
    [Named("ProxyServer プロキシへの認証で使われる認証タイプ。")]
    [DefaultValue("BASIC")]
    [RefreshProperties(RefreshProperties.All)]
    [CandidateValue("BASIC,DIGEST,NONE,NEGOTIATE,NTLM,PROPRIETARY")]
    [TypeConverter(typeof(GMOMakeShopConnectionStringBuilderConverter))]
    public string ProxyAuthScheme {
      get { return _ProxyAuthScheme; }
      set {  _ProxyAuthScheme = value; SetValue("Proxy Auth Scheme", value); }
    }
    /// <summary>
    /// One of two bool settings whose default is true, so Clear and Remove set it back to true
    /// rather than false. Assigning false still creates a base entry and writes 'False' out.
    /// </summary>
    [DisplayName("Proxy Auto Detect")]
    [Label("Proxy")]
    [Named("これは、システムプロキシ設定を使用するかどうかを示します。カスタムプロキシ設定を使用するには、ProxyAutoDetect をFALSE に設定します。これは他のプロキシ設定より優先されます。")]
    [DefaultValue(true)]
    [RefreshProperties(RefreshProperties.All)]
    public bool ProxyAutoDetect {
      get { return _ProxyAutoDetect; }
      set {  _ProxyAutoDetect = value; SetValue("Proxy Auto Detect", value); }
    }
    [DisplayName("Proxy Exceptions")]
    [Label("Proxy")]
    [Named("ProxyServer 経由での接続が免除されるホストまたはIP のセミコロン区切りのリスト。")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    public string ProxyExceptions {
      get { return _ProxyExceptions; }
      set {  _ProxyExceptions = value; SetValue("Proxy Exceptions", value); }
    }
    [DisplayName("Proxy Password")]
    [Label("Proxy")]
    [Named("ProxyServer プロキシへの認証に使われるパスワード。")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    [PasswordPropertyText(true)]
    public string ProxyPassword {
      get { return _ProxyPassword; }
      set {  _ProxyPassword = value; SetValue("Proxy Password", value); }
    }
    /// <summary>
    /// The port is a string, and Clear and Remove restore '80'. TrySetValue stores whatever
    /// Convert.ToString yields, so an int 8080 passed through the indexer becomes '8080'.
    /// </summary>
    [DisplayName("Proxy Port")]
    [Label("Proxy")]
    [Named("ProxyServer プロキシが起動しているTCP ポート。")]
    [DefaultValue("80")]
    [RefreshProperties(RefreshProperties.All)]
    public string ProxyPort {
      get { return _ProxyPort; }
      set {  _ProxyPort = value; SetValue("Proxy Port", value); }
    }
    [DisplayName("Proxy Server")]
    [Label("Proxy")]
    [Named("HTTP トラフィックをルートするためのプロキシのホストネームもしくはIP アドレス。")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    public string ProxyServer {
      get { return _ProxyServer; }
      set {  _ProxyServer = value; SetValue("Proxy Server", value); }
    }
    [DisplayName("Proxy SSL Type")]
    [Label("Proxy")]
    [Named("ProxyServer プロキシへの接続時に使用するSSL タイプ。")]
    [DefaultValue("AUTO")]
    [RefreshProperties(RefreshProperties.All)]
    [CandidateValue("AUTO,ALWAYS,NEVER,TUNNEL")]
    [TypeConverter(typeof(GMOMakeShopConnectionStringBuilderConverter))]
    public string ProxySSLType {
      get { return _ProxySSLType; }
      set {  _ProxySSLType = value; SetValue("Proxy SSL Type", value); }
    }
    [DisplayName("Proxy User")]
    [Label("Proxy")]
    [Named("ProxyServer プロキシへの認証に使われるユーザー名。")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    public string ProxyUser {
      get { return _ProxyUser; }
      set {  _ProxyUser = value; SetValue("Proxy User", value); }
    }
    [DisplayName("Pseudo Columns")]
    [Label("")]
    [Named("このプロパティは、テーブルのカラムとして疑似カラムが含まれているかどうかを示します。")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    public string PseudoColumns {
      get { return _PseudoColumns; }
      set {  _PseudoColumns = value; SetValue("Pseudo Columns", value); }
    }
    [DisplayName("Readonly")]
    [Label("")]
    [Named("このプロパティを使用して、provider からGMOMakeShop へのアクセスを読み取り専用に設定できます。")]
    [DefaultValue(false)]
    [RefreshProperties(RefreshProperties.All)]
    public bool Readonly {
      get { return _Readonly; }
      set {  _Readonly = value; SetValue("Readonly", value); }
    }
    [DisplayName("RTK")]
    [Label("")]
    [Named("ライセンス供与で使用されるランタイムキー。")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    public string RTK {
      get { return _RTK; }
      set {  _RTK = value; SetValue("RTK", value); }
    }
    [DisplayName("Shop Id")]
    [Label("Authentication")]
    [Named("Store account ID of your GMOMakeShop store.")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    [MyBrowsable]
    public string ShopId {
      get { return _ShopId; }
      set {  _ShopId = value; SetValue("Shop Id", value); }
    }
    [DisplayName("SSL Server Cert")]
    [Label("")]
    [Named("TLS/SSL を使用して接続するときに、サーバーが受け入れ可能な証明書。")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    public string SSLServerCert {
      get { return _SSLServerCert; }
      set {  _SSLServerCert = value; SetValue("SSL Server Cert", value); }
    }
    /// <summary>
    /// Defaults to true, the other true default besides ProxyAutoDetect. Clear, Remove and the
    /// DefaultValue attribute must all keep true here.
    /// </summary>
    [DisplayName("Support Enhanced SQL")]
    [Label("")]
    [Named("このプロパティは、API から直接サポートされる範囲を超えるSQL 機能の拡張は、インメモリによるクライアントサイド処理を有効にすることで可能になります。")]
    [DefaultValue(true)]
    [RefreshProperties(RefreshProperties.All)]
    public bool SupportEnhancedSQL {
      get { return _SupportEnhancedSQL; }
      set {  _SupportEnhancedSQL = value; SetValue("Support Enhanced SQL", value); }
    }
    /// <summary>
    /// A list such as 'TableA,TableB' is kept as one string; this class does not split it.
    /// </summary>
    [DisplayName("Tables")]
    [Label("Schema")]
    [Named("このプロパティは、レポートされたテーブルを使用可能なテーブルのサブセットに制限します。例えば、Tables=TableA,TableB,TableC です。")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    public string Tables {
      get { return _Tables; }
      set {  _Tables = value; SetValue("Tables", value); }
    }
    /// <summary>
    /// '60' is the default text; values are not parsed, so '0' or a negative number is stored as
    /// given.
    /// </summary>
    [DisplayName("Timeout")]
    [Label("")]
    [Named("タイムアウトエラーがスローされ、処理をキャンセルするまでの秒数。")]
    [DefaultValue("60")]
    [RefreshProperties(RefreshProperties.All)]
    public string Timeout {
      get { return _Timeout; }
      set {  _Timeout = value; SetValue("Timeout", value); }
    }
    [DisplayName("Use Connection Pooling")]
    [Label("")]
    [Named("このプロパティは、コネクションプーリングを有効にします。")]
    [DefaultValue(false)]
    [RefreshProperties(RefreshProperties.All)]
    public bool UseConnectionPooling {
      get { return _UseConnectionPooling; }
      set {  _UseConnectionPooling = value; SetValue("Use Connection Pooling", value); }
    }
    /// <summary>
    /// Verbosity is text as well, with '1' as the default; no range is checked.
    /// </summary>
    [DisplayName("Verbosity")]
    [Label("Logging")]
    [Named("ログファイルに含まれる詳細の量を決定するメッセージレベル。")]
    [DefaultValue("1")]
    [RefreshProperties(RefreshProperties.All)]
    public string Verbosity {
      get { return _Verbosity; }
      set {  _Verbosity = value; SetValue("Verbosity", value); }
    }
    [DisplayName("Views")]
    [Label("Schema")]
    [Named("レポートされたビューを使用可能なテーブルのサブセットに制限します。例えば、Views=ViewA,ViewB,ViewC です。")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    public string Views {
      get { return _Views; }
      set {  _Views = value; SetValue("Views", value); }
    }

    /// <summary>
    /// Both accessors take keywords in any case and with or without spaces, because TryGetValue and
    /// TrySetValue strip whitespace first; 'Proxy SSL Type', 'proxyssltype' and 'PROXY  SSL TYPE'
    /// address the same property.
    /// </summary>
    public override object this[string key] {
      get {
        object value = null;
        // A recognized keyword always succeeds. Bool settings come back as boxed bools and the
        // rest as strings, and an extra keyword that was never assigned comes back as null.
        if (TryGetValue(key, out value)) {
          return value;
        }
        // Unknown keywords throw the ArgumentException built by InvalidKeyword instead of
        // returning null.
        throw InvalidKeyword(key);
      }
      set {
        // A false result means the keyword is neither documented nor in the extra list. A
        // conversion error, such as Convert.ToBoolean on 'yes', surfaces as a FormatException from
        // TrySetValue before this check is reached.
        if(!TrySetValue(key, value)) {
          throw InvalidKeyword(key);
        }
      }
    }

    /// <summary>
    /// This resets the typed backing fields, the hidden-settings map and the base dictionary, so no
    /// keyword stays marked for ConnectionString. The literals here are
    /// the single source of defaults used by the getters, so they must stay in step with the
    /// DefaultValue attributes and with Remove.
    /// </summary>
    public override void Clear() {
      _AutoCache = false;
      _CacheConnection = "";
      _CacheLocation = "%APPDATA%\\CData\\GMOMakeShop Data Provider";
      _CacheMetadata = false;
      _CacheProvider = "";
      _ConnectionLifeTime = "0";
      _FirewallPassword = "";
      _FirewallPort = "";
      _FirewallServer = "";
      _FirewallType = "NONE";
      _FirewallUser = "";
      _Location = "%APPDATA%\\CData\\GMOMakeShop Data Provider\\Schema";
      _Logfile = "";
      _MaxLogFileSize = "100MB";
      _MaxRows = "-1";
      _MemberAuthenticationCode = "";
      _MembersAccessCode = "";
      _Offline = false;
      _OrdersAccessCode = "";
      _Other = "";
      _Password = "";
      _PoolIdleTimeout = "";
      _PoolMaxSize = "100";
      _PoolMinSize = "1";
      _PoolWaitTime = "";
      _ProductsAccessCode = "";
      _ProxyAuthScheme = "BASIC";
      // This true default, like SupportEnhancedSQL's below, differs from a bool field's initial
      // false, which is why the constructors depend on Clear.
      _ProxyAutoDetect = true;
      _ProxyExceptions = "";
      _ProxyPassword = "";
      _ProxyPort = "80";
      _ProxyServer = "";
      _ProxySSLType = "AUTO";
      _ProxyUser = "";
      _PseudoColumns = "";
      _Readonly = false;
      _RTK = "";
      _ShopId = "";
      _SSLServerCert = "";
      _SupportEnhancedSQL = true;
      _Tables = "";
      _Timeout = "60";
      _UseConnectionPooling = false;
      _Verbosity = "1";
      _Views = "";
      // Dropping the map instead of emptying it lets UndocumentedProperties create a fresh one on
      // next use. Extra keywords assigned before Clear are then gone from both the indexer and
      // ConnectionString.
      _undocumentedProperties = null;
      // The typed fields are reset before the base dictionary is emptied. Afterwards the getters
      // report defaults, while ShouldSerialize is false for every keyword.
      base.Clear();
    }

    /// <summary>
    /// Lists only the 45 documented display names, in the order ConnectionString writes them. Extra
    /// keywords are never included, so code enumerating Keys does not see them.
    /// </summary>
    public override ICollection Keys {
      get {
        // Built once and cached; wrapping it in a ReadOnlyCollection stops callers from changing
        // the cached list through the returned collection.
        if (_validKeyWords == null) {
          List<string> keys = new List<string>();
          keys.Add("Auto Cache");
          keys.Add("Cache Connection");
          keys.Add("Cache Location");
          keys.Add("Cache Metadata");
          keys.Add("Cache Provider");
          keys.Add("Connection Life Time");
          keys.Add("Firewall Password");
          keys.Add("Firewall Port");
          keys.Add("Firewall Server");
          keys.Add("Firewall Type");
          keys.Add("Firewall User");
          keys.Add("Location");
          keys.Add("Logfile");
          keys.Add("Max Log File Size");
          keys.Add("Max Rows");
          keys.Add("Member Authentication Code");
          keys.Add("Members Access Code");
          keys.Add("Offline");
          keys.Add("Orders Access Code");
          keys.Add("Other");
          keys.Add("Password");
          keys.Add("Pool Idle Timeout");
          keys.Add("Pool Max Size");
          keys.Add("Pool Min Size");
          keys.Add("Pool Wait Time");
          keys.Add("Products Access Code");
          keys.Add("Proxy Auth Scheme");
          keys.Add("Proxy Auto Detect");
          keys.Add("Proxy Exceptions");
          keys.Add("Proxy Password");
          keys.Add("Proxy Port");
          keys.Add("Proxy Server");
          keys.Add("Proxy SSL Type");
          keys.Add("Proxy User");
          keys.Add("Pseudo Columns");
          keys.Add("Readonly");
          keys.Add("RTK");
          keys.Add("Shop Id");
          keys.Add("SSL Server Cert");
          keys.Add("Support Enhanced SQL");
          keys.Add("Tables");
          keys.Add("Timeout");
          keys.Add("Use Connection Pooling");
          keys.Add("Verbosity");
          keys.Add("Views");
          _validKeyWords = new ReadOnlyCollection<string>(keys.ToArray());
        }
        return _validKeyWords;
      }
    }

    /// <summary>
    /// Each branch matches the key, case-insensitively, against one spaced display name and resets
    /// the field only when base.Remove reports that an entry existed. Example: after ProxyPort =
    /// "8080", Remove("proxy port") removes the base entry, sets _ProxyPort back to '80' and
    /// returns true. A second call finds no entry, leaves the field alone and, matching no later
    /// name, returns false.
    /// </summary>
    public override bool Remove(string key) {
      if (0 == _comparer.Compare(key, "Auto Cache")) {
        // Removing the base entry and then resetting the field keeps both in step: the keyword
        // leaves ConnectionString and the getter returns the default again.
        if (base.Remove(key)) {
          _AutoCache = false;
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Cache Connection")) {
        if (base.Remove(key)) {
          _CacheConnection = "";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Cache Location")) {
        if (base.Remove(key)) {
          _CacheLocation = "%APPDATA%\\CData\\GMOMakeShop Data Provider";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Cache Metadata")) {
        if (base.Remove(key)) {
          _CacheMetadata = false;
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Cache Provider")) {
        if (base.Remove(key)) {
          _CacheProvider = "";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Connection Life Time")) {
        if (base.Remove(key)) {
          _ConnectionLifeTime = "0";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Firewall Password")) {
        if (base.Remove(key)) {
          _FirewallPassword = "";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Firewall Port")) {
        if (base.Remove(key)) {
          _FirewallPort = "";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Firewall Server")) {
        if (base.Remove(key)) {
          _FirewallServer = "";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Firewall Type")) {
        if (base.Remove(key)) {
          _FirewallType = "NONE";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Firewall User")) {
        if (base.Remove(key)) {
          _FirewallUser = "";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Location")) {
        if (base.Remove(key)) {
          _Location = "%APPDATA%\\CData\\GMOMakeShop Data Provider\\Schema";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Logfile")) {
        if (base.Remove(key)) {
          _Logfile = "";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Max Log File Size")) {
        if (base.Remove(key)) {
          _MaxLogFileSize = "100MB";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Max Rows")) {
        if (base.Remove(key)) {
          _MaxRows = "-1";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Member Authentication Code")) {
        if (base.Remove(key)) {
          _MemberAuthenticationCode = "";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Members Access Code")) {
        if (base.Remove(key)) {
          _MembersAccessCode = "";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Offline")) {
        if (base.Remove(key)) {
          _Offline = false;
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Orders Access Code")) {
        if (base.Remove(key)) {
          _OrdersAccessCode = "";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Other")) {
        if (base.Remove(key)) {
          _Other = "";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Password")) {
        if (base.Remove(key)) {
          _Password = "";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Pool Idle Timeout")) {
        if (base.Remove(key)) {
          _PoolIdleTimeout = "";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Pool Max Size")) {
        if (base.Remove(key)) {
          _PoolMaxSize = "100";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Pool Min Size")) {
        if (base.Remove(key)) {
          _PoolMinSize = "1";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Pool Wait Time")) {
        if (base.Remove(key)) {
          _PoolWaitTime = "";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Products Access Code")) {
        if (base.Remove(key)) {
          _ProductsAccessCode = "";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Proxy Auth Scheme")) {
        if (base.Remove(key)) {
          _ProxyAuthScheme = "BASIC";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Proxy Auto Detect")) {
        if (base.Remove(key)) {
          _ProxyAutoDetect = true;
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Proxy Exceptions")) {
        if (base.Remove(key)) {
          _ProxyExceptions = "";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Proxy Password")) {
        if (base.Remove(key)) {
          _ProxyPassword = "";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Proxy Port")) {
        if (base.Remove(key)) {
          _ProxyPort = "80";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Proxy Server")) {
        if (base.Remove(key)) {
          _ProxyServer = "";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Proxy SSL Type")) {
        if (base.Remove(key)) {
          _ProxySSLType = "AUTO";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Proxy User")) {
        if (base.Remove(key)) {
          _ProxyUser = "";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Pseudo Columns")) {
        if (base.Remove(key)) {
          _PseudoColumns = "";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Readonly")) {
        if (base.Remove(key)) {
          _Readonly = false;
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "RTK")) {
        if (base.Remove(key)) {
          _RTK = "";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Shop Id")) {
        if (base.Remove(key)) {
          _ShopId = "";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "SSL Server Cert")) {
        if (base.Remove(key)) {
          _SSLServerCert = "";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Support Enhanced SQL")) {
        if (base.Remove(key)) {
          _SupportEnhancedSQL = true;
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Tables")) {
        if (base.Remove(key)) {
          _Tables = "";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Timeout")) {
        if (base.Remove(key)) {
          _Timeout = "60";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Use Connection Pooling")) {
        if (base.Remove(key)) {
          _UseConnectionPooling = false;
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Verbosity")) {
        if (base.Remove(key)) {
          _Verbosity = "1";
          return true;
        }
      }
      if (0 == _comparer.Compare(key, "Views")) {
        if (base.Remove(key)) {
          _Views = "";
          return true;
        }
      }
      // Reached for keywords that are not documented display names, including extra keywords, and
      // for documented ones without a base entry; nothing is changed in these cases.
      return false;
    }

    /// <summary>
    /// Reports whether a keyword is recognized, not whether it was set. A documented name in its
    /// run-together or spaced form returns true even on a fresh builder, e.g.
    /// ContainsKey("proxyport") and ContainsKey("Proxy Port"). Matching is case-insensitive, but
    /// unlike TryGetValue, whitespace is not stripped, so 'Proxy  Port' with two spaces matches
    /// neither form.
    /// </summary>
    public override bool ContainsKey(string keyword) {
      if (0 == _comparer.Compare(keyword, "AutoCache") || 0 == _comparer.Compare(keyword, "Auto Cache")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "CacheConnection") || 0 == _comparer.Compare(keyword, "Cache Connection")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "CacheLocation") || 0 == _comparer.Compare(keyword, "Cache Location")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "CacheMetadata") || 0 == _comparer.Compare(keyword, "Cache Metadata")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "CacheProvider") || 0 == _comparer.Compare(keyword, "Cache Provider")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "ConnectionLifeTime") || 0 == _comparer.Compare(keyword, "Connection Life Time")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "FirewallPassword") || 0 == _comparer.Compare(keyword, "Firewall Password")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "FirewallPort") || 0 == _comparer.Compare(keyword, "Firewall Port")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "FirewallServer") || 0 == _comparer.Compare(keyword, "Firewall Server")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "FirewallType") || 0 == _comparer.Compare(keyword, "Firewall Type")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "FirewallUser") || 0 == _comparer.Compare(keyword, "Firewall User")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "Location") || 0 == _comparer.Compare(keyword, "Location")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "Logfile") || 0 == _comparer.Compare(keyword, "Logfile")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "MaxLogFileSize") || 0 == _comparer.Compare(keyword, "Max Log File Size")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "MaxRows") || 0 == _comparer.Compare(keyword, "Max Rows")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "MemberAuthenticationCode") || 0 == _comparer.Compare(keyword, "Member Authentication Code")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "MembersAccessCode") || 0 == _comparer.Compare(keyword, "Members Access Code")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "Offline") || 0 == _comparer.Compare(keyword, "Offline")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "OrdersAccessCode") || 0 == _comparer.Compare(keyword, "Orders Access Code")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "Other") || 0 == _comparer.Compare(keyword, "Other")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "Password") || 0 == _comparer.Compare(keyword, "Password")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "PoolIdleTimeout") || 0 == _comparer.Compare(keyword, "Pool Idle Timeout")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "PoolMaxSize") || 0 == _comparer.Compare(keyword, "Pool Max Size")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "PoolMinSize") || 0 == _comparer.Compare(keyword, "Pool Min Size")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "PoolWaitTime") || 0 == _comparer.Compare(keyword, "Pool Wait Time")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "ProductsAccessCode") || 0 == _comparer.Compare(keyword, "Products Access Code")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "ProxyAuthScheme") || 0 == _comparer.Compare(keyword, "Proxy Auth Scheme")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "ProxyAutoDetect") || 0 == _comparer.Compare(keyword, "Proxy Auto Detect")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "ProxyExceptions") || 0 == _comparer.Compare(keyword, "Proxy Exceptions")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "ProxyPassword") || 0 == _comparer.Compare(keyword, "Proxy Password")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "ProxyPort") || 0 == _comparer.Compare(keyword, "Proxy Port")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "ProxyServer") || 0 == _comparer.Compare(keyword, "Proxy Server")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "ProxySSLType") || 0 == _comparer.Compare(keyword, "Proxy SSL Type")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "ProxyUser") || 0 == _comparer.Compare(keyword, "Proxy User")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "PseudoColumns") || 0 == _comparer.Compare(keyword, "Pseudo Columns")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "Readonly") || 0 == _comparer.Compare(keyword, "Readonly")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "RTK") || 0 == _comparer.Compare(keyword, "RTK")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "ShopId") || 0 == _comparer.Compare(keyword, "Shop Id")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "SSLServerCert") || 0 == _comparer.Compare(keyword, "SSL Server Cert")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "SupportEnhancedSQL") || 0 == _comparer.Compare(keyword, "Support Enhanced SQL")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "Tables") || 0 == _comparer.Compare(keyword, "Tables")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "Timeout") || 0 == _comparer.Compare(keyword, "Timeout")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "UseConnectionPooling") || 0 == _comparer.Compare(keyword, "Use Connection Pooling")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "Verbosity") || 0 == _comparer.Compare(keyword, "Verbosity")) {
        return true;
      }
      if (0 == _comparer.Compare(keyword, "Views") || 0 == _comparer.Compare(keyword, "Views")) {
        return true;
      }
      // Any other keyword is answered by the base dictionary, which holds only documented display
      // names written by SetValue; extra keywords live in UndocumentedProperties instead.
      return base.ContainsKey(keyword);
    }

    /// <summary>
    /// Only builds the exception, whose message names the rejected keyword; callers such as the
    /// indexer throw it, so the stack trace starts at the caller.
    /// </summary>
    private Exception InvalidKeyword(string keyword) {
      return new ArgumentException(ErrorFactory2.Format("Keyword not supported: '{0}'", new object[] { keyword }));
    }

    /// <summary>
    /// Writes the string form into the base dictionary under the exact display name, and this entry
    /// is what ShouldSerialize checks. The base indexer is called directly, so the override above
    /// and TrySetValue are not re-entered. Convert.ToString gives 'True' or 'False' for bools, and
    /// a null value is passed on as null.
    /// </summary>
    private void SetValue(string key, object value) {
      base[key] = (value == null) ? null : Convert.ToString(value);
    }

    /// <summary>
    /// Shared by all instances, it removes every run of whitespace, so 'Max Log  File Size' becomes
    /// 'MaxLogFileSize'. A Regex object may be used from several threads for matching.
    /// </summary>
    static Regex regex = new Regex(@"\s+");
    /// <summary>
    /// Maps a keyword to the current value of its typed property, so it reports defaults even for
    /// settings never assigned and never reads the base dictionary. Documented names are tried
    /// first, then the extra list. It returns false, leaving value null, only when neither knows
    /// the key.
    /// </summary>
    public override bool TryGetValue(string key, out object value) {
      // Whitespace is removed before comparing, so display names and property names both match. A
      // null key makes Regex.Replace throw ArgumentNullException rather than return false.
      key = regex.Replace(key, string.Empty);
      value = null;
      if (0 == _comparer.Compare(key, "autocache")) {
        // Bool settings are returned boxed, so indexer callers get a bool for these keywords and a
        // string for the others.
        value = AutoCache;
        return true;
      }
      if (0 == _comparer.Compare(key, "cacheconnection")) {
        value = CacheConnection;
        return true;
      }
      if (0 == _comparer.Compare(key, "cachelocation")) {
        value = CacheLocation;
        return true;
      }
      if (0 == _comparer.Compare(key, "cachemetadata")) {
        value = CacheMetadata;
        return true;
      }
      if (0 == _comparer.Compare(key, "cacheprovider")) {
        value = CacheProvider;
        return true;
      }
      if (0 == _comparer.Compare(key, "connectionlifetime")) {
        value = ConnectionLifeTime;
        return true;
      }
      if (0 == _comparer.Compare(key, "firewallpassword")) {
        value = FirewallPassword;
        return true;
      }
      if (0 == _comparer.Compare(key, "firewallport")) {
        value = FirewallPort;
        return true;
      }
      if (0 == _comparer.Compare(key, "firewallserver")) {
        value = FirewallServer;
        return true;
      }
      if (0 == _comparer.Compare(key, "firewalltype")) {
        value = FirewallType;
        return true;
      }
      if (0 == _comparer.Compare(key, "firewalluser")) {
        value = FirewallUser;
        return true;
      }
      if (0 == _comparer.Compare(key, "location")) {
        value = Location;
        return true;
      }
      if (0 == _comparer.Compare(key, "logfile")) {
        value = Logfile;
        return true;
      }
      if (0 == _comparer.Compare(key, "maxlogfilesize")) {
        value = MaxLogFileSize;
        return true;
      }
      if (0 == _comparer.Compare(key, "maxrows")) {
        value = MaxRows;
        return true;
      }
      if (0 == _comparer.Compare(key, "memberauthenticationcode")) {
        value = MemberAuthenticationCode;
        return true;
      }
      if (0 == _comparer.Compare(key, "membersaccesscode")) {
        value = MembersAccessCode;
        return true;
      }
      if (0 == _comparer.Compare(key, "offline")) {
        value = Offline;
        return true;
      }
      if (0 == _comparer.Compare(key, "ordersaccesscode")) {
        value = OrdersAccessCode;
        return true;
      }
      if (0 == _comparer.Compare(key, "other")) {
        value = Other;
        return true;
      }
      if (0 == _comparer.Compare(key, "password")) {
        value = Password;
        return true;
      }
      if (0 == _comparer.Compare(key, "poolidletimeout")) {
        value = PoolIdleTimeout;
        return true;
      }
      if (0 == _comparer.Compare(key, "poolmaxsize")) {
        value = PoolMaxSize;
        return true;
      }
      if (0 == _comparer.Compare(key, "poolminsize")) {
        value = PoolMinSize;
        return true;
      }
      if (0 == _comparer.Compare(key, "poolwaittime")) {
        value = PoolWaitTime;
        return true;
      }
      if (0 == _comparer.Compare(key, "productsaccesscode")) {
        value = ProductsAccessCode;
        return true;
      }
      if (0 == _comparer.Compare(key, "proxyauthscheme")) {
        value = ProxyAuthScheme;
        return true;
      }
      if (0 == _comparer.Compare(key, "proxyautodetect")) {
        value = ProxyAutoDetect;
        return true;
      }
      if (0 == _comparer.Compare(key, "proxyexceptions")) {
        value = ProxyExceptions;
        return true;
      }
      if (0 == _comparer.Compare(key, "proxypassword")) {
        value = ProxyPassword;
        return true;
      }
      if (0 == _comparer.Compare(key, "proxyport")) {
        value = ProxyPort;
        return true;
      }
      if (0 == _comparer.Compare(key, "proxyserver")) {
        value = ProxyServer;
        return true;
      }
      if (0 == _comparer.Compare(key, "proxyssltype")) {
        value = ProxySSLType;
        return true;
      }
      if (0 == _comparer.Compare(key, "proxyuser")) {
        value = ProxyUser;
        return true;
      }
      if (0 == _comparer.Compare(key, "pseudocolumns")) {
        value = PseudoColumns;
        return true;
      }
      if (0 == _comparer.Compare(key, "readonly")) {
        value = Readonly;
        return true;
      }
      if (0 == _comparer.Compare(key, "rtk")) {
        value = RTK;
        return true;
      }
      if (0 == _comparer.Compare(key, "shopid")) {
        value = ShopId;
        return true;
      }
      if (0 == _comparer.Compare(key, "sslservercert")) {
        value = SSLServerCert;
        return true;
      }
      if (0 == _comparer.Compare(key, "supportenhancedsql")) {
        value = SupportEnhancedSQL;
        return true;
      }
      if (0 == _comparer.Compare(key, "tables")) {
        value = Tables;
        return true;
      }
      if (0 == _comparer.Compare(key, "timeout")) {
        value = Timeout;
        return true;
      }
      if (0 == _comparer.Compare(key, "useconnectionpooling")) {
        value = UseConnectionPooling;
        return true;
      }
      if (0 == _comparer.Compare(key, "verbosity")) {
        value = Verbosity;
        return true;
      }
      if (0 == _comparer.Compare(key, "views")) {
        value = Views;
        return true;
      }
      // List.Contains compares ordinally and with case, and the list is all lower case, so only a
      // lower-case key reaches this branch. Example: 'connect timeout' becomes 'connecttimeout'
      // and matches, while 'ConnectTimeout' does not, and the method then returns false.
      if (ProviderUndocumentedPropertyList.Contains(key)) {
        // A listed keyword counts as found even when it was never assigned; its value is then
        // null, which the indexer returns instead of throwing.
        if (UndocumentedProperties.ContainsKey(key)) {
          value = UndocumentedProperties[key];
        }
        else {
          value = null;
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Created on first access, so a builder with no extra keywords never allocates it. The
    /// dictionary uses the default case-sensitive comparer, and every key TrySetValue stores is a
    /// lower-case entry of the extra list, so lookups must use that exact form, as the
    /// ConnectionString getter does by lower-casing first.
    /// </summary>
    internal Dictionary<string, string> UndocumentedProperties {
      get {
        if (_undocumentedProperties == null) {
          _undocumentedProperties = new Dictionary<string, string>();
        }
        return _undocumentedProperties;
      }
    }

    /// <summary>
    /// Built lazily from GetDefaultUndocumentedPropertyList, giving each builder its own list.
    /// </summary>
    private List<string> ProviderUndocumentedPropertyList {
      get {
        if (_providerUndocumentedPropertyList == null) {
          _providerUndocumentedPropertyList = GetDefaultUndocumentedPropertyList();
        }
        return _providerUndocumentedPropertyList;
      }
    }
    /// <summary>
    /// Returns a new list on each call, so changing one builder's list cannot affect another.
    /// Entries are lower case with no spaces, the form TryGetValue and TrySetValue compare against
    /// after stripping whitespace, and their order is the order extra keywords appear in
    /// ConnectionString.
    /// </summary>
    private static List<string> GetDefaultUndocumentedPropertyList() {
      return new List<string>(new string[] {
        "allowreadonlycolumnsinupdate","batchsize","booleanasbit","cachecommandtimeout","cachedriver","cacheoptions","cachestatusconnection","cachestatusprovider","cachetransactionsize","callbackurl","charset","checkpromptmode","class","clientculture","connectonopen","connecttimeout","contentbidiformatstr","convertdatetimetogmt","culture","defaultcolumnsize","defaultdecimalprecision","defaultdecimalscale","defaultdomain","defaulttimestampscale","directquerylimit","disabletelemetry","driver","emptydatevalue","enableforeignkeydetection","enableloosecriteriaevaluation","enablemultipesyncs","enablepowerbicriteriamodifier","encalgo","enciv","enckey","enckeylen","excludeembeddedschemas","executestoredprocforschema","hideconnectionstringinlog","ignoretypeerrors","ignoretypes","includedualtable","includesynonyms","jar","jdbcdriverclassname","jdbcurl","limitkeysize","logprefix","maptoint","maptolongvarchar","maptowvarchar","maximumcolumnsize","maxkeycolumnsize","maxprecision","maxthreads","metadatabidiformatstr","minimumdatetime","oauthtokenleasetime","odadriverclass","odajndiname","odapassword","odapropertyconfigid","odaurl","odauser","oemkey","preferreddateformats","preloaddatalocation","prompt","querycache","remarksreporting","replaceinvaliddateswithnull","replaceinvalidtypeswithnull","replicateignoredeletederrors","replicateinterval","replicatestartdate","returncatalog","returnschema","returnviewsastables","schemacacheduration","selectmethod","setbigstringtryclob","sslcert","supportaccesslinkedmode","throwskeynotfound","transactionasbatch","uppercaseidentifiers","url","usecacheinaccesslinkedmode","user","username","validatestoredprocedureparameters"});
    }
    /// <summary>
    /// Mirrors TryGetValue for writes. It strips whitespace, finds the documented property by
    /// case-insensitive name and assigns through the property setter, so the field and the base
    /// entry are updated together. Extra keywords go to UndocumentedProperties only. It returns
    /// false, changing nothing, when the name is unknown.
    /// </summary>
    private bool TrySetValue(string key, object value) {
      // Uses the same whitespace removal as TryGetValue, so any keyword form accepted for reading
      // is accepted for writing.
      key = regex.Replace(key, string.Empty);
      if (0 == _comparer.Compare(key, "autocache")) {
        // Convert.ToBoolean accepts a bool, a number (non-zero is true) or the strings 'True' and
        // 'False' in any case. Other text, such as 'yes' or '1', throws FormatException, and null
        // yields false.
        AutoCache = Convert.ToBoolean(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "cacheconnection")) {
        // Convert.ToString turns a null value into the empty string, so assigning null through the
        // indexer stores '' and still creates a base entry. Numbers are formatted with the current
        // culture.
        CacheConnection = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "cachelocation")) {
        CacheLocation = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "cachemetadata")) {
        CacheMetadata = Convert.ToBoolean(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "cacheprovider")) {
        CacheProvider = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "connectionlifetime")) {
        ConnectionLifeTime = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "firewallpassword")) {
        FirewallPassword = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "firewallport")) {
        FirewallPort = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "firewallserver")) {
        FirewallServer = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "firewalltype")) {
        FirewallType = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "firewalluser")) {
        FirewallUser = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "location")) {
        Location = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "logfile")) {
        Logfile = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "maxlogfilesize")) {
        MaxLogFileSize = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "maxrows")) {
        MaxRows = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "memberauthenticationcode")) {
        MemberAuthenticationCode = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "membersaccesscode")) {
        MembersAccessCode = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "offline")) {
        Offline = Convert.ToBoolean(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "ordersaccesscode")) {
        OrdersAccessCode = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "other")) {
        Other = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "password")) {
        Password = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "poolidletimeout")) {
        PoolIdleTimeout = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "poolmaxsize")) {
        PoolMaxSize = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "poolminsize")) {
        PoolMinSize = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "poolwaittime")) {
        PoolWaitTime = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "productsaccesscode")) {
        ProductsAccessCode = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "proxyauthscheme")) {
        ProxyAuthScheme = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "proxyautodetect")) {
        ProxyAutoDetect = Convert.ToBoolean(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "proxyexceptions")) {
        ProxyExceptions = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "proxypassword")) {
        ProxyPassword = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "proxyport")) {
        ProxyPort = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "proxyserver")) {
        ProxyServer = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "proxyssltype")) {
        ProxySSLType = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "proxyuser")) {
        ProxyUser = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "pseudocolumns")) {
        PseudoColumns = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "readonly")) {
        Readonly = Convert.ToBoolean(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "rtk")) {
        RTK = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "shopid")) {
        ShopId = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "sslservercert")) {
        SSLServerCert = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "supportenhancedsql")) {
        SupportEnhancedSQL = Convert.ToBoolean(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "tables")) {
        Tables = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "timeout")) {
        Timeout = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "useconnectionpooling")) {
        UseConnectionPooling = Convert.ToBoolean(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "verbosity")) {
        Verbosity = Convert.ToString(value);
        return true;
      }
      if (0 == _comparer.Compare(key, "views")) {
        Views = Convert.ToString(value);
        return true;
      }
      // An extra keyword is stored in UndocumentedProperties only, never in the base dictionary,
      // so ShouldSerialize ignores it and only the second loop of the ConnectionString getter
      // writes it out. Example: this["batch size"] = 500 stores '500' under 'batchsize'.
      if (ProviderUndocumentedPropertyList.Contains(key)) {
        // A second assignment to the same keyword overwrites the stored value here instead of
        // reaching Add, which would throw on the duplicate key.
        if (UndocumentedProperties.ContainsKey(key)) {
          UndocumentedProperties[key] = Convert.ToString(value);
        }
        else {
          UndocumentedProperties.Add(key, Convert.ToString(value));
        }
        return true;
      }
      // A false result here makes the indexer throw the keyword-not-supported ArgumentException;
      // nothing was changed.
      return false;
    }
  }
}
