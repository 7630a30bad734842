/*
 * Builds and reads provider connection strings by keeping every documented setting in a typed
 * backing field and mirroring each assignment into the base DbConnectionStringBuilder store.
 * Keywords may arrive spaced, compact or in any casing: TryGetValue and TrySetValue strip all
 * whitespace and compare case-insensitively, then dispatch to the matching property, whose setter
 * updates the field and calls SetValue. A second tier of lowercase extra names is accepted only by
 * exact match and kept in a lazily created dictionary instead of fields. The ConnectionString
 * getter walks Keys in order and then the extra names. Adding a setting means touching its field,
 * property, Clear, Keys, Remove, ContainsKey, TryGetValue and TrySetValue together.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Collections;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using App.ConnectionSettings;
namespace System.Data.CData.DrabeDex {
/// <summary>
/// The class-level TypeConverter and DefaultProperty serve design-time tools such as a property
/// grid; DefaultProperty makes MemberAuthenticationCode the entry selected first there.
/// </summary>
[TypeConverter(typeof(GMOMakeShopConnectionStringBuilderPropertySorter))]
[DefaultProperty("MemberAuthenticationCode")]
  public class GMOMakeShopConnectionStringBuilder : DbConnectionStringBuilder {
    /// <summary>
    /// Delegates with an empty string, so the chained constructor runs Clear and then takes the
    /// IsNullOrEmpty branch of the ConnectionString setter.
    /// </summary>
    public GMOMakeShopConnectionStringBuilder() : this("") {}
    /// <summary>
    /// Backing fields hold the typed current values that TryGetValue returns. Flags stay bool,
    /// while numeric-looking settings such as timeouts, ports and pool sizes are raw strings with
    /// no parsing or range check. None has an initializer, so their starting values come only from
    /// Clear, which every constructor path runs.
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
    /// Cache for Keys, built on the first read and reused afterwards; null means it has not been
    /// built yet.
    /// </summary>
    ReadOnlyCollection<string> _validKeyWords = null;
    /// <summary>
    /// Every keyword comparison in Remove, ContainsKey, TryGetValue and TrySetValue goes through
    /// this ordinal, case-insensitive comparer, so "PROXYPORT" and "proxyport" select the same
    /// branch. The extra-name lookups do not use it.
    /// </summary>
    StringComparer _comparer = StringComparer.OrdinalIgnoreCase;

    /// <summary>
    /// Loads defaults, then applies connString through this class's own ConnectionString setter
    /// rather than the base one, so the text passes through the reader/writer pair first.
    /// </summary>
    public GMOMakeShopConnectionStringBuilder(string connString) {
      // Clear must come first because the fields have no initializers; without it, every setting
      // the string omits would stay false or null instead of taking its DefaultValue.
      Clear();
      ConnectionString = connString;
    }

    /// <summary>
    /// Declared without override, so this property hides the base ConnectionString: only code
    /// holding this exact type gets the rebuilt text below, while a DbConnectionStringBuilder
    /// reference reaches the base property.
    /// </summary>
    public string ConnectionString {
      get {
        ConnectionStringWriter writer = new ConnectionStringWriter();

        // Output order follows Keys, so named settings are always written in that list's sequence,
        // before any extra names.
        foreach (object key in Keys) {
          // Keys holds display names such as "Max Log File Size"; lowercasing gives "max log file
          // size", which is the name written out and, once TryGetValue strips its spaces, the
          // lookup key "maxlogfilesize".
          string keyName = ((string)key).ToLowerInvariant();
        // ShouldSerialize is the base builder's check and is not overridden here; SetValue, called
        // by every property setter, is what places a named key in the base store that this check
        // consults.
        if (ShouldSerialize(keyName)) {
          // For every name in Keys this succeeds, because each display name with its spaces
          // removed equals one of the compact names TryGetValue tests.
          if (TryGetValue(keyName, out object keyValue) ) {
            // The invariant culture fixes the text, e.g. a bool becomes "True" or "False"; a null
            // property value is handed to the writer as null. Each this[keyName] read repeats the
            // TryGetValue lookup.
            writer.Append(keyName, this[keyName] == null ? null : Convert.ToString(this[keyName], CultureInfo.InvariantCulture));
        }
        }
        }
      
        // Extra names are written after all named settings, in the fixed order of the default
        // list, and only those present in UndocumentedProperties; their values are already strings
        // and go out as stored.
        foreach (string key in ProviderUndocumentedPropertyList) {
          string keyName = key.ToLowerInvariant();
          if (UndocumentedProperties.ContainsKey(keyName)) {
            writer.Append(keyName, UndocumentedProperties[keyName]);
          }
        }
      
        string result = writer.ToConnectionString();
        return result;
      }
      set {
        // Null or empty input skips the reader and goes straight to the base setter.
        if (string.IsNullOrEmpty(value)) {
          base.ConnectionString = value;
          return;
        }
        // Non-empty text is split into pairs by ConnectionStringReader, whose Next returns null
        // once the input is used up, and each pair is re-emitted through ConnectionStringWriter.
        // The base setter therefore receives the writer's rendering of the same pairs, not the
        // caller's raw text.
        ConnectionStringReader reader = new ConnectionStringReader(value);
        ConnectionStringWriter writer = new ConnectionStringWriter();
        ConnectionStringPair pair;
        while ((pair = reader.Next()) != null) {
          writer.Append(pair.Key, pair.Value);
        }
        // Keys are appended as the reader produced them; no keyword is checked or renamed in this
        // loop.
        base.ConnectionString = writer.ToConnectionString();
      }
    }

    /// <summary>
    /// Pattern shared by every setting below: the getter returns the backing field, and the setter
    /// stores the field and then writes the same value under its display name through SetValue, so
    /// the typed field and the base store change together. The DefaultValue attribute repeats the
    /// value Clear and Remove assign, and all three must agree.
    /// </summary>
    [Category("Caching")]
    [Description("SELECT クエリの結果を、 CacheLocation 、または&rpCacheConnection と CacheProvider の両方で指定されたキャッシュデータベースに自動的にキャッシュします。")]
    [RefreshProperties(RefreshProperties.All)]
    [DisplayName("Auto Cache")]
    [DefaultValue(false)]
    public bool AutoCache {
      get {
        bool value = _AutoCache;
        return value;
      }

      set {
        _AutoCache = value;
        // The name given to SetValue must stay the same display name as the Keys entry, because
        // the ConnectionString getter asks ShouldSerialize about that name.
        SetValue("Auto Cache", value);
      }
    }

    /// <summary>
    /// RefreshProperties.All, here and on every other setting, asks a property grid to re-query all
    /// properties after this one changes.
    /// </summary>
    [DefaultValue("")]
    [Category("Caching")]
    [RefreshProperties(RefreshProperties.All)]
    [Description("キャッシュデータベースの接続文字列。このプロパティは、常に CacheProvider と一緒に使用します。両プロパティを設定すると、データをキャッシュするための CacheLocation のバリューセットがオーバーライドされます。")]
    [DisplayName("Cache Connection")]
    public string CacheConnection {
      get {
        string value = _CacheConnection;
        return value;
      }

      set {
        _CacheConnection = value;
        SetValue("Cache Connection", value);
      }
    }

    /// <summary>
    /// The default keeps the literal %APPDATA% token; nothing in this class expands environment
    /// variables, so the getter returns the unexpanded text.
    /// </summary>
    [Description("キャッシュデータベースへのパスとファイル名を指定します。")]
    [Category("Caching")]
    [DefaultValue("%APPDATA%\\CData\\GMOMakeShop Data Provider")]
    [RefreshProperties(RefreshProperties.All)]
    [DisplayName("Cache Location")]
    public string CacheLocation {
      get {
        string value = _CacheLocation;
        return value;
      }

      set {
        _CacheLocation = value;
        SetValue("Cache Location", value);
      }
    }

    [RefreshProperties(RefreshProperties.All)]
    [DefaultValue(false)]
    [DisplayName("Cache Metadata")]
    [Category("Caching")]
    [Description("このプロパティは、テーブルメタデータをファイルストアにキャッシュするかどうかを決定します。")]
    public bool CacheMetadata {
      get {
        bool value = _CacheMetadata;
        return value;
      }

      set {
        _CacheMetadata = value;
        SetValue("Cache Metadata", value);
      }
    }

    [Category("Caching")]
    [DisplayName("Cache Provider")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    [Description("データのキャッシュに使用されるプロバイダーの名前。")]
    public string CacheProvider {
      get {
        string value = _CacheProvider;
        return value;
      }

      set {
        _CacheProvider = value;
        SetValue("Cache Provider", value);
      }
    }

    /// <summary>
    /// Settings from here on often use an empty Category, and numeric ones like this are typed
    /// string: "0" is stored as text, and any string, numeric or not, is accepted.
    /// </summary>
    [RefreshProperties(RefreshProperties.All)]
    [DisplayName("Connection Life Time")]
    [Category("")]
    [Description("接続の最大有効期間（秒単位）。その時間が経過すると、接続オブジェクトは削除されます。")]
    [DefaultValue("0")]
    public string ConnectionLifeTime {
      get {
        string value = _ConnectionLifeTime;
        return value;
      }

      set {
        _ConnectionLifeTime = value;
        SetValue("Connection Life Time", value);
      }
    }

    /// <summary>
    /// PasswordPropertyText(true) only masks the value in a property grid; it does not change how
    /// the value is stored or whether the ConnectionString getter writes it.
    /// </summary>
    [DisplayName("Firewall Password")]
    [RefreshProperties(RefreshProperties.All)]
    [Category("Firewall")]
    [Description("プロキシベースのファイアウォールへの認証に使われるパスワード。")]
    [DefaultValue("")]
    [PasswordPropertyText(true)]
    public string FirewallPassword {
      get {
        string value = _FirewallPassword;
        return value;
      }

      set {
        _FirewallPassword = value;
        SetValue("Firewall Password", value);
      }
    }

    [DisplayName("Firewall Port")]
    [RefreshProperties(RefreshProperties.All)]
    [DefaultValue("")]
    [Category("Firewall")]
    [Description("プロキシベースのファイアウォールのTCP ポート。")]
    public string FirewallPort {
      get {
        string value = _FirewallPort;
        return value;
      }

      set {
        _FirewallPort = value;
        SetValue("Firewall Port", value);
      }
    }

    [Category("Firewall")]
    [RefreshProperties(RefreshProperties.All)]
    [DefaultValue("")]
    [DisplayName("Firewall Server")]
    [Description("プロキシベースのファイアウォールの名前もしくはIP アドレス。")]
    public string FirewallServer {
      get {
        string value = _FirewallServer;
        return value;
      }

      set {
        _FirewallServer = value;
        SetValue("Firewall Server", value);
      }
    }

    /// <summary>
    /// CandidateValue holds the listed values as one comma-separated string; the setter stores any
    /// string without checking it against that list, including lowercase or unlisted spellings.
    /// </summary>
    [RefreshProperties(RefreshProperties.All)]
    [DefaultValue("NONE")]
    [CandidateValue("NONE,TUNNEL,SOCKS4,SOCKS5")]
    [TypeConverter(typeof(GMOMakeShopConnectionStringBuilderConverter))]
    [DisplayName("Firewall Type")]
    [Description("プロキシベースのファイアウォールで使われるプロトコル。")]
    [Category("Firewall")]
    public string FirewallType {
      get {
        string value = _FirewallType;
        return value;
      }

      set {
        _FirewallType = value;
        SetValue("Firewall Type", value);
      }
    }

    [Category("Firewall")]
    [DisplayName("Firewall User")]
    [RefreshProperties(RefreshProperties.All)]
    [DefaultValue("")]
    [Description("プロキシベースのファイアウォールに認証するために使うユーザー名。")]
    public string FirewallUser {
      get {
        string value = _FirewallUser;
        return value;
      }

      set {
        _FirewallUser = value;
        SetValue("Firewall User", value);
      }
    }

    /// <summary>
    /// Editor attaches FolderSelector as the property grid's UITypeEditor; like CacheLocation, the
    /// default keeps %APPDATA% unexpanded.
    /// </summary>
    [Category("Schema")]
    [RefreshProperties(RefreshProperties.All)]
    [Editor(typeof(FolderSelector), typeof(System.Drawing.Design.UITypeEditor))]
    [Description("テーブル、ビュー、およびストアドプロシージャを定義するスキーマファイルを格納するディレクトリへのパス。")]
    [DisplayName("Location")]
    [DefaultValue("%APPDATA%\\CData\\GMOMakeShop Data Provider\\Schema")]
    public string Location {
      get {
        string value = _Location;
        return value;
      }

      set {
        _Location = value;
        SetValue("Location", value);
      }
    }

    /// <summary>
    /// Editor attaches FileSelector as the UITypeEditor; after Clear or Remove the value is an
    /// empty string, not null.
    /// </summary>
    [RefreshProperties(RefreshProperties.All)]
    [Editor(typeof(FileSelector), typeof(System.Drawing.Design.UITypeEditor))]
    [Description("ログファイルへのパス。")]
    [Category("Logging")]
    [DefaultValue("")]
    [DisplayName("Logfile")]
    public string Logfile {
      get {
        string value = _Logfile;
        return value;
      }

      set {
        _Logfile = value;
        SetValue("Logfile", value);
      }
    }

    /// <summary>
    /// Unlike its neighbours this setting has no DisplayName attribute, so a property grid shows
    /// the property name itself; its keyword in Keys, SetValue and Remove is still "Max Log File
    /// Size".
    /// </summary>
    [DisplayName("Max Log File Size")]
    [RefreshProperties(RefreshProperties.All)]
    [Description("ログファイルの最大バイトサイズ（例えば、10MB）を指定する文字列。サイズリミットを超えると、日付と時刻が末尾に追加された新しいログが同じフォルダ内に作成されます。")]
    [Category("Logging")]
    [DefaultValue("100MB")]
    public string MaxLogFileSize {
      get {
        string value = _MaxLogFileSize;
        return value;
      }

      set {
        _MaxLogFileSize = value;
        SetValue("Max Log File Size", value);
      }
    }

    /// <summary>
    /// "-1" is the Clear default, held as a string; nothing here parses it or treats other negative
    /// values differently.
    /// </summary>
    [Category("")]
    [DisplayName("Max Rows")]
    [RefreshProperties(RefreshProperties.All)]
    [Description("クエリで集計またはグループ化を使用しない場合に返される行数を制限します。これにより、設計時にパフォーマンスの問題を回避できます。")]
    [DefaultValue("-1")]
    public string MaxRows {
      get {
        string value = _MaxRows;
        return value;
      }

      set {
        _MaxRows = value;
        SetValue("Max Rows", value);
      }
    }

    /// <summary>
    /// Unlike MembersAccessCode, OrdersAccessCode, ProductsAccessCode and ShopId, this setting and
    /// Password carry no MyBrowsable attribute.
    /// </summary>
    [Category("Authentication")]
    [DisplayName("Member Authentication Code")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    [Description("Authentication code you get from your GMOMakeShop store account to access the MemberAuthenticationConfirm stored procedure.")]
    public string MemberAuthenticationCode {
      get {
        string value = _MemberAuthenticationCode;
        return value;
      }

      set {
        _MemberAuthenticationCode = value;
        SetValue("Member Authentication Code", value);
      }
    }

    [Category("Authentication")]
    [DisplayName("Members Access Code")]
    [MyBrowsable()]
    [DefaultValue("")]
    [Description("Access code you get from your GMOMakeShop store account to access the Members API.")]
    [RefreshProperties(RefreshProperties.All)]
    public string MembersAccessCode {
      get {
        string value = _MembersAccessCode;
        return value;
      }

      set {
        _MembersAccessCode = value;
        SetValue("Members Access Code", value);
      }
    }

    [Category("Caching")]
    [DisplayName("Offline")]
    [Description("オフラインモードを使用して、ライブソースではなくキャッシュからデータを取得します。")]
    [RefreshProperties(RefreshProperties.All)]
    [DefaultValue(false)]
    public bool Offline {
      get {
        bool value = _Offline;
        return value;
      }

      set {
        _Offline = value;
        SetValue("Offline", value);
      }
    }

    [Description("Access code you get from your GMOMakeShop store account to access the Orders API.")]
    [DisplayName("Orders Access Code")]
    [RefreshProperties(RefreshProperties.All)]
    [MyBrowsable()]
    [DefaultValue("")]
    [Category("Authentication")]
    public string OrdersAccessCode {
      get {
        string value = _OrdersAccessCode;
        return value;
      }

      set {
        _OrdersAccessCode = value;
        SetValue("Orders Access Code", value);
      }
    }

    /// <summary>
    /// Held as one plain string under the keyword "Other"; this class never splits it into separate
    /// settings.
    /// </summary>
    [DefaultValue("")]
    [DisplayName("Other")]
    [RefreshProperties(RefreshProperties.All)]
    [Category("")]
    [Description("これらの隠しプロパティは特定のユースケースでのみ使用されます。")]
    public string Other {
      get {
        string value = _Other;
        return value;
      }

      set {
        _Other = value;
        SetValue("Other", value);
      }
    }

    [DisplayName("Password")]
    [RefreshProperties(RefreshProperties.All)]
    [PasswordPropertyText(true)]
    [Category("Authentication")]
    [Description("Password of the currently authenticated user.")]
    [DefaultValue("")]
    public string Password {
      get {
        string value = _Password;
        return value;
      }

      set {
        _Password = value;
        SetValue("Password", value);
      }
    }

    [Category("")]
    [RefreshProperties(RefreshProperties.All)]
    [Description("接続が閉じられる前に許容されたアイドル時間。")]
    [DisplayName("Pool Idle Timeout")]
    [DefaultValue("")]
    public string PoolIdleTimeout {
      get {
        string value = _PoolIdleTimeout;
        return value;
      }

      set {
        _PoolIdleTimeout = value;
        SetValue("Pool Idle Timeout", value);
      }
    }

    /// <summary>
    /// PoolMaxSize ("100") and PoolMinSize ("1") are independent strings; no code here checks that
    /// the minimum stays at or below the maximum.
    /// </summary>
    [DisplayName("Pool Max Size")]
    [Category("")]
    [DefaultValue("100")]
    [Description("プールの最大接続数。")]
    [RefreshProperties(RefreshProperties.All)]
    public string PoolMaxSize {
      get {
        string value = _PoolMaxSize;
        return value;
      }

      set {
        _PoolMaxSize = value;
        SetValue("Pool Max Size", value);
      }
    }

    [RefreshProperties(RefreshProperties.All)]
    [DefaultValue("1")]
    [Category("")]
    [DisplayName("Pool Min Size")]
    [Description("プール内の最小接続数。")]
    public string PoolMinSize {
      get {
        string value = _PoolMinSize;
        return value;
      }

      set {
        _PoolMinSize = value;
        SetValue("Pool Min Size", value);
      }
    }

    [Category("")]
    [RefreshProperties(RefreshProperties.All)]
    [DefaultValue("")]
    [DisplayName("Pool Wait Time")]
    [Description("使用可能な接続を待機する最大秒数。")]
    public string PoolWaitTime {
      get {
        string value = _PoolWaitTime;
        return value;
      }

      set {
        _PoolWaitTime = value;
        SetValue("Pool Wait Time", value);
      }
    }

    [DisplayName("Products Access Code")]
    [MyBrowsable()]
    [DefaultValue("")]
    [Category("Authentication")]
    [RefreshProperties(RefreshProperties.All)]
    [Description("Access code you get from your GMOMakeShop store account to access the Products API.")]
    public string ProductsAccessCode {
      get {
        string value = _ProductsAccessCode;
        return value;
      }

      set {
        _ProductsAccessCode = value;
        SetValue("Products Access Code", value);
      }
    }

    [RefreshProperties(RefreshProperties.All)]
    [DisplayName("Proxy Auth Scheme")]
    [CandidateValue("BASIC,DIGEST,NONE,NEGOTIATE,NTLM,PROPRIETARY")]
    [TypeConverter(typeof(GMOMakeShopConnectionStringBuilderConverter))]
    [Description("ProxyServer プロキシへの認証で使われる認証タイプ。")]
    [DefaultValue("BASIC")]
    [Category("Proxy")]
    public string ProxyAuthScheme {
      get {
        string value = _ProxyAuthScheme;
        return value;
      }

      set {
        _ProxyAuthScheme = value;
        SetValue("Proxy Auth Scheme", value);
      }
    }

    /// <summary>
    /// Defaults to true, as does SupportEnhancedSQL, so a builder made from an empty string already
    /// reports true here, and Clear and Remove restore true rather than false.
    /// </summary>
    [DisplayName("Proxy Auto Detect")]
    [RefreshProperties(RefreshProperties.All)]
    [Category("Proxy")]
    [DefaultValue(true)]
    [Description("これは、システムプロキシ設定を使用するかどうかを示します。カスタムプロキシ設定を使用するには、ProxyAutoDetect をFALSE に設定します。これは他のプロキシ設定より優先されます。")]
    public bool ProxyAutoDetect {
      get {
        bool value = _ProxyAutoDetect;
        return value;
      }

      set {
        _ProxyAutoDetect = value;
        SetValue("Proxy Auto Detect", value);
      }
    }

    /// <summary>
    /// The whole host list stays one string; nothing here splits it on semicolons.
    /// </summary>
    [DisplayName("Proxy Exceptions")]
    [RefreshProperties(RefreshProperties.All)]
    [Category("Proxy")]
    [DefaultValue("")]
    [Description("ProxyServer 経由での接続が免除されるホストまたはIP のセミコロン区切りのリスト。")]
    public string ProxyExceptions {
      get {
        string value = _ProxyExceptions;
        return value;
      }

      set {
        _ProxyExceptions = value;
        SetValue("Proxy Exceptions", value);
      }
    }

    [RefreshProperties(RefreshProperties.All)]
    [PasswordPropertyText(true)]
    [Category("Proxy")]
    [DisplayName("Proxy Password")]
    [Description("ProxyServer プロキシへの認証に使われるパスワード。")]
    [DefaultValue("")]
    public string ProxyPassword {
      get {
        string value = _ProxyPassword;
        return value;
      }

      set {
        _ProxyPassword = value;
        SetValue("Proxy Password", value);
      }
    }

    /// <summary>
    /// The port is the string "80", not a number; TrySetValue stores any text given for it.
    /// </summary>
    [DisplayName("Proxy Port")]
    [RefreshProperties(RefreshProperties.All)]
    [DefaultValue("80")]
    [Category("Proxy")]
    [Description("ProxyServer プロキシが起動しているTCP ポート。")]
    public string ProxyPort {
      get {
        string value = _ProxyPort;
        return value;
      }

      set {
        _ProxyPort = value;
        SetValue("Proxy Port", value);
      }
    }

    [DisplayName("Proxy Server")]
    [RefreshProperties(RefreshProperties.All)]
    [Category("Proxy")]
    [Description("HTTP トラフィックをルートするためのプロキシのホストネームもしくはIP アドレス。")]
    [DefaultValue("")]
    public string ProxyServer {
      get {
        string value = _ProxyServer;
        return value;
      }

      set {
        _ProxyServer = value;
        SetValue("Proxy Server", value);
      }
    }

    [DisplayName("Proxy SSL Type")]
    [Category("Proxy")]
    [CandidateValue("AUTO,ALWAYS,NEVER,TUNNEL")]
    [RefreshProperties(RefreshProperties.All)]
    [DefaultValue("AUTO")]
    [TypeConverter(typeof(GMOMakeShopConnectionStringBuilderConverter))]
    [Description("ProxyServer プロキシへの接続時に使用するSSL タイプ。")]
    public string ProxySSLType {
      get {
        string value = _ProxySSLType;
        return value;
      }

      set {
        _ProxySSLType = value;
        SetValue("Proxy SSL Type", value);
      }
    }

    [Category("Proxy")]
    [DisplayName("Proxy User")]
    [RefreshProperties(RefreshProperties.All)]
    [Description("ProxyServer プロキシへの認証に使われるユーザー名。")]
    [DefaultValue("")]
    public string ProxyUser {
      get {
        string value = _ProxyUser;
        return value;
      }

      set {
        _ProxyUser = value;
        SetValue("Proxy User", value);
      }
    }

    [Category("")]
    [DisplayName("Pseudo Columns")]
    [RefreshProperties(RefreshProperties.All)]
    [DefaultValue("")]
    [Description("このプロパティは、テーブルのカラムとして疑似カラムが含まれているかどうかを示します。")]
    public string PseudoColumns {
      get {
        string value = _PseudoColumns;
        return value;
      }

      set {
        _PseudoColumns = value;
        SetValue("Pseudo Columns", value);
      }
    }

    [Category("")]
    [DisplayName("Readonly")]
    [RefreshProperties(RefreshProperties.All)]
    [Description("このプロパティを使用して、provider からGMOMakeShop へのアクセスを読み取り専用に設定できます。")]
    [DefaultValue(false)]
    public bool Readonly {
      get {
        bool value = _Readonly;
        return value;
      }

      set {
        _Readonly = value;
        SetValue("Readonly", value);
      }
    }

    [Description("ライセンス供与で使用されるランタイムキー。")]
    [Category("")]
    [DisplayName("RTK")]
    [RefreshProperties(RefreshProperties.All)]
    [DefaultValue("")]
    public string RTK {
      get {
        string value = _RTK;
        return value;
      }

      set {
        _RTK = value;
        SetValue("RTK", value);
      }
    }

    [Description("Store account ID of your GMOMakeShop store.")]
    [DisplayName("Shop Id")]
    [Category("Authentication")]
    [RefreshProperties(RefreshProperties.All)]
    [MyBrowsable()]
    [DefaultValue("")]
    public string ShopId {
      get {
        string value = _ShopId;
        return value;
      }

      set {
        _ShopId = value;
        SetValue("Shop Id", value);
      }
    }

    /// <summary>
    /// MultilineStringEditor lets a property grid edit the value as multi-line text; the setter
    /// keeps line breaks exactly as given.
    /// </summary>
    [Category("")]
    [DisplayName("SSL Server Cert")]
    [Editor(typeof(System.ComponentModel.Design.MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [Description("TLS/SSL を使用して接続するときに、サーバーが受け入れ可能な証明書。")]
    [RefreshProperties(RefreshProperties.All)]
    [DefaultValue("")]
    public string SSLServerCert {
      get {
        string value = _SSLServerCert;
        return value;
      }

      set {
        _SSLServerCert = value;
        SetValue("SSL Server Cert", value);
      }
    }

    /// <summary>
    /// Because Clear and Remove both reset this to true, removing the key does not switch it off;
    /// only an explicit false does.
    /// </summary>
    [Description("このプロパティは、API から直接サポートされる範囲を超えるSQL 機能の拡張は、インメモリによるクライアントサイド処理を有効にすることで可能になります。")]
    [RefreshProperties(RefreshProperties.All)]
    [DefaultValue(true)]
    [DisplayName("Support Enhanced SQL")]
    [Category("")]
    public bool SupportEnhancedSQL {
      get {
        bool value = _SupportEnhancedSQL;
        return value;
      }

      set {
        _SupportEnhancedSQL = value;
        SetValue("Support Enhanced SQL", value);
      }
    }

    /// <summary>
    /// The comma-separated list is held as one string, exactly as given; this class does no
    /// splitting or name checking.
    /// </summary>
    [Category("Schema")]
    [RefreshProperties(RefreshProperties.All)]
    [DisplayName("Tables")]
    [DefaultValue("")]
    [Description("このプロパティは、レポートされたテーブルを使用可能なテーブルのサブセットに制限します。例えば、Tables=TableA,TableB,TableC です。")]
    public string Tables {
      get {
        string value = _Tables;
        return value;
      }

      set {
        _Tables = value;
        SetValue("Tables", value);
      }
    }

    [RefreshProperties(RefreshProperties.All)]
    [Category("")]
    [DisplayName("Timeout")]
    [DefaultValue("60")]
    [Description("タイムアウトエラーがスローされ、処理をキャンセルするまでの秒数。")]
    public string Timeout {
      get {
        string value = _Timeout;
        return value;
      }

      set {
        _Timeout = value;
        SetValue("Timeout", value);
      }
    }

    /// <summary>
    /// The pool settings are stored whatever this flag holds; nothing in this class links them to
    /// it.
    /// </summary>
    [RefreshProperties(RefreshProperties.All)]
    [Category("")]
    [DisplayName("Use Connection Pooling")]
    [Description("このプロパティは、コネクションプーリングを有効にします。")]
    [DefaultValue(false)]
    public bool UseConnectionPooling {
      get {
        bool value = _UseConnectionPooling;
        return value;
      }

      set {
        _UseConnectionPooling = value;
        SetValue("Use Connection Pooling", value);
      }
    }

    [Description("ログファイルに含まれる詳細の量を決定するメッセージレベル。")]
    [Category("Logging")]
    [DisplayName("Verbosity")]
    [RefreshProperties(RefreshProperties.All)]
    [DefaultValue("1")]
    public string Verbosity {
      get {
        string value = _Verbosity;
        return value;
      }

      set {
        _Verbosity = value;
        SetValue("Verbosity", value);
      }
    }

    [DefaultValue("")]
    [Category("Schema")]
    [RefreshProperties(RefreshProperties.All)]
    [Description("レポートされたビューを使用可能なテーブルのサブセットに制限します。例えば、Views=ViewA,ViewB,ViewC です。")]
    [DisplayName("Views")]
    public string Views {
      get {
        string value = _Views;
        return value;
      }

      set {
        _Views = value;
        SetValue("Views", value);
      }
    }

    /// <summary>
    /// Turns the Try methods' bool results into exceptions. Example: this["proxy port"] resolves
    /// through TryGetValue to ProxyPort and yields "80" after Clear, while this["nosuchkey"] throws
    /// the ArgumentException from InvalidKeyword.
    /// </summary>
    public override object this[string key] {
      get {
        object value = null;
        if (TryGetValue(key, out value)) {
          return value;
        } else {
          throw InvalidKeyword(key);
        }
      }
      set {
        // Setting goes through TrySetValue, so a flag given unparseable text surfaces
        // Convert.ToBoolean's FormatException here rather than the InvalidKeyword exception.
        if (!TrySetValue(key, value)) {
          throw InvalidKeyword(key);
        }
      }
    }

    /// <summary>
    /// Restores every backing field to the value in its DefaultValue attribute and discards all
    /// stored extra names. _validKeyWords and the cached extra-name list are kept, since neither
    /// depends on the settings.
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

      // Nulling the dictionary instead of emptying it makes UndocumentedProperties allocate a
      // fresh one on next access, so a reference obtained earlier no longer reflects this builder.
      _undocumentedProperties = null;
    }

    /// <summary>
    /// Returns only the spaced display names of the named settings; the extra lowercase names are
    /// never included, even though TryGetValue and TrySetValue accept them. The list is built once
    /// per instance and wrapped read-only so callers cannot add to it.
    /// </summary>
    public override ICollection Keys {
      get {
        if (_validKeyWords == null) {
          List<string> keys = new List<string>();

          // Order matters: the ConnectionString getter emits settings in this sequence, and each
          // entry must equal the name its property passes to SetValue.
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

        ICollection result = _validKeyWords;
        return result;
      }
    }

    /// <summary>
    /// Recognizes only the spaced display names, in any casing. For a match it asks the base
    /// builder to drop the key and, only if that succeeds, resets the backing field to its default.
    /// Compact forms like "ProxyPort", extra names such as "batchsize" and null all return false
    /// without touching any state.
    /// </summary>
    public override bool Remove(string key) {
      bool result;
      // The && short-circuits, so base.Remove runs only for the name that matches. If the base
      // store lacks that key, the field keeps its value and the remaining branches, whose names
      // all differ, fall through to false. Example: Remove("proxy port") with the key stored drops
      // it and sets _ProxyPort back to "80".
      if (_comparer.Compare(key, "Auto Cache") == 0 && base.Remove(key)) {
        _AutoCache = false;
        result = true;
      } else     if (_comparer.Compare(key, "Cache Connection") == 0 && base.Remove(key)) {
        _CacheConnection = "";
        result = true;
      } else     if (_comparer.Compare(key, "Cache Location") == 0 && base.Remove(key)) {
        _CacheLocation = "%APPDATA%\\CData\\GMOMakeShop Data Provider";
        result = true;
      } else     if (_comparer.Compare(key, "Cache Metadata") == 0 && base.Remove(key)) {
        _CacheMetadata = false;
        result = true;
      } else     if (_comparer.Compare(key, "Cache Provider") == 0 && base.Remove(key)) {
        _CacheProvider = "";
        result = true;
      } else     if (_comparer.Compare(key, "Connection Life Time") == 0 && base.Remove(key)) {
        _ConnectionLifeTime = "0";
        result = true;
      } else     if (_comparer.Compare(key, "Firewall Password") == 0 && base.Remove(key)) {
        _FirewallPassword = "";
        result = true;
      } else     if (_comparer.Compare(key, "Firewall Port") == 0 && base.Remove(key)) {
        _FirewallPort = "";
        result = true;
      } else     if (_comparer.Compare(key, "Firewall Server") == 0 && base.Remove(key)) {
        _FirewallServer = "";
        result = true;
      } else     if (_comparer.Compare(key, "Firewall Type") == 0 && base.Remove(key)) {
        _FirewallType = "NONE";
        result = true;
      } else     if (_comparer.Compare(key, "Firewall User") == 0 && base.Remove(key)) {
        _FirewallUser = "";
        result = true;
      } else     if (_comparer.Compare(key, "Location") == 0 && base.Remove(key)) {
        _Location = "%APPDATA%\\CData\\GMOMakeShop Data Provider\\Schema";
        result = true;
      } else     if (_comparer.Compare(key, "Logfile") == 0 && base.Remove(key)) {
        _Logfile = "";
        result = true;
      } else     if (_comparer.Compare(key, "Max Log File Size") == 0 && base.Remove(key)) {
        _MaxLogFileSize = "100MB";
        result = true;
      } else     if (_comparer.Compare(key, "Max Rows") == 0 && base.Remove(key)) {
        _MaxRows = "-1";
        result = true;
      } else     if (_comparer.Compare(key, "Member Authentication Code") == 0 && base.Remove(key)) {
        _MemberAuthenticationCode = "";
        result = true;
      } else     if (_comparer.Compare(key, "Members Access Code") == 0 && base.Remove(key)) {
        _MembersAccessCode = "";
        result = true;
      } else     if (_comparer.Compare(key, "Offline") == 0 && base.Remove(key)) {
        _Offline = false;
        result = true;
      } else     if (_comparer.Compare(key, "Orders Access Code") == 0 && base.Remove(key)) {
        _OrdersAccessCode = "";
        result = true;
      } else     if (_comparer.Compare(key, "Other") == 0 && base.Remove(key)) {
        _Other = "";
        result = true;
      } else     if (_comparer.Compare(key, "Password") == 0 && base.Remove(key)) {
        _Password = "";
        result = true;
      } else     if (_comparer.Compare(key, "Pool Idle Timeout") == 0 && base.Remove(key)) {
        _PoolIdleTimeout = "";
        result = true;
      } else     if (_comparer.Compare(key, "Pool Max Size") == 0 && base.Remove(key)) {
        _PoolMaxSize = "100";
        result = true;
      } else     if (_comparer.Compare(key, "Pool Min Size") == 0 && base.Remove(key)) {
        _PoolMinSize = "1";
        result = true;
      } else     if (_comparer.Compare(key, "Pool Wait Time") == 0 && base.Remove(key)) {
        _PoolWaitTime = "";
        result = true;
      } else     if (_comparer.Compare(key, "Products Access Code") == 0 && base.Remove(key)) {
        _ProductsAccessCode = "";
        result = true;
      } else     if (_comparer.Compare(key, "Proxy Auth Scheme") == 0 && base.Remove(key)) {
        _ProxyAuthScheme = "BASIC";
        result = true;
      } else     if (_comparer.Compare(key, "Proxy Auto Detect") == 0 && base.Remove(key)) {
        _ProxyAutoDetect = true;
        result = true;
      } else     if (_comparer.Compare(key, "Proxy Exceptions") == 0 && base.Remove(key)) {
        _ProxyExceptions = "";
        result = true;
      } else     if (_comparer.Compare(key, "Proxy Password") == 0 && base.Remove(key)) {
        _ProxyPassword = "";
        result = true;
      } else     if (_comparer.Compare(key, "Proxy Port") == 0 && base.Remove(key)) {
        _ProxyPort = "80";
        result = true;
      } else     if (_comparer.Compare(key, "Proxy Server") == 0 && base.Remove(key)) {
        _ProxyServer = "";
        result = true;
      } else     if (_comparer.Compare(key, "Proxy SSL Type") == 0 && base.Remove(key)) {
        _ProxySSLType = "AUTO";
        result = true;
      } else     if (_comparer.Compare(key, "Proxy User") == 0 && base.Remove(key)) {
        _ProxyUser = "";
        result = true;
      } else     if (_comparer.Compare(key, "Pseudo Columns") == 0 && base.Remove(key)) {
        _PseudoColumns = "";
        result = true;
      } else     if (_comparer.Compare(key, "Readonly") == 0 && base.Remove(key)) {
        _Readonly = false;
        result = true;
      } else     if (_comparer.Compare(key, "RTK") == 0 && base.Remove(key)) {
        _RTK = "";
        result = true;
      } else     if (_comparer.Compare(key, "Shop Id") == 0 && base.Remove(key)) {
        _ShopId = "";
        result = true;
      } else     if (_comparer.Compare(key, "SSL Server Cert") == 0 && base.Remove(key)) {
        _SSLServerCert = "";
        result = true;
      } else     if (_comparer.Compare(key, "Support Enhanced SQL") == 0 && base.Remove(key)) {
        _SupportEnhancedSQL = true;
        result = true;
      } else     if (_comparer.Compare(key, "Tables") == 0 && base.Remove(key)) {
        _Tables = "";
        result = true;
      } else     if (_comparer.Compare(key, "Timeout") == 0 && base.Remove(key)) {
        _Timeout = "60";
        result = true;
      } else     if (_comparer.Compare(key, "Use Connection Pooling") == 0 && base.Remove(key)) {
        _UseConnectionPooling = false;
        result = true;
      } else     if (_comparer.Compare(key, "Verbosity") == 0 && base.Remove(key)) {
        _Verbosity = "1";
        result = true;
      } else     if (_comparer.Compare(key, "Views") == 0 && base.Remove(key)) {
        _Views = "";
        result = true;
      } else       result = false;
      return result;
    }

    /// <summary>
    /// Accepts both the compact and spaced spelling of each named setting, case-insensitively,
    /// without reading any value. Unlike TryGetValue it strips no whitespace, so "Proxy  Port" with
    /// two spaces fails every test and reaches base.ContainsKey.
    /// </summary>
    public override bool ContainsKey(string keyword) {
      bool result;
      if ((_comparer.Compare(keyword, "AutoCache") == 0) || (_comparer.Compare(keyword, "Auto Cache") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "CacheConnection") == 0) || (_comparer.Compare(keyword, "Cache Connection") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "CacheLocation") == 0) || (_comparer.Compare(keyword, "Cache Location") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "CacheMetadata") == 0) || (_comparer.Compare(keyword, "Cache Metadata") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "CacheProvider") == 0) || (_comparer.Compare(keyword, "Cache Provider") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "ConnectionLifeTime") == 0) || (_comparer.Compare(keyword, "Connection Life Time") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "FirewallPassword") == 0) || (_comparer.Compare(keyword, "Firewall Password") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "FirewallPort") == 0) || (_comparer.Compare(keyword, "Firewall Port") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "FirewallServer") == 0) || (_comparer.Compare(keyword, "Firewall Server") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "FirewallType") == 0) || (_comparer.Compare(keyword, "Firewall Type") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "FirewallUser") == 0) || (_comparer.Compare(keyword, "Firewall User") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "Location") == 0) || (_comparer.Compare(keyword, "Location") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "Logfile") == 0) || (_comparer.Compare(keyword, "Logfile") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "MaxLogFileSize") == 0) || (_comparer.Compare(keyword, "Max Log File Size") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "MaxRows") == 0) || (_comparer.Compare(keyword, "Max Rows") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "MemberAuthenticationCode") == 0) || (_comparer.Compare(keyword, "Member Authentication Code") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "MembersAccessCode") == 0) || (_comparer.Compare(keyword, "Members Access Code") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "Offline") == 0) || (_comparer.Compare(keyword, "Offline") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "OrdersAccessCode") == 0) || (_comparer.Compare(keyword, "Orders Access Code") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "Other") == 0) || (_comparer.Compare(keyword, "Other") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "Password") == 0) || (_comparer.Compare(keyword, "Password") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "PoolIdleTimeout") == 0) || (_comparer.Compare(keyword, "Pool Idle Timeout") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "PoolMaxSize") == 0) || (_comparer.Compare(keyword, "Pool Max Size") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "PoolMinSize") == 0) || (_comparer.Compare(keyword, "Pool Min Size") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "PoolWaitTime") == 0) || (_comparer.Compare(keyword, "Pool Wait Time") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "ProductsAccessCode") == 0) || (_comparer.Compare(keyword, "Products Access Code") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "ProxyAuthScheme") == 0) || (_comparer.Compare(keyword, "Proxy Auth Scheme") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "ProxyAutoDetect") == 0) || (_comparer.Compare(keyword, "Proxy Auto Detect") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "ProxyExceptions") == 0) || (_comparer.Compare(keyword, "Proxy Exceptions") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "ProxyPassword") == 0) || (_comparer.Compare(keyword, "Proxy Password") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "ProxyPort") == 0) || (_comparer.Compare(keyword, "Proxy Port") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "ProxyServer") == 0) || (_comparer.Compare(keyword, "Proxy Server") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "ProxySSLType") == 0) || (_comparer.Compare(keyword, "Proxy SSL Type") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "ProxyUser") == 0) || (_comparer.Compare(keyword, "Proxy User") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "PseudoColumns") == 0) || (_comparer.Compare(keyword, "Pseudo Columns") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "Readonly") == 0) || (_comparer.Compare(keyword, "Readonly") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "RTK") == 0) || (_comparer.Compare(keyword, "RTK") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "ShopId") == 0) || (_comparer.Compare(keyword, "Shop Id") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "SSLServerCert") == 0) || (_comparer.Compare(keyword, "SSL Server Cert") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "SupportEnhancedSQL") == 0) || (_comparer.Compare(keyword, "Support Enhanced SQL") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "Tables") == 0) || (_comparer.Compare(keyword, "Tables") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "Timeout") == 0) || (_comparer.Compare(keyword, "Timeout") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "UseConnectionPooling") == 0) || (_comparer.Compare(keyword, "Use Connection Pooling") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "Verbosity") == 0) || (_comparer.Compare(keyword, "Verbosity") == 0) ) {
         result = true;
      } else if ((_comparer.Compare(keyword, "Views") == 0) || (_comparer.Compare(keyword, "Views") == 0) ) {
        result = true;
      } else       result = base.ContainsKey(keyword);
      return result;
    }

    /// <summary>
    /// Matches any run of whitespace, including tabs and line breaks; replacing every run with
    /// nothing makes "Proxy Port", "proxy\tport" and "ProxyPort" collapse to one lookup key. Being
    /// static, one instance serves all builders.
    /// </summary>
    private static Regex regex = new Regex(@"\s+");
    /// <summary>
    /// Builds but does not throw the exception; the indexer throws it. The message comes from
    /// LicenseExceptionFactory.Format with the template and the keyword exactly as the caller
    /// passed it, since the Try methods strip whitespace only from their own copy.
    /// </summary>
    private Exception InvalidKeyword(string keyword) {
      Exception result = new ArgumentException(LicenseExceptionFactory.Format("Keyword not supported: '{0}'", new object[] { keyword }));
      return result;
    }

    /// <summary>
    /// Writes through base[...] rather than this[...]: the overridden indexer would call
    /// TrySetValue, which calls the property setter, which calls this method again without end.
    /// Non-null values become strings via Convert.ToString, so true is stored as "True"; null
    /// passes through as null.
    /// </summary>
    private void SetValue(string key, object value) {
      base[key] = value == null ? null : Convert.ToString(value);
    }

    /// <summary>
    /// Resolves a keyword in three steps: strip whitespace, compare against each named setting's
    /// compact lowercase name, then fall back to the exact-match extra-name list. Named settings
    /// return the typed property value, a boxed bool for flags and a string otherwise; nothing is
    /// read from the base store.
    /// </summary>
    public override bool TryGetValue(string key, out object value) {
      // A null key makes Regex.Replace throw ArgumentNullException here, before any comparison.
      key = regex.Replace(key, string.Empty);
      value = null;
      bool result;
      if (_comparer.Compare(key, "autocache") == 0) {
        value = AutoCache;
        result = true;
      } else     if (_comparer.Compare(key, "cacheconnection") == 0) {
        value = CacheConnection;
        result = true;
      } else     if (_comparer.Compare(key, "cachelocation") == 0) {
        value = CacheLocation;
        result = true;
      } else     if (_comparer.Compare(key, "cachemetadata") == 0) {
        value = CacheMetadata;
        result = true;
      } else     if (_comparer.Compare(key, "cacheprovider") == 0) {
        value = CacheProvider;
        result = true;
      } else     if (_comparer.Compare(key, "connectionlifetime") == 0) {
        value = ConnectionLifeTime;
        result = true;
      } else     if (_comparer.Compare(key, "firewallpassword") == 0) {
        value = FirewallPassword;
        result = true;
      } else     if (_comparer.Compare(key, "firewallport") == 0) {
        value = FirewallPort;
        result = true;
      } else     if (_comparer.Compare(key, "firewallserver") == 0) {
        value = FirewallServer;
        result = true;
      } else     if (_comparer.Compare(key, "firewalltype") == 0) {
        value = FirewallType;
        result = true;
      } else     if (_comparer.Compare(key, "firewalluser") == 0) {
        value = FirewallUser;
        result = true;
      } else     if (_comparer.Compare(key, "location") == 0) {
        value = Location;
        result = true;
      } else     if (_comparer.Compare(key, "logfile") == 0) {
        value = Logfile;
        result = true;
      } else     if (_comparer.Compare(key, "maxlogfilesize") == 0) {
        value = MaxLogFileSize;
        result = true;
      } else     if (_comparer.Compare(key, "maxrows") == 0) {
        value = MaxRows;
        result = true;
      } else     if (_comparer.Compare(key, "memberauthenticationcode") == 0) {
        value = MemberAuthenticationCode;
        result = true;
      } else     if (_comparer.Compare(key, "membersaccesscode") == 0) {
        value = MembersAccessCode;
        result = true;
      } else     if (_comparer.Compare(key, "offline") == 0) {
        value = Offline;
        result = true;
      } else     if (_comparer.Compare(key, "ordersaccesscode") == 0) {
        value = OrdersAccessCode;
        result = true;
      } else     if (_comparer.Compare(key, "other") == 0) {
        value = Other;
        result = true;
      } else     if (_comparer.Compare(key, "password") == 0) {
        value = Password;
        result = true;
      } else     if (_comparer.Compare(key, "poolidletimeout") == 0) {
        value = PoolIdleTimeout;
        result = true;
      } else     if (_comparer.Compare(key, "poolmaxsize") == 0) {
        value = PoolMaxSize;
        result = true;
      } else     if (_comparer.Compare(key, "poolminsize") == 0) {
        value = PoolMinSize;
        result = true;
      } else     if (_comparer.Compare(key, "poolwaittime") == 0) {
        value = PoolWaitTime;
        result = true;
      } else     if (_comparer.Compare(key, "productsaccesscode") == 0) {
        value = ProductsAccessCode;
        result = true;
      } else     if (_comparer.Compare(key, "proxyauthscheme") == 0) {
        value = ProxyAuthScheme;
        result = true;
      } else     if (_comparer.Compare(key, "proxyautodetect") == 0) {
        value = ProxyAutoDetect;
        result = true;
      } else     if (_comparer.Compare(key, "proxyexceptions") == 0) {
        value = ProxyExceptions;
        result = true;
      } else     if (_comparer.Compare(key, "proxypassword") == 0) {
        value = ProxyPassword;
        result = true;
      } else     if (_comparer.Compare(key, "proxyport") == 0) {
        value = ProxyPort;
        result = true;
      } else     if (_comparer.Compare(key, "proxyserver") == 0) {
        value = ProxyServer;
        result = true;
      } else     if (_comparer.Compare(key, "proxyssltype") == 0) {
        value = ProxySSLType;
        result = true;
      } else     if (_comparer.Compare(key, "proxyuser") == 0) {
        value = ProxyUser;
        result = true;
      } else     if (_comparer.Compare(key, "pseudocolumns") == 0) {
        value = PseudoColumns;
        result = true;
      } else     if (_comparer.Compare(key, "readonly") == 0) {
        value = Readonly;
        result = true;
      } else     if (_comparer.Compare(key, "rtk") == 0) {
        value = RTK;
        result = true;
      } else     if (_comparer.Compare(key, "shopid") == 0) {
        value = ShopId;
        result = true;
      } else     if (_comparer.Compare(key, "sslservercert") == 0) {
        value = SSLServerCert;
        result = true;
      } else     if (_comparer.Compare(key, "supportenhancedsql") == 0) {
        value = SupportEnhancedSQL;
        result = true;
      } else     if (_comparer.Compare(key, "tables") == 0) {
        value = Tables;
        result = true;
      } else     if (_comparer.Compare(key, "timeout") == 0) {
        value = Timeout;
        result = true;
      } else     if (_comparer.Compare(key, "useconnectionpooling") == 0) {
        value = UseConnectionPooling;
        result = true;
      } else     if (_comparer.Compare(key, "verbosity") == 0) {
        value = Verbosity;
        result = true;
      } else     if (_comparer.Compare(key, "views") == 0) {
        value = Views;
        result = true;
      } else if (ProviderUndocumentedPropertyList.Contains(key)) {
        if (UndocumentedProperties.ContainsKey(key)) {
          value = UndocumentedProperties[key];
        }
        else {
          // A listed name that was never set still counts as known: the result is true with a null
          // value, so the indexer returns null instead of throwing.
          value = null;
        }
        result = true;
      } else       result = false;
      return result;
    }

    /// <summary>
    /// Values for the extra names, keyed by the whitespace-free name as matched; because matching
    /// is exact against the list, every key is a lowercase list entry when set through TrySetValue.
    /// </summary>
    private Dictionary<string, string> _undocumentedProperties;
    /// <summary>
    /// Never returns null: the first read after construction or Clear allocates an empty
    /// dictionary. Being internal, other code in the assembly can add entries directly, but the
    /// ConnectionString getter writes only names found in the extra-name list.
    /// </summary>
    internal Dictionary<string, string> UndocumentedProperties {
      get {
        if (_undocumentedProperties == null) {
          _undocumentedProperties = new Dictionary<string, string>();
        }
        Dictionary<string, string> result = _undocumentedProperties;
        return result;
      }
    }

    private List<string> _providerUndocumentedPropertyList;
    /// <summary>
    /// Created once per instance from GetDefaultUndocumentedPropertyList and, unlike
    /// UndocumentedProperties, not reset by Clear.
    /// </summary>
    private List<string> ProviderUndocumentedPropertyList {
      get {
        if (_providerUndocumentedPropertyList == null) {
          _providerUndocumentedPropertyList = GetDefaultUndocumentedPropertyList();
        }
        List<string> result = _providerUndocumentedPropertyList;
        return result;
      }
    }

    /// <summary>
    /// Returns a new list on each call, so instances never share one another's copy. Every entry is
    /// lowercase with no spaces, the form exact matching needs after whitespace removal; an entry
    /// containing a space could never match, and one with capitals would match only input in those
    /// same capitals.
    /// </summary>
    private static List<string> GetDefaultUndocumentedPropertyList() {
      List<string> result = new List<string>(new string[]{
        "allowreadonlycolumnsinupdate"
        , "batchsize"
        , "booleanasbit"
        , "cachecommandtimeout"
        , "cachedriver"
        , "cacheoptions"
        , "cachestatusconnection"
        , "cachestatusprovider"
        , "cachetransactionsize"
        , "callbackurl"
        , "charset"
        , "checkpromptmode"
        , "class"
        , "clientculture"
        , "connectonopen"
        , "connecttimeout"
        , "contentbidiformatstr"
        , "convertdatetimetogmt"
        , "culture"
        , "defaultcolumnsize"
        , "defaultdecimalprecision"
        , "defaultdecimalscale"
        , "defaultdomain"
        , "defaulttimestampscale"
        , "directquerylimit"
        , "disabletelemetry"
        , "driver"
        , "emptydatevalue"
        , "enableforeignkeydetection"
        , "enableloosecriteriaevaluation"
        , "enablemultipesyncs"
        , "enablepowerbicriteriamodifier"
        , "encalgo"
        , "enciv"
        , "enckey"
        , "enckeylen"
        , "excludeembeddedschemas"
        , "executestoredprocforschema"
        , "hideconnectionstringinlog"
        , "ignoretypeerrors"
        , "ignoretypes"
        , "includedualtable"
        , "includesynonyms"
        , "jar"
        , "jdbcdriverclassname"
        , "jdbcurl"
        , "limitkeysize"
        , "logprefix"
        , "maptoint"
        , "maptolongvarchar"
        , "maptowvarchar"
        , "maximumcolumnsize"
        , "maxkeycolumnsize"
        , "maxprecision"
        , "maxthreads"
        , "metadatabidiformatstr"
        , "minimumdatetime"
        , "oauthtokenleasetime"
        , "odadriverclass"
        , "odajndiname"
        , "odapassword"
        , "odapropertyconfigid"
        , "odaurl"
        , "odauser"
        , "oemkey"
        , "preferreddateformats"
        , "preloaddatalocation"
        , "prompt"
        , "querycache"
        , "remarksreporting"
        , "replaceinvaliddateswithnull"
        , "replaceinvalidtypeswithnull"
        , "replicateignoredeletederrors"
        , "replicateinterval"
        , "replicatestartdate"
        , "returncatalog"
        , "returnschema"
        , "returnviewsastables"
        , "schemacacheduration"
        , "selectmethod"
        , "setbigstringtryclob"
        , "sslcert"
        , "supportaccesslinkedmode"
        , "throwskeynotfound"
        , "transactionasbatch"
        , "uppercaseidentifiers"
        , "url"
        , "usecacheinaccesslinkedmode"
        , "user"
        , "username"
        , "validatestoredprocedureparameters"
      });
      return result;
    }

    /// <summary>
    /// Mirrors TryGetValue's dispatch but assigns through the public property, so each accepted
    /// value updates the backing field and, through SetValue, the base store. Returns false only
    /// for names that are neither named settings nor listed extras, which the indexer turns into
    /// InvalidKeyword.
    /// </summary>
    private bool TrySetValue(string key, object value) {
      // Uses the same whitespace removal as TryGetValue, so reading and writing agree on which
      // names exist.
      key = regex.Replace(key, string.Empty);
      bool result;
      if (_comparer.Compare(key, "autocache") == 0) {
        // Flags go through Convert.ToBoolean: a bool passes through, null gives false, a non-zero
        // number gives true, and strings follow Boolean.Parse, so "true", "FALSE" or " True " work
        // while "1" or "yes" throw FormatException out of the indexer.
        AutoCache = Convert.ToBoolean(value);
        result = true;
      } else     if (_comparer.Compare(key, "cacheconnection") == 0) {
        // String settings use Convert.ToString, which turns null into an empty string, so
        // assigning null through the indexer stores "" rather than null.
        CacheConnection = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "cachelocation") == 0) {
        CacheLocation = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "cachemetadata") == 0) {
        CacheMetadata = Convert.ToBoolean(value);
        result = true;
      } else     if (_comparer.Compare(key, "cacheprovider") == 0) {
        CacheProvider = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "connectionlifetime") == 0) {
        ConnectionLifeTime = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "firewallpassword") == 0) {
        FirewallPassword = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "firewallport") == 0) {
        FirewallPort = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "firewallserver") == 0) {
        FirewallServer = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "firewalltype") == 0) {
        FirewallType = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "firewalluser") == 0) {
        FirewallUser = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "location") == 0) {
        Location = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "logfile") == 0) {
        Logfile = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "maxlogfilesize") == 0) {
        MaxLogFileSize = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "maxrows") == 0) {
        MaxRows = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "memberauthenticationcode") == 0) {
        MemberAuthenticationCode = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "membersaccesscode") == 0) {
        MembersAccessCode = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "offline") == 0) {
        Offline = Convert.ToBoolean(value);
        result = true;
      } else     if (_comparer.Compare(key, "ordersaccesscode") == 0) {
        OrdersAccessCode = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "other") == 0) {
        Other = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "password") == 0) {
        Password = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "poolidletimeout") == 0) {
        PoolIdleTimeout = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "poolmaxsize") == 0) {
        PoolMaxSize = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "poolminsize") == 0) {
        PoolMinSize = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "poolwaittime") == 0) {
        PoolWaitTime = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "productsaccesscode") == 0) {
        ProductsAccessCode = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "proxyauthscheme") == 0) {
        ProxyAuthScheme = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "proxyautodetect") == 0) {
        ProxyAutoDetect = Convert.ToBoolean(value);
        result = true;
      } else     if (_comparer.Compare(key, "proxyexceptions") == 0) {
        ProxyExceptions = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "proxypassword") == 0) {
        ProxyPassword = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "proxyport") == 0) {
        ProxyPort = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "proxyserver") == 0) {
        ProxyServer = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "proxyssltype") == 0) {
        ProxySSLType = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "proxyuser") == 0) {
        ProxyUser = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "pseudocolumns") == 0) {
        PseudoColumns = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "readonly") == 0) {
        Readonly = Convert.ToBoolean(value);
        result = true;
      } else     if (_comparer.Compare(key, "rtk") == 0) {
        RTK = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "shopid") == 0) {
        ShopId = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "sslservercert") == 0) {
        SSLServerCert = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "supportenhancedsql") == 0) {
        SupportEnhancedSQL = Convert.ToBoolean(value);
        result = true;
      } else     if (_comparer.Compare(key, "tables") == 0) {
        Tables = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "timeout") == 0) {
        Timeout = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "useconnectionpooling") == 0) {
        UseConnectionPooling = Convert.ToBoolean(value);
        result = true;
      } else     if (_comparer.Compare(key, "verbosity") == 0) {
        Verbosity = Convert.ToString(value);
        result = true;
      } else     if (_comparer.Compare(key, "views") == 0) {
        Views = Convert.ToString(value);
        result = true;
      } else if (ProviderUndocumentedPropertyList.Contains(key)) {
        if (UndocumentedProperties.ContainsKey(key)) {
          UndocumentedProperties[key] = Convert.ToString(value);
        }
        else {
          // Add runs only on a first assignment; a repeated name overwrites the earlier value in
          // the branch above, so the last assignment wins.
          UndocumentedProperties.Add(key, Convert.ToString(value));
        }
        result = true;
      } else       result = false;
      return result;
    }

  }
}
