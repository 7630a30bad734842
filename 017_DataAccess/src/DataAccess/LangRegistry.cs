/*
 * Looks up translations of message texts for one language and builds localized exceptions with
 * them. A single shared LangRegistry fills a table of eight key/value pairs when it is
 * constructed. GetLocalizedString returns the stored value for a text only when the requested
 * language matches JAPANESE, and otherwise hands the text back unchanged. CreateException passes
 * that shared instance, typed as a LangDictionary, to MIRORELLocalizedException.GetException.
 */
namespace DataAccess {
    internal sealed class LangRegistry : MelmeTro.core.LangDictionary {

        /// <summary>
        /// Created during type initialization; CreateException always goes through this instance
        /// rather than building a new table.
        /// </summary>
        public static LangRegistry Instance = new LangRegistry();

        private EvdeFen.Sql.SqlExpressionList.LangTable entries;

        /// <summary>
        /// Messages must be assigned before the Put calls below, which each add one key with its
        /// value, eight pairs in all.
        /// </summary>
        protected internal LangRegistry() {
            this.entries = new EvdeFen.Sql.SqlExpressionList.LangTable();
            this.entries.Messages = new MelmeTro.core.j2cs.JavaHashtable<string, string>();
            this.entries.Messages.Put(TDS.Core.TDS_Token.DecodeCachedString(typeof(NotCriteriaNormalizer), 4, 1094186551), DaemonDataSourceFactory.ResolveName('\u0003', 0, 1485117086, typeof(EvdeFen.SQLBroker.SQLBrokerService)));
            this.entries.Messages.Put(MelmeTro.core.ConnectionOption.DecodeString(6, 1116043539, 3), ResponseParser.DecodeStringFromTable(0, 851925779, '\u008E'));
            this.entries.Messages.Put(MelmeTro.core.ConnectionOption.DecodeString(13, 1116043630, 0), MelmeTro.Formatters.toitalic.Ⴃ(991513678, '\u0001', 2));
            this.entries.Messages.Put(MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'R', 278980415), MelmeTro.core.ConnectionOption.DecodeString(9, 1116046533, 5));
            this.entries.Messages.Put(StringResolver.DecodeString(2L, null, 994168934, 1), ResponseParser.DecodeStringFromTable(6, 851925781, 'y'));
            this.entries.Messages.Put(nsoftware.IPWorks.ECertMgr.Ⴍ(11, 7, 675267640), TDS.Core.TDS_Token.DecodeCachedString(typeof(SecureRandom), 3, 1094128120));
            this.entries.Messages.Put(ResponseParser.DecodeStringFromTable(5, 851925711, 'C'), ResponseParser.DecodeStringAlternate(0, 333545854, 'Ò'));
            this.entries.Messages.Put(MelmeTro.Formatters.toitalic.Ⴃ(991513721, '\u0017', 5), MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'Õ', 278929072));
        }
        
        /// <summary>
        /// Falls back to the untranslated text in two cases: the language is not JAPANESE, or the
        /// table has no entry for the text. For example, any other language returns text exactly as
        /// passed, without a lookup.
        /// </summary>
        public string GetLocalizedString(string language, string text) {
            if ((MelmeTro.core.MIRORELLocalizedException.JAPANESE == language)) {
                // The lookup result is typed as object; a non-null result is cast back to string
                // because the table's values are declared as strings.
                object translated = this.entries.Messages.Get(text);
                if ((translated != null)) {
                    return ((string)(translated));
                }
            }
            return text;
        }
        
        /// <summary>
        /// Builds the localized exception through the shared Instance. Returns null when the result
        /// is not an MIRORELException.
        /// </summary>
        public static MelmeTro.MIRORELException CreateException(string language, string message, params object[] args) {
            return MelmeTro.core.MIRORELLocalizedException.GetException(((MelmeTro.core.LangDictionary)(LangRegistry.Instance)), language, message, args) as MelmeTro.MIRORELException;
        }
    }
}
