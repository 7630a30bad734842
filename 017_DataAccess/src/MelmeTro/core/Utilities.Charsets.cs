/*
 * Translates a character-set name or alias into the name this code uses for it. On the first call
 * it fills the shared static `aliases` table under a lock and then sets `aliasesLoaded`, so later
 * calls skip the fill. Every call upper-cases its argument with `ToUpperCaseInvariant` and looks
 * it up in that table. A match returns the stored value, and a miss returns the argument exactly
 * as passed. Each key is read once and its value is returned without a second lookup, so chains in
 * the table are not followed.
 */
using System.Security.Cryptography;
using MelmeTro.Formatters;
using EvdeFen.Sql;
using nsoftware.IPWorks;
using Community.CsharpSqlite;
using Community.CsharpSqlite.SQLiteClient;
using TDS.Core;
using nsoftware.IPWorksSSH;
using MelmeTro.core.j2cs;
using EvdeFen.Functions;

namespace MelmeTro.core {
public partial class Utilities {
  /// <summary>
  /// Gets its result from a single table lookup. For example, "cp1252" becomes "CP1252", which is a
  /// key, so the method returns "WINDOWS-1252". An unknown name such as "x-foo" becomes "X-FOO",
  /// which is not found, so the method returns "x-foo" in its original lower case. Callers get
  /// either a table value or their own input back, never a value that has been normalised some
  /// other way.
  /// </summary>
  public static string GetCharsetFromAlias(string charset)  {
    // The first check runs without the lock, so callers after the table is built go straight to
    // the lookup and never contend for the lock.
    if (!aliasesLoaded) {
      // The lock is taken on the `aliases` table itself, so two first callers cannot run the fill
      // at the same time.
      lock (aliases) {
        // The second check is needed because another thread may have finished the fill while this
        // one waited for the lock. Without it, the second thread would run every `Put` again.
        if (!aliasesLoaded) {
          // Every key is written in upper case, because the lookup below upper-cases its input
          // first. A key added here with lower-case letters could never match.
          aliases.Put("ARABICASMO", "ASMO_708");
          aliases.Put("ARMSCII8", "ASCII");
          aliases.Put("BIG-5", "BIG5");
          aliases.Put("BIG-FIVE", "BIG5");
          aliases.Put("BRF", "CSAISCIIDEV");
          aliases.Put("CP1250", "WINDOWS-1250");
          aliases.Put("CP1251", "WINDOWS-1251");
          aliases.Put("CP1252", "WINDOWS-1252");
          aliases.Put("CP1253", "WINDOWS-1253");
          aliases.Put("CP1254", "WINDOWS-1254");
          aliases.Put("CP1255", "WINDOWS-1255");
          aliases.Put("CP1256", "WINDOWS-1256");
          aliases.Put("CP1257", "WINDOWS-1257");
          aliases.Put("CP1258", "WINDOWS-1258");
          aliases.Put("CP8859", "_8859_1");
          aliases.Put("CP866", "IBM866");
          aliases.Put("CP874", "WINDOWS-874");
          aliases.Put("CSASCII", "US-ASCII");
          aliases.Put("CSGERMAN", "DIN_66003");
          aliases.Put("CSGREEK", "IBM851");
          aliases.Put("CSHTMLILOT", "ILOTH");
          aliases.Put("CSHTMLLATIN1", "ISO-8859-1");
          aliases.Put("CSHTMLLATIN2", "ISO-8859-2");
          aliases.Put("CSHTMLLATIN5", "ISO-8859-5");
          aliases.Put("CSHTMLLATIN7", "ISO-8859-7");
          aliases.Put("CSHTMLLATIN9", "ISO-8859-15");
          aliases.Put("CSHTMLLATINGREEK", "ISO-8859-7");
          aliases.Put("CSHTMLLATINHEBREW", "ISO-8859-8");
          aliases.Put("CSHTMLLATINKORREAN", "EUC-KR");
          aliases.Put("CSHTMLLATINLATIN1", "ISO-8859-1");
          aliases.Put("CSIBM855", "IBM855");
          // Some values are themselves keys elsewhere in the table, such as "CP866" here. Because
          // only one lookup is done, an input of "CSIBM866B" returns "CP866", and the entry for
          // "CP866" is not consulted.
          aliases.Put("CSIBM866B", "CP866");
          aliases.Put("CSIBMSYMBOLS", "IBM_SYMBOLS");
          aliases.Put("CSIBMTHAI", "TIS_620");
          aliases.Put("CSINVARIANT", "IBM037");
          aliases.Put("CSISO2022CN", "ISO-2022-CN");
          aliases.Put("CSISO2022JP", "ISO-2022-JP");
          aliases.Put("CSISO2022KR", "ISO-2022-KR");
          aliases.Put("CSKOI8U", "KOI8-U");
          aliases.Put("CSKSC5636", "KSC5636");
          aliases.Put("CSMACINTOSH", "MACROMAN");
          aliases.Put("CSSETRC1219001", "ISO2022CN_CNS");
          aliases.Put("CSGB2312", "EUC-CN");
          aliases.Put("CSBIG5", "BIG5");
          aliases.Put("CSUNICODE11UTF7", "UTF-7");
          aliases.Put("CYRILLIC", "ISO-8859-5");
          aliases.Put("DOS-874", "WINDOWS-874");
          aliases.Put("ECMA-114", "ISO_8859_6");
          aliases.Put("ECMA-118", "ISO_8859_7");
          aliases.Put("ELOT_928", "ISO_8859_7");
          aliases.Put("EUC-JP", "EUC_JP");
          // Entries whose key equals their value still matter. They make the lookup hit, so the
          // caller gets the upper-case form back, and an input of "euc-kr" returns "EUC-KR" rather
          // than the original text.
          aliases.Put("EUC-KR", "EUC-KR");
          aliases.Put("GB18030", "GB18030");
          aliases.Put("GB2312", "EUC-CN");
          aliases.Put("GBK", "EUC-CN");
          aliases.Put("GREEK", "ISO-8859-7");
          aliases.Put("GREEK8", "ISO-8859-7");
          aliases.Put("HEBREW", "ISO-8859-8");
          // "IBM367" is put again further down with the value "CP367", as are "IBM855" and a few
          // other keys. The value left for such a key depends on how `Put` handles a key that is
          // already present, because the later call runs after this one.
          aliases.Put("IBM367", "US-ASCII");
          aliases.Put("IBM855", "CP855");
          aliases.Put("IBM866", "CP866");
          aliases.Put("ISO-2022-JP", "ISO2022JP");
          aliases.Put("ISO-8859-1", "ISO8859_1");
          aliases.Put("ISO-8859-14", "ISO8859_14");
          aliases.Put("ISO-8859-15", "ISO8859_15");
          aliases.Put("ISO-8859-2", "ISO8859_2");
          aliases.Put("ISO-8859-4", "ISO8859_4");
          aliases.Put("ISO-8859-5", "ISO8859_5");
          aliases.Put("ISO-8859-6", "ISO8859_6");
          aliases.Put("ISO-8859-7", "ISO8859_7");
          aliases.Put("ISO-8859-8", "ISO8859_8");
          aliases.Put("ISO-8859-8-I", "ISO-8859-8-I");
          aliases.Put("ISO-8859-9", "ISO8859_9");
          aliases.Put("ISO8859-1", "ISO8859_1");
          aliases.Put("ISO_8859-1", "ISO8859_1");
          aliases.Put("ISO_8859-15", "ISO8859_15");
          aliases.Put("ISO_8859-2", "ISO8859_2");
          aliases.Put("ISO_8859-2:1987", "ISO8859_2");
          aliases.Put("ISO_8859-4", "ISO8859_4");
          aliases.Put("ISO_8859-4:1988", "ISO8859_4");
          aliases.Put("ISO_8859-5", "ISO8859_5");
          aliases.Put("ISO_8859-5:1988", "ISO8859_5");
          aliases.Put("ISO_8859-6", "ISO8859_6");
          aliases.Put("ISO_8859-6:1987", "ISO8859_6");
          aliases.Put("ISO_8859-7", "ISO8859_7");
          aliases.Put("ISO_8859-7:1987", "ISO8859_7");
          aliases.Put("ISO_8859-8", "ISO8859_8");
          aliases.Put("ISO_8859-8:1988", "ISO8859_8");
          aliases.Put("ISO_8859-9", "ISO8859_9");
          aliases.Put("ISO_8859-9:1989", "ISO8859_9");
          // Several spellings of one charset, here KOI and KOI8R, are listed one by one. The
          // lookup does only exact, upper-cased matching, with no trimming of punctuation or
          // spaces.
          aliases.Put("KOI", "KOI8-R");
          aliases.Put("KOI8-RU", "KOI8-R");
          aliases.Put("KOI8R", "KOI8-R");
          aliases.Put("KOREAN", "EUC-KR");
          aliases.Put("KS_C_5601-1987", "WINDOWS-949");
          aliases.Put("KSC5636", "ISO646-KR");
          // Short keys such as "L1" and "L2" match only when the whole input is exactly that text
          // after upper-casing.
          aliases.Put("L1", "ISO-8859-1");
          aliases.Put("L2", "ISO-8859-2");
          aliases.Put("LATIN1", "ISO-8859-1");
          aliases.Put("MAC", "MACROMAN");
          aliases.Put("MACCYRILLIC", "X-MAC-CYRILLIC");
          aliases.Put("MACUKRAINE", "X-MAC-UKRAINIAN");
          aliases.Put("SJIS", "WINDOWS-31J");
          aliases.Put("SJIS-WIN", "WINDOWS-31J");
          aliases.Put("SJS", "WINDOWS-31J");
          aliases.Put("TIS-620", "WINDOWS-874");
          aliases.Put("VISCII", "WINDOWS-31J");
          aliases.Put("WIN-SJIS", "WINDOWS-31J");
          aliases.Put("WINARABIC", "WINDOWS-1256");
          aliases.Put("WINBALTRIM", "WINDOWS-1257");
          aliases.Put("WINLATIN1", "WINDOWS-1252");
          aliases.Put("WINLATIN2", "WINDOWS-1250");
          aliases.Put("WINLATIN5", "WINDOWS-1254");
          aliases.Put("X0201", "WINDOWS-31J");
          aliases.Put("X0208", "JIS_X0208-1990");
          aliases.Put("X0212", "JIS_X0212-1990");
          aliases.Put("JIS0208", "JIS_X0208-1990");
          aliases.Put("JIS0212", "JIS_X0212-1990");
          aliases.Put("KSC", "WINDOWS-949");
          // This group of keys, such as "DE-CH" and the plain two-letter codes that follow, maps
          // to "ISO-8859-1". The exceptions are "FI" and "DK", which are added later with
          // "ISO-8859-15".
          aliases.Put("DE-CH", "ISO-8859-1");
          aliases.Put("IT-CH", "ISO-8859-1");
          aliases.Put("JAPANESE", "WINDOWS-31J");
          aliases.Put("NB-NO", "ISO-8859-1");
          aliases.Put("SV-FI", "ISO-8859-1");
          aliases.Put("UK-CA", "ISO-8859-1");
          aliases.Put("SK", "ISO-8859-1");
          aliases.Put("SL", "ISO-8859-1");
          aliases.Put("PL", "ISO-8859-1");
          aliases.Put("HU", "ISO-8859-1");
          aliases.Put("ET", "ISO-8859-1");
          aliases.Put("IT", "ISO-8859-1");
          aliases.Put("ZH", "ISO-8859-1");
          aliases.Put("PT", "ISO-8859-1");
          aliases.Put("ES", "ISO-8859-1");
          aliases.Put("DE", "ISO-8859-1");
          aliases.Put("NO", "ISO-8859-1");
          aliases.Put("CA", "ISO-8859-1");
          aliases.Put("FR", "ISO-8859-1");
          aliases.Put("SV", "ISO-8859-1");
          aliases.Put("ISO646-CN", "ISO646-CN");
          aliases.Put("WINDOWS-950", "WINDOWS-950");
          aliases.Put("MS936", "MS936");
          aliases.Put("WINDOWS936", "WINDOWS936");
          // This key is put again later with the value "UNICODEBIG", so what "CSUNICODE" returns
          // depends on the same `Put` ordering as the other repeated keys.
          aliases.Put("CSUNICODE", "CSUNICODE");
          aliases.Put("CSUNICODE11", "CSUNICODE11");
          aliases.Put("UNICODEBIGUNMARKED", "UNICODEBIGUNMARKED");
          aliases.Put("UNICODELITTLEUNMARKED", "UNICODELITTLEUNMARKED");
          aliases.Put("UTF-16BE", "UTF-16BE");
          aliases.Put("UTF-16LE", "UTF-16LE");
          aliases.Put("PT2", "PT2");
          aliases.Put("CP8863", "CP8863");
          aliases.Put("CP8864", "CP8864");
          aliases.Put("UNICODELITTLE", "UNICODELITTLE");
          aliases.Put("UNICODEBIG", "UNICODEBIG");
          aliases.Put("UTF-16", "UTF-16");
          aliases.Put("UTF8", "UTF8");
          aliases.Put("UTF", "UTF");
          aliases.Put("JIS_X0201", "WINDOWS-31J");
          aliases.Put("EUCJIS", "EUC_JP");
          aliases.Put("SHIFT-JIS", "WINDOWS-31J");
          aliases.Put("ISO646-JP", "ISO646-JP");
          aliases.Put("ISO8859-13", "ISO8859-13");
          aliases.Put("X-EBCDIC-JAPANESEANDJAPANESELATIN", "X-EBCDIC-JAPANESEANDJAPANESELATIN");
          aliases.Put("H-TEXT/HTML", "H-TEXT/HTML");
          aliases.Put("KS_C_5601", "KS_C_5601");
          aliases.Put("KSC_5601", "KSC_5601");
          aliases.Put("CN-BIG5", "CN-BIG5");
          aliases.Put("MACINTOSH", "MACINTOSH");
          aliases.Put("MACINTOSHYEN", "MACINTOSHYEN");
          aliases.Put("CSMACINTOSHYEN", "CSMACINTOSHYEN");
          aliases.Put("MACYEN", "MACYEN");
          aliases.Put("MACINTOSHCYRILLIC", "MACINTOSHCYRILLIC");
          aliases.Put("CP10007", "CP10007");
          aliases.Put("BS_4730", "BS_4730");
          aliases.Put("ARMSCII-8", "ARMSCII-8");
          // The ten keys "IBM01140" to "IBM01149" are put here with identical values and again
          // near the end with "CP" values. Which value a lookup returns therefore depends on the
          // behaviour of `Put` for an existing key.
          aliases.Put("IBM01140", "IBM01140");
          aliases.Put("IBM01141", "IBM01141");
          aliases.Put("IBM01142", "IBM01142");
          aliases.Put("IBM01143", "IBM01143");
          aliases.Put("IBM01144", "IBM01144");
          aliases.Put("IBM01145", "IBM01145");
          aliases.Put("IBM01146", "IBM01146");
          aliases.Put("IBM01147", "IBM01147");
          aliases.Put("IBM01148", "IBM01148");
          aliases.Put("IBM01149", "IBM01149");
          // The "CS" spellings map to the "IBM" form, not to the "CP" form that the "IBM" keys are
          // given later, because the returned value is never looked up a second time.
          aliases.Put("CSIBM01140", "IBM01140");
          aliases.Put("CSIBM01141", "IBM01141");
          aliases.Put("CSIBM01142", "IBM01142");
          aliases.Put("CSIBM01143", "IBM01143");
          aliases.Put("CSIBM01144", "IBM01144");
          aliases.Put("CSIBM01145", "IBM01145");
          aliases.Put("CSIBM01146", "IBM01146");
          aliases.Put("CSIBM01147", "IBM01147");
          aliases.Put("CSIBM01148", "IBM01148");
          aliases.Put("CSIBM01149", "IBM01149");
          aliases.Put("STRK1048-2002", "RK1048");
          aliases.Put("CSKZ1048", "RK1048");
          aliases.Put("CP10082", "MACCROATIAN");
          aliases.Put("CP65001", "UTF8");
          aliases.Put("X-MAC-ROMANIAN", "MACROMANIA");
          aliases.Put("X-MAC-TURKISH", "MACTURKISH");
          aliases.Put("IBM290", "CP290");
          aliases.Put("CSIBM290", "IBM290");
          aliases.Put("IBM367", "CP367");
          aliases.Put("CSIBM367", "IBM367");
          aliases.Put("IBM420", "CP420");
          aliases.Put("CSIBM420", "IBM420");
          aliases.Put("IBM423", "CP423");
          aliases.Put("CSIBM423", "IBM423");
          aliases.Put("IBM424", "CP424");
          aliases.Put("CSIBM424", "IBM424");
          aliases.Put("IBM500", "CP500");
          aliases.Put("CSIBM500", "IBM500");
          aliases.Put("IBM851", "CP851");
          aliases.Put("CSIBM851", "IBM851");
          aliases.Put("IBM855", "CP855");
          aliases.Put("CSIBM855", "IBM855");
          aliases.Put("IBM857", "CP857");
          aliases.Put("CSIBM857", "IBM857");
          aliases.Put("IBM860", "CP860");
          aliases.Put("CSIBM860", "IBM860");
          aliases.Put("IBM861", "CP861");
          // "CP861" maps to "IBM861", while "IBM861" maps to "CP861". Since only one lookup is
          // done, each of these inputs returns the other name and never loops.
          aliases.Put("CP-IS", "IBM861");
          aliases.Put("CP861", "IBM861");
          aliases.Put("CSIBM861", "IBM861");
          aliases.Put("IBM862", "CP862");
          aliases.Put("CSPC862LATINHEBREW", "IBM862");
          aliases.Put("IBM863", "CP863");
          aliases.Put("CP-CA", "IBM863");
          aliases.Put("CP863", "IBM863");
          aliases.Put("CSIBM863", "IBM863");
          aliases.Put("IBM864", "CP864");
          aliases.Put("CSIBM864", "IBM864");
          aliases.Put("IBM865", "CP865");
          aliases.Put("CSIBM865", "IBM865");
          aliases.Put("IBM868", "CP868");
          aliases.Put("CP868", "IBM868");
          // "CSIBM424" was already put a few lines earlier with the same value, so repeating it
          // leaves its result the same either way.
          aliases.Put("CSIBM424", "IBM424");
          aliases.Put("CSIBM868", "IBM868");
          aliases.Put("IBM869", "CP869");
          aliases.Put("CP-GR", "IBM869");
          aliases.Put("CP869", "IBM869");
          aliases.Put("CSIBM869", "IBM869");
          aliases.Put("IBM870", "CP870");
          aliases.Put("CP870", "IBM870");
          aliases.Put("CSIBM870", "IBM870");
          aliases.Put("IBM871", "CP871");
          aliases.Put("CP871", "IBM871");
          aliases.Put("CSIBM871", "IBM871");
          // Three spellings of one name, with and without hyphens and the "CS" prefix, are listed
          // separately because the lookup does not strip hyphens.
          aliases.Put("ADOBE-STANDARD-ENCODING", "CSADOBESTANDARDENCODING");
          aliases.Put("CSADOBE-STANDARD-ENCODING", "CSADOBESTANDARDENCODING");
          aliases.Put("ADOBESTANDARDENCODING", "CSADOBESTANDARDENCODING");
          aliases.Put("CSDECKANJI", "DEC-KANJI");
          aliases.Put("UNICODE-1-1-UTF-7", "UTF-7");
          aliases.Put("CSUNICODE11UTF7", "UTF-7");
          aliases.Put("CSHALFWIDTHKATAKANA", "JIS_X0201");
          aliases.Put("FI", "ISO-8859-15");
          aliases.Put("DK", "ISO-8859-15");
          aliases.Put("CSISO14JISC6220RO", "JIS_C6220-1969-RO");
          aliases.Put("CSISO57GB1988", "GB_1988-80");
          aliases.Put("ISO57GB1988", "GB_1988-80");
          aliases.Put("CSISO146SERBIAN", "KOI8_R");
          aliases.Put("CSISO159JISX02121990", "JIS_X0212-1990");
          aliases.Put("CSISO2033", "E13B");
          // "MIK" returns "CSKZ1048", the key form that itself maps to "RK1048". The caller
          // receives "CSKZ1048" unchanged, because the value is not resolved a second time.
          aliases.Put("MIK", "CSKZ1048");
          aliases.Put("CSISO14JISC6220RO", "JIS_C6220-1969-RO");
          aliases.Put("ISO-IR-14", "ISO646-JP");
          aliases.Put("ISO646-US", "US-ASCII");
          aliases.Put("US", "US-ASCII");
          aliases.Put("UNICODE-1-1", "UNICODEBIG");
          aliases.Put("CSSHIFTJIS", "WINDOWS-31J");
          aliases.Put("MS_KANJI", "WINDOWS-31J");
          aliases.Put("CSUNICODE", "UNICODEBIG");
          aliases.Put("TIS620", "WINDOWS-874");
          // A purely numeric key is matched the same way as any other. Upper-casing leaves digits
          // unchanged, so the input must match character for character.
          aliases.Put("42692", "WINDOWS-874");
          // These keys begin with a digit, and their values are the hyphenated ISO names. An input
          // of "8859_1" returns "ISO-8859-1", while "ISO-8859-1" as a key returns "ISO8859_1", so
          // the two directions do not agree.
          aliases.Put("8859_1", "ISO-8859-1");
          aliases.Put("8859_2", "ISO-8859-2");
          aliases.Put("8859_3", "ISO-8859-3");
          aliases.Put("8859_5", "ISO-8859-5");
          aliases.Put("8859_7", "ISO-8859-7");
          aliases.Put("8859_9", "ISO-8859-9");
          aliases.Put("15_IC", "IBM-PC");
          aliases.Put("15_TELETEX", "IA5");
          aliases.Put("HEBREW7", "ISO-8859-8");
          aliases.Put("MAC-ARABIC", "MAC-ARABIC");
          aliases.Put("MAC-CE", "MAC-CENTEURO");
          aliases.Put("MAC-CENTRALEUROPE", "MAC-CENTEURO");
          aliases.Put("MAC-CN", "MAC-HEBREW");
          aliases.Put("MAC-CROATIAN", "MAC-CROATIAN");
          aliases.Put("MAC-CY", "MAC-CYRILLIC");
          aliases.Put("MAC-CYRILLIC", "MAC-CYRILLIC");
          aliases.Put("MAC-CYRL", "MAC-CYRILLIC");
          aliases.Put("MAC-EASTEUROPE", "MAC-CENTEURO");
          aliases.Put("MAC-FARSI", "MAC-FARSI");
          aliases.Put("MAC-GR", "MAC-GREEK");
          aliases.Put("MAC-GREEK", "MAC-GREEK");
          aliases.Put("MAC-HEBREW", "MAC-HEBREW");
          aliases.Put("MAC-IC", "MAC-ICELAND");
          aliases.Put("MAC-ICELAND", "MAC-ICELAND");
          aliases.Put("MAC-JP", "MAC-JAPAN");
          aliases.Put("MAC-JAPAN", "MAC-JAPAN");
          aliases.Put("MAC-KOREA", "MAC-KOREA");
          // The "MAC-" keys are separate from the "MAC" and "MACCYRILLIC" keys above, because
          // punctuation is part of the match. An input of "mac" returns "MACROMAN", but
          // "mac-roman" returns "MAC-ROMAN".
          aliases.Put("MAC-ROMANCE", "MAC-ROMAN");
          aliases.Put("MAC-ROMAN", "MAC-ROMAN");
          aliases.Put("MAC-ROMANIAN", "MAC-ROMANIAN");
          aliases.Put("MAC-RU", "MAC-CYRILLIC");
          aliases.Put("MAC-SAMI", "MAC-SAMI");
          aliases.Put("MAC-SCANDINAVIAN", "MAC-ROMAN");
          aliases.Put("MAC-TC", "MAC-TAMIL");
          aliases.Put("MAC-THAI", "MAC-THAI");
          aliases.Put("MAC-TURKISH", "MAC-TURKISH");
          aliases.Put("MAC-UK", "MAC-CYRILLIC");
          aliases.Put("WIN-AR", "WINDOWS-1256");
          aliases.Put("WIN-BALTRIM", "WINDOWS-1257");
          aliases.Put("WIN-CE", "WINDOWS-1250");
          aliases.Put("WIN-CYRILLIC", "WINDOWS-1251");
          aliases.Put("WIN-GREEK", "WINDOWS-1253");
          aliases.Put("WIN-LATIN1", "WINDOWS-1252");
          aliases.Put("WIN-LATIN2", "WINDOWS-1250");
          aliases.Put("WIN-LATIN5", "WINDOWS-1254");
          aliases.Put("WINDOWS-31J", "WINDOWS-31J");
          aliases.Put("WINDOWS-874", "WINDOWS-874");
          aliases.Put("WINDOWS-1250", "WINDOWS-1250");
          aliases.Put("WINDOWS-1251", "WINDOWS-1251");
          aliases.Put("WINDOWS-1252", "WINDOWS-1252");
          aliases.Put("WINDOWS-1253", "WINDOWS-1253");
          aliases.Put("WINDOWS-1254", "WINDOWS-1254");
          aliases.Put("WINDOWS-1255", "WINDOWS-1255");
          aliases.Put("WINDOWS-1256", "WINDOWS-1256");
          aliases.Put("WINDOWS-1257", "WINDOWS-1257");
          aliases.Put("WINDOWS-1258", "WINDOWS-1258");
          // Many Shift-JIS spellings in this table, including this one, resolve directly to
          // "WINDOWS-31J", so callers see the same string for any of them.
          aliases.Put("XSHIFTJIS", "WINDOWS-31J");
          aliases.Put("IBM00858", "CP858");
          aliases.Put("IBM00924", "CP924");
          aliases.Put("IBM01047", "CP1047");
          aliases.Put("IBM01140", "CP01140");
          aliases.Put("IBM01141", "CP01141");
          aliases.Put("IBM01142", "CP01142");
          aliases.Put("IBM01143", "CP01143");
          aliases.Put("IBM01144", "CP01144");
          aliases.Put("IBM01145", "CP01145");
          aliases.Put("IBM01146", "CP01146");
          aliases.Put("IBM01147", "CP01147");
          aliases.Put("IBM01148", "CP01148");
          aliases.Put("IBM01149", "CP01149");
          aliases.Put("WINDOWS-719", "WINDOWS-1251");
          // The flag is set only after every `Put` has run. This is why a thread that takes the
          // lock after the first fill finds it true and does not fill the table again.
          aliasesLoaded = true;
        }
      }
    }

    // Upper-casing uses the invariant culture, so the result does not depend on the current
    // culture's casing rules. Only the lookup key is upper-cased, and the caller's `charset`
    // string is left unchanged for the fallback return.
    string upper = ToUpperCaseInvariant(charset);
    // Checking `ContainsKey` before `Get` separates a missing key from a hit, so a miss takes the
    // fallback below rather than returning whatever `Get` gives for an absent key.
    if (aliases.ContainsKey(upper)) {
      return aliases.Get(upper);
    }
    // A name with no entry is returned exactly as it was passed in, with its original casing, so
    // callers cannot tell from the result whether a lookup happened.
    return charset;
  }
}
}
