/*
 * Holds the settings for one data session as public mutable fields, with no behavior beyond their
 * initializers. Each string default except ConnectionName, which starts null, comes from a
 * ResponseParser decode call made when an instance is constructed. Compression and pooling start
 * enabled; caching and the two error-handling flags start disabled, and MaxRetries starts at -1.
 * ExtraParameters and CustomProperties are created fresh for each instance, so one object's
 * collections are not shared with another's. The static constructor runs the resource-resolver
 * registration before the class is first used.
 */
namespace DataAccess {
    internal sealed class SessionOptions {
        public bool IgnoreErrors;
        public bool AllowRetry;
        public string ConnectionName = null;
        public string HostName = ResponseParser.DecodeStringAlternate(7, 333513045, 'ÿ');
        public string PortNumber = ResponseParser.DecodeStringAlternate(1, 333513043, 'À');
        public string UserName = ResponseParser.DecodeStringFromTable(5, 851956685, '\u0080');
        public string Password = ResponseParser.DecodeStringAlternate(4, 333513046, 'G');
        public bool UseCache = false;
        public string DatabaseName = ResponseParser.DecodeStringAlternate(0, 333513042, '\u001F');
        public string SchemaName = ResponseParser.DecodeStringAlternate(5, 333513047, '6');
        public string CharsetName = ResponseParser.DecodeStringAlternate(8, 333513050, '\u0086');
        public string CatalogName = ResponseParser.DecodeStringAlternate(7, 333513045, '^');
        public string ConnectionMode = ResponseParser.DecodeStringAlternate(6, 333513044, '\r');
        public string LogFilePath = ResponseParser.DecodeStringAlternate(1, 333513043, '\u0098');
        public string TraceLevel = ResponseParser.DecodeStringAlternate(4, 333513046, '¡');
        public string ServiceUrl = ResponseParser.DecodeStringAlternate(6, 333513044, '\u0016');
        public string TimeZoneName = ResponseParser.DecodeStringAlternate(6, 333513044, '\u0093');
        public string ProxyHost = ResponseParser.DecodeStringAlternate(0, 333513042, '÷');
        public string ProxyPort = ResponseParser.DecodeStringAlternate(1, 333513043, 'Æ');
        public MelmeTro.core.j2cs.JavaVector ExtraParameters = new MelmeTro.core.j2cs.JavaVector();
        public bool EnableCompression = true;
        public bool EnablePooling = true;
        public int MaxRetries = -1;
        public MelmeTro.core.j2cs.JavaHashtable CustomProperties = new MelmeTro.core.j2cs.JavaHashtable();
        public SessionOptions() {
        }
        static SessionOptions() {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
