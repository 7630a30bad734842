/*
 * Builds a lookup table that maps fixed integer codes to values, in one static method that fills a
 * fresh Hashtable with 348 entries and returns it. Each value is whatever one of two helpers,
 * toitalic.Ⴃ or MIMEPart.Ⴃ, returns for its constant arguments, and the two helpers alternate
 * strictly from one line to the next. Each pair is stored through
 * NetworkUtilities.SetDictionaryValue rather than the Hashtable indexer. No state is shared and
 * nothing is cached, so every call to Build runs all 348 helper calls again and returns a new,
 * independent table. Keys are written in ascending runs with gaps, and the last run is numerically
 * smaller than the runs before it.
 */
namespace DataAccess
{
    using System.Collections;
    using System.Runtime.Serialization;

    using MelmeTro.core;
    using MelmeTro.Formatters;

    internal sealed partial class CryptoContext2
    {
        /// <summary>
        /// Creates the table from scratch on every call and hands it to the caller. The returned
        /// instance is not kept anywhere in this class, so a caller may add or remove entries
        /// without affecting later calls. The work is eager: all 348 helper calls run before the
        /// method returns. If any of them throws, the exception leaves Build and the partly filled
        /// table is dropped. A lookup of a code that is not listed, such as 80 or 0xC0B0, gets null
        /// from the Hashtable indexer, so callers have to treat null as no entry. Values come back
        /// typed as object and must be cast.
        /// </summary>
        internal static Hashtable Build()
        {
            // Declared as IDictionary, so the helper below receives the non-generic interface,
            // while the object behind it is a Hashtable with default capacity that grows on its
            // own as the entries go in. Hashtable matches keys with Equals and GetHashCode on the
            // boxed key. A lookup therefore has to box the same numeric type that
            // SetDictionaryValue stores: a boxed int 1 and a boxed short 1 are different keys.
            IDictionary dictionary1 = new Hashtable();
            // The first run covers keys 1 through 70 with no gaps, 70 entries in all. No value is
            // checked before it is stored, so whatever a helper returns, null included, is what
            // SetDictionaryValue receives. The helpers alternate by line, not by key parity. In
            // this run the odd keys happen to get toitalic.Ⴃ, but from key 96 on the even keys do.
            NetworkUtilities.SetDictionaryValue(dictionary1, 1, toitalic.Ⴃ(991517944, '`', 8));
            // MIMEPart.Ⴃ takes its arguments in a different shape from toitalic.Ⴃ: a null first
            // argument, then an int, a char and a large int. toitalic.Ⴃ takes a large int, a char
            // and a small int. An entry's value depends on the exact helper and on every one of
            // its arguments, so an edit to any of them changes what that key maps to.
            NetworkUtilities.SetDictionaryValue(dictionary1, 2, MIMEPart.Ⴃ(null, 0, 'ð', 278924866));
            NetworkUtilities.SetDictionaryValue(dictionary1, 3, toitalic.Ⴃ(991517715, '\u009F', 0));
            NetworkUtilities.SetDictionaryValue(dictionary1, 4, MIMEPart.Ⴃ(null, 8, '\u007F', 278924971));
            NetworkUtilities.SetDictionaryValue(dictionary1, 5, toitalic.Ⴃ(991517768, '\u0099', 5));
            NetworkUtilities.SetDictionaryValue(dictionary1, 6, MIMEPart.Ⴃ(null, 1, '}', 278924934));
            NetworkUtilities.SetDictionaryValue(dictionary1, 7, toitalic.Ⴃ(991517794, '\'', 3));
            NetworkUtilities.SetDictionaryValue(dictionary1, 8, MIMEPart.Ⴃ(null, 4, '³', 278925045));
            NetworkUtilities.SetDictionaryValue(dictionary1, 9, toitalic.Ⴃ(991515520, 't', 4));
            NetworkUtilities.SetDictionaryValue(dictionary1, 10, MIMEPart.Ⴃ(null, 3, 'ù', 278925089));
            NetworkUtilities.SetDictionaryValue(dictionary1, 11, toitalic.Ⴃ(991515568, '´', 8));
            NetworkUtilities.SetDictionaryValue(dictionary1, 12, MIMEPart.Ⴃ(null, 2, 'j', 278925081));
            NetworkUtilities.SetDictionaryValue(dictionary1, 13, toitalic.Ⴃ(991515626, 'L', 2));
            NetworkUtilities.SetDictionaryValue(dictionary1, 14, MIMEPart.Ⴃ(null, 0, 'y', 278933553));
            NetworkUtilities.SetDictionaryValue(dictionary1, 15, toitalic.Ⴃ(991515200, '\u0098', 4));
            NetworkUtilities.SetDictionaryValue(dictionary1, 16, MIMEPart.Ⴃ(null, 4, '\u0088', 278933605));
            NetworkUtilities.SetDictionaryValue(dictionary1, 17, toitalic.Ⴃ(991515027, '\u001F', 5));
            NetworkUtilities.SetDictionaryValue(dictionary1, 18, MIMEPart.Ⴃ(null, 2, '\u009E', 278933642));
            NetworkUtilities.SetDictionaryValue(dictionary1, 19, toitalic.Ⴃ(991515098, '6', 3));
            NetworkUtilities.SetDictionaryValue(dictionary1, 20, MIMEPart.Ⴃ(null, 6, 'F', 278933906));
            NetworkUtilities.SetDictionaryValue(dictionary1, 21, toitalic.Ⴃ(991514965, 'v', 8));
            NetworkUtilities.SetDictionaryValue(dictionary1, 22, MIMEPart.Ⴃ(null, 2, '\u0091', 278933959));
            NetworkUtilities.SetDictionaryValue(dictionary1, 23, toitalic.Ⴃ(991514993, 'ä', 4));
            NetworkUtilities.SetDictionaryValue(dictionary1, 24, MIMEPart.Ⴃ(null, 0, '«', 278934070));
            NetworkUtilities.SetDictionaryValue(dictionary1, 25, toitalic.Ⴃ(991514785, ' ', 2));
            NetworkUtilities.SetDictionaryValue(dictionary1, 26, MIMEPart.Ⴃ(null, 5, '\u0003', 278934123));
            NetworkUtilities.SetDictionaryValue(dictionary1, 27, toitalic.Ⴃ(991514838, 'ô', 4));
            NetworkUtilities.SetDictionaryValue(dictionary1, 28, MIMEPart.Ⴃ(null, 2, '2', 278934084));
            NetworkUtilities.SetDictionaryValue(dictionary1, 29, toitalic.Ⴃ(991514625, '¤', 0));
            NetworkUtilities.SetDictionaryValue(dictionary1, 30, MIMEPart.Ⴃ(null, 5, '¶', 278934150));
            NetworkUtilities.SetDictionaryValue(dictionary1, 31, toitalic.Ⴃ(991514709, 'w', 4));
            NetworkUtilities.SetDictionaryValue(dictionary1, 32, MIMEPart.Ⴃ(null, 8, '\u0011', 278934252));
            NetworkUtilities.SetDictionaryValue(dictionary1, 33, toitalic.Ⴃ(991516433, '¯', 0));
            NetworkUtilities.SetDictionaryValue(dictionary1, 34, MIMEPart.Ⴃ(null, 7, 'H', 278934447));
            NetworkUtilities.SetDictionaryValue(dictionary1, 35, toitalic.Ⴃ(991516382, 'â', 8));
            NetworkUtilities.SetDictionaryValue(dictionary1, 36, MIMEPart.Ⴃ(null, 3, '@', 278934470));
            NetworkUtilities.SetDictionaryValue(dictionary1, 37, toitalic.Ⴃ(991516274, '\u001D', 6));
            NetworkUtilities.SetDictionaryValue(dictionary1, 38, MIMEPart.Ⴃ(null, 0, '|', 278934833));
            NetworkUtilities.SetDictionaryValue(dictionary1, 39, toitalic.Ⴃ(991516078, '³', 4));
            NetworkUtilities.SetDictionaryValue(dictionary1, 40, MIMEPart.Ⴃ(null, 8, 'h', 278934917));
            NetworkUtilities.SetDictionaryValue(dictionary1, 41, toitalic.Ⴃ(991515907, 'p', 1));
            NetworkUtilities.SetDictionaryValue(dictionary1, 42, MIMEPart.Ⴃ(null, 2, 'k', 278935034));
            NetworkUtilities.SetDictionaryValue(dictionary1, 43, toitalic.Ⴃ(991515955, '\u0083', 0));
            NetworkUtilities.SetDictionaryValue(dictionary1, 44, MIMEPart.Ⴃ(null, 8, '¶', 278935075));
            NetworkUtilities.SetDictionaryValue(dictionary1, 45, toitalic.Ⴃ(991516011, '\u000B', 7));
            NetworkUtilities.SetDictionaryValue(dictionary1, 46, MIMEPart.Ⴃ(null, 4, '¹', 278935052));
            NetworkUtilities.SetDictionaryValue(dictionary1, 47, toitalic.Ⴃ(991515782, '\0', 5));
            NetworkUtilities.SetDictionaryValue(dictionary1, 48, MIMEPart.Ⴃ(null, 6, 'n', 278935147));
            NetworkUtilities.SetDictionaryValue(dictionary1, 49, toitalic.Ⴃ(991515839, '+', 4));
            NetworkUtilities.SetDictionaryValue(dictionary1, 50, MIMEPart.Ⴃ(null, 4, 'Å', 278935132));
            NetworkUtilities.SetDictionaryValue(dictionary1, 51, toitalic.Ⴃ(991515873, 'Ë', 0));
            NetworkUtilities.SetDictionaryValue(dictionary1, 52, MIMEPart.Ⴃ(null, 6, ']', 278935218));
            NetworkUtilities.SetDictionaryValue(dictionary1, 53, toitalic.Ⴃ(991515688, 'P', 7));
            NetworkUtilities.SetDictionaryValue(dictionary1, 54, MIMEPart.Ⴃ(null, 2, 'l', 278935266));
            NetworkUtilities.SetDictionaryValue(dictionary1, 55, toitalic.Ⴃ(991515774, 'Î', 7));
            NetworkUtilities.SetDictionaryValue(dictionary1, 56, MIMEPart.Ⴃ(null, 6, 'g', 278935257));
            NetworkUtilities.SetDictionaryValue(dictionary1, 57, toitalic.Ⴃ(991521716, ';', 6));
            NetworkUtilities.SetDictionaryValue(dictionary1, 58, MIMEPart.Ⴃ(null, 4, '\u0013', 278935311));
            NetworkUtilities.SetDictionaryValue(dictionary1, 59, toitalic.Ⴃ(991521439, '\u0088', 2));
            NetworkUtilities.SetDictionaryValue(dictionary1, 60, MIMEPart.Ⴃ(null, 0, '\u0090', 278935438));
            NetworkUtilities.SetDictionaryValue(dictionary1, 61, toitalic.Ⴃ(991521463, '\u001C', 6));
            NetworkUtilities.SetDictionaryValue(dictionary1, 62, MIMEPart.Ⴃ(null, 4, 'Ü', 278935521));
            NetworkUtilities.SetDictionaryValue(dictionary1, 63, toitalic.Ⴃ(991521513, '\u009C', 3));
            NetworkUtilities.SetDictionaryValue(dictionary1, 64, MIMEPart.Ⴃ(null, 6, '¼', 278935758));
            NetworkUtilities.SetDictionaryValue(dictionary1, 65, toitalic.Ⴃ(991521038, '¥', 3));
            NetworkUtilities.SetDictionaryValue(dictionary1, 66, MIMEPart.Ⴃ(null, 8, 'M', 278935935));
            NetworkUtilities.SetDictionaryValue(dictionary1, 67, toitalic.Ⴃ(991521112, '0', 1));
            NetworkUtilities.SetDictionaryValue(dictionary1, 68, MIMEPart.Ⴃ(null, 3, 'm', 278936093));
            NetworkUtilities.SetDictionaryValue(dictionary1, 69, toitalic.Ⴃ(991520776, 'Ü', 6));
            NetworkUtilities.SetDictionaryValue(dictionary1, 70, MIMEPart.Ⴃ(null, 5, '·', 278936138));
            // A gap comes before this run: keys 71 through 95 have no entry, so a lookup of any of
            // them returns null. This run covers 96 through 109, 14 entries. It starts on
            // toitalic.Ⴃ even though 96 is even, because the alternation carries on from the line
            // before and does not restart with the key.
            NetworkUtilities.SetDictionaryValue(dictionary1, 96, toitalic.Ⴃ(991520856, '\u0092', 2));
            NetworkUtilities.SetDictionaryValue(dictionary1, 97, MIMEPart.Ⴃ(null, 7, '\u0007', 278936199));
            NetworkUtilities.SetDictionaryValue(dictionary1, 98, toitalic.Ⴃ(991522733, '\u001C', 2));
            NetworkUtilities.SetDictionaryValue(dictionary1, 99, MIMEPart.Ⴃ(null, 0, 'W', 278936417));
            NetworkUtilities.SetDictionaryValue(dictionary1, 100, toitalic.Ⴃ(991522776, '¯', 4));
            NetworkUtilities.SetDictionaryValue(dictionary1, 101, MIMEPart.Ⴃ(null, 1, 'ú', 278936405));
            NetworkUtilities.SetDictionaryValue(dictionary1, 102, toitalic.Ⴃ(991522480, 'î', 1));
            NetworkUtilities.SetDictionaryValue(dictionary1, 103, MIMEPart.Ⴃ(null, 0, 'õ', 278936577));
            NetworkUtilities.SetDictionaryValue(dictionary1, 104, toitalic.Ⴃ(991522538, 'å', 3));
            NetworkUtilities.SetDictionaryValue(dictionary1, 105, MIMEPart.Ⴃ(null, 8, '-', 278936696));
            NetworkUtilities.SetDictionaryValue(dictionary1, 106, toitalic.Ⴃ(991522361, '\u0089', 5));
            NetworkUtilities.SetDictionaryValue(dictionary1, 107, MIMEPart.Ⴃ(null, 0, ';', 278936720));
            NetworkUtilities.SetDictionaryValue(dictionary1, 108, toitalic.Ⴃ(991522418, 'm', 7));
            NetworkUtilities.SetDictionaryValue(dictionary1, 109, MIMEPart.Ⴃ(null, 1, '}', 278936932));
            // Keys 110 through 127 are absent. The next run covers 128 through 197 without gaps
            // and holds 70 entries, the same count as the first run.
            NetworkUtilities.SetDictionaryValue(dictionary1, 128, toitalic.Ⴃ(991522128, '\u0010', 8));
            NetworkUtilities.SetDictionaryValue(dictionary1, 129, MIMEPart.Ⴃ(null, 3, '`', 278937386));
            NetworkUtilities.SetDictionaryValue(dictionary1, 130, toitalic.Ⴃ(991521921, 'R', 8));
            NetworkUtilities.SetDictionaryValue(dictionary1, 131, MIMEPart.Ⴃ(null, 2, '\u001E', 278937370));
            NetworkUtilities.SetDictionaryValue(dictionary1, 132, toitalic.Ⴃ(991521956, 'l', 2));
            NetworkUtilities.SetDictionaryValue(dictionary1, 133, MIMEPart.Ⴃ(null, 4, 'A', 278937423));
            NetworkUtilities.SetDictionaryValue(dictionary1, 134, toitalic.Ⴃ(991522000, 'V', 5));
            NetworkUtilities.SetDictionaryValue(dictionary1, 135, MIMEPart.Ⴃ(null, 2, '«', 278937529));
            NetworkUtilities.SetDictionaryValue(dictionary1, 136, toitalic.Ⴃ(991521793, 'ÿ', 4));
            NetworkUtilities.SetDictionaryValue(dictionary1, 137, MIMEPart.Ⴃ(null, 1, 'F', 278937577));
            NetworkUtilities.SetDictionaryValue(dictionary1, 138, toitalic.Ⴃ(991521844, 'a', 0));
            NetworkUtilities.SetDictionaryValue(dictionary1, 139, MIMEPart.Ⴃ(null, 0, 'Ç', 278937561));
            NetworkUtilities.SetDictionaryValue(dictionary1, 140, toitalic.Ⴃ(991521903, 's', 7));
            NetworkUtilities.SetDictionaryValue(dictionary1, 141, MIMEPart.Ⴃ(null, 0, '³', 278929462));
            NetworkUtilities.SetDictionaryValue(dictionary1, 142, toitalic.Ⴃ(991519620, '\u009A', 4));
            NetworkUtilities.SetDictionaryValue(dictionary1, 143, MIMEPart.Ⴃ(null, 1, 'ä', 278929519));
            NetworkUtilities.SetDictionaryValue(dictionary1, 144, toitalic.Ⴃ(991519664, '\u008E', 8));
            NetworkUtilities.SetDictionaryValue(dictionary1, 145, MIMEPart.Ⴃ(null, 4, 'r', 278929503));
            NetworkUtilities.SetDictionaryValue(dictionary1, 146, toitalic.Ⴃ(991519702, 'Ï', 2));
            NetworkUtilities.SetDictionaryValue(dictionary1, 147, MIMEPart.Ⴃ(null, 0, 'Î', 278929591));
            NetworkUtilities.SetDictionaryValue(dictionary1, 148, toitalic.Ⴃ(991519497, 'ö', 5));
            NetworkUtilities.SetDictionaryValue(dictionary1, 149, MIMEPart.Ⴃ(null, 6, 'ì', 278929638));
            // Within this run the position of key k is k minus 127. Key 150 is therefore the 23rd
            // entry of the run and the 107th of the table, that is 70 + 14 + 23.
            NetworkUtilities.SetDictionaryValue(dictionary1, 150, toitalic.Ⴃ(991519547, '½', 3));
            NetworkUtilities.SetDictionaryValue(dictionary1, 151, MIMEPart.Ⴃ(null, 5, 'L', 278929625));
            NetworkUtilities.SetDictionaryValue(dictionary1, 152, toitalic.Ⴃ(991519581, 'e', 2));
            NetworkUtilities.SetDictionaryValue(dictionary1, 153, MIMEPart.Ⴃ(null, 6, 'Õ', 278929714));
            NetworkUtilities.SetDictionaryValue(dictionary1, 154, toitalic.Ⴃ(991519605, 'ë', 2));
            NetworkUtilities.SetDictionaryValue(dictionary1, 155, MIMEPart.Ⴃ(null, 3, '\u0083', 278929774));
            NetworkUtilities.SetDictionaryValue(dictionary1, 156, toitalic.Ⴃ(991519398, '\u009E', 8));
            NetworkUtilities.SetDictionaryValue(dictionary1, 157, MIMEPart.Ⴃ(null, 4, 's', 278929758));
            NetworkUtilities.SetDictionaryValue(dictionary1, 158, toitalic.Ⴃ(991519187, '\u009F', 2));
            NetworkUtilities.SetDictionaryValue(dictionary1, 159, MIMEPart.Ⴃ(null, 5, '«', 278929969));
            NetworkUtilities.SetDictionaryValue(dictionary1, 160, toitalic.Ⴃ(991518988, '¦', 2));
            NetworkUtilities.SetDictionaryValue(dictionary1, 161, MIMEPart.Ⴃ(null, 3, '\u0003', 278930020));
            NetworkUtilities.SetDictionaryValue(dictionary1, 162, toitalic.Ⴃ(991519028, 'Æ', 8));
            NetworkUtilities.SetDictionaryValue(dictionary1, 163, MIMEPart.Ⴃ(null, 3, '¤', 278930002));
            NetworkUtilities.SetDictionaryValue(dictionary1, 164, toitalic.Ⴃ(991519077, ']', 8));
            NetworkUtilities.SetDictionaryValue(dictionary1, 165, MIMEPart.Ⴃ(null, 6, '%', 278930054));
            NetworkUtilities.SetDictionaryValue(dictionary1, 166, toitalic.Ⴃ(991518877, '(', 6));
            NetworkUtilities.SetDictionaryValue(dictionary1, 167, MIMEPart.Ⴃ(null, 3, ' ', 278930161));
            NetworkUtilities.SetDictionaryValue(dictionary1, 168, toitalic.Ⴃ(991518927, 'È', 7));
            NetworkUtilities.SetDictionaryValue(dictionary1, 169, MIMEPart.Ⴃ(null, 3, '\u001B', 278930222));
            NetworkUtilities.SetDictionaryValue(dictionary1, 170, toitalic.Ⴃ(991518946, ']', 7));
            NetworkUtilities.SetDictionaryValue(dictionary1, 171, MIMEPart.Ⴃ(null, 5, 'ÿ', 278930205));
            NetworkUtilities.SetDictionaryValue(dictionary1, 172, toitalic.Ⴃ(991518739, 'ï', 1));
            NetworkUtilities.SetDictionaryValue(dictionary1, 173, MIMEPart.Ⴃ(null, 4, '©', 278930255));
            NetworkUtilities.SetDictionaryValue(dictionary1, 174, toitalic.Ⴃ(991518785, '\u00A0', 2));
            NetworkUtilities.SetDictionaryValue(dictionary1, 175, MIMEPart.Ⴃ(null, 5, 'û', 278930367));
            NetworkUtilities.SetDictionaryValue(dictionary1, 176, toitalic.Ⴃ(991518847, '\u0003', 3));
            NetworkUtilities.SetDictionaryValue(dictionary1, 177, MIMEPart.Ⴃ(null, 6, '³', 278930327));
            NetworkUtilities.SetDictionaryValue(dictionary1, 178, toitalic.Ⴃ(991520659, '\u0099', 3));
            NetworkUtilities.SetDictionaryValue(dictionary1, 179, MIMEPart.Ⴃ(null, 3, '\u0089', 278930422));
            NetworkUtilities.SetDictionaryValue(dictionary1, 180, toitalic.Ⴃ(991520705, '!', 0));
            NetworkUtilities.SetDictionaryValue(dictionary1, 181, MIMEPart.Ⴃ(null, 8, 'ã', 278930476));
            NetworkUtilities.SetDictionaryValue(dictionary1, 182, toitalic.Ⴃ(991520763, '<', 2));
            NetworkUtilities.SetDictionaryValue(dictionary1, 183, MIMEPart.Ⴃ(null, 7, 'Ò', 278930459));
            NetworkUtilities.SetDictionaryValue(dictionary1, 184, toitalic.Ⴃ(991520535, 'b', 1));
            NetworkUtilities.SetDictionaryValue(dictionary1, 185, MIMEPart.Ⴃ(null, 5, 'v', 278930506));
            NetworkUtilities.SetDictionaryValue(dictionary1, 186, toitalic.Ⴃ(991520588, '\u0081', 2));
            NetworkUtilities.SetDictionaryValue(dictionary1, 187, MIMEPart.Ⴃ(null, 7, 'Ü', 278930592));
            NetworkUtilities.SetDictionaryValue(dictionary1, 188, toitalic.Ⴃ(991520638, 'W', 0));
            NetworkUtilities.SetDictionaryValue(dictionary1, 189, MIMEPart.Ⴃ(null, 7, 'õ', 278930669));
            NetworkUtilities.SetDictionaryValue(dictionary1, 190, toitalic.Ⴃ(991520417, '¸', 2));
            NetworkUtilities.SetDictionaryValue(dictionary1, 191, MIMEPart.Ⴃ(null, 3, 'K', 278930653));
            NetworkUtilities.SetDictionaryValue(dictionary1, 192, toitalic.Ⴃ(991520464, '¯', 7));
            NetworkUtilities.SetDictionaryValue(dictionary1, 193, MIMEPart.Ⴃ(null, 7, '®', 278930693));
            NetworkUtilities.SetDictionaryValue(dictionary1, 194, toitalic.Ⴃ(991520259, '¹', 4));
            NetworkUtilities.SetDictionaryValue(dictionary1, 195, MIMEPart.Ⴃ(null, 6, '>', 278930807));
            NetworkUtilities.SetDictionaryValue(dictionary1, 196, toitalic.Ⴃ(991520331, 'Ø', 3));
            NetworkUtilities.SetDictionaryValue(dictionary1, 197, MIMEPart.Ⴃ(null, 0, '²', 278930853));
            // Hex literals start here. 0xC001 is 49153, and the run continues without gaps to
            // 0xC0AF, which is 49327, so it holds 175 entries and is the largest run in the table.
            // A lookup written in decimal, such as 49153, finds the same entry, because the
            // literal is the same int value.
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC001, toitalic.Ⴃ(991520376, '¿', 4));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC002, MIMEPart.Ⴃ(null, 6, 'ð', 278930927));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC003, toitalic.Ⴃ(991520149, '£', 1));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC004, MIMEPart.Ⴃ(null, 4, 'ê', 278930880));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC005, toitalic.Ⴃ(991520196, '\u001A', 0));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC006, MIMEPart.Ⴃ(null, 6, 'Ø', 278930993));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC007, toitalic.Ⴃ(991520244, 'Ö', 1));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC008, MIMEPart.Ⴃ(null, 6, '\u000E', 278931050));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC009, toitalic.Ⴃ(991520039, 'r', 6));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC00A, MIMEPart.Ⴃ(null, 2, 'I', 278931039));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC00B, toitalic.Ⴃ(991520086, '\u009D', 7));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC00C, MIMEPart.Ⴃ(null, 0, '\u0091', 278931085));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC00D, toitalic.Ⴃ(991520116, '"', 3));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC00E, MIMEPart.Ⴃ(null, 3, 'y', 278931193));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC00F, toitalic.Ⴃ(991519904, ']', 5));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC010, MIMEPart.Ⴃ(null, 0, 'd', 278931159));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC011, toitalic.Ⴃ(991519955, '$', 3));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC012, MIMEPart.Ⴃ(null, 3, 'C', 278931213));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC013, toitalic.Ⴃ(991519759, 'æ', 5));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC014, MIMEPart.Ⴃ(null, 7, '¬', 278931326));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC015, toitalic.Ⴃ(991519802, 'm', 2));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC016, MIMEPart.Ⴃ(null, 2, '±', 278931369));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC017, toitalic.Ⴃ(991519833, 'ó', 8));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC018, MIMEPart.Ⴃ(null, 4, '\u009F', 278931333));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC019, toitalic.Ⴃ(991525774, '¬', 0));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC01A, MIMEPart.Ⴃ(null, 4, 'í', 278931447));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC01B, toitalic.Ⴃ(991525817, 'Ï', 5));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC01C, MIMEPart.Ⴃ(null, 8, 'Õ', 278931492));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC01D, toitalic.Ⴃ(991525866, '-', 5));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC01E, MIMEPart.Ⴃ(null, 4, 'ü', 278931481));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC01F, toitalic.Ⴃ(991525657, 'þ', 2));
            // Counting from 0xC001, the position of any key in this run equals its low byte.
            // 0xC020 is therefore the 32nd key of the run, and 0xC0AF is the 175th.
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC020, MIMEPart.Ⴃ(null, 2, '¦', 278931535));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC021, toitalic.Ⴃ(991525707, 'Z', 0));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC022, MIMEPart.Ⴃ(null, 3, '\u0008', 278931642));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC023, toitalic.Ⴃ(991525752, 'l', 3));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC024, MIMEPart.Ⴃ(null, 4, 'Û', 278931693));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC025, toitalic.Ⴃ(991525545, '\u008D', 5));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC026, MIMEPart.Ⴃ(null, 0, '\\', 278931676));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC027, toitalic.Ⴃ(991525597, 'e', 3));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC028, MIMEPart.Ⴃ(null, 5, '|', 278931719));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC029, toitalic.Ⴃ(991525380, '½', 5));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC02A, MIMEPart.Ⴃ(null, 3, 'ú', 278931824));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC02B, toitalic.Ⴃ(991525430, '\'', 7));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC02C, MIMEPart.Ⴃ(null, 6, '\u0099', 278931877));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC02D, toitalic.Ⴃ(991525472, '\u0092', 2));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC02E, MIMEPart.Ⴃ(null, 5, 'k', 278931859));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC02F, toitalic.Ⴃ(991525271, 'Ú', 3));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC030, MIMEPart.Ⴃ(null, 3, 'B', 278931911));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC031, toitalic.Ⴃ(991525318, '\u00A0', 1));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC032, MIMEPart.Ⴃ(null, 6, '\u0096', 278932019));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC033, toitalic.Ⴃ(991525363, 'y', 4));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC034, MIMEPart.Ⴃ(null, 1, '\u009C', 278932068));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC035, toitalic.Ⴃ(991525152, '\u009F', 1));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC036, MIMEPart.Ⴃ(null, 2, '\u0011', 278932054));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC037, toitalic.Ⴃ(991525209, '\u008C', 6));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC038, MIMEPart.Ⴃ(null, 4, 'B', 278932098));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC039, toitalic.Ⴃ(991525002, '\u0002', 4));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC03A, MIMEPart.Ⴃ(null, 3, '\u0089', 278932212));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC03B, toitalic.Ⴃ(991525027, 'H', 4));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC03C, MIMEPart.Ⴃ(null, 6, 'Ý', 278932267));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC03D, toitalic.Ⴃ(991525076, 'Ö', 5));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC03E, MIMEPart.Ⴃ(null, 7, 'Û', 278932254));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC03F, toitalic.Ⴃ(991524874, '\t', 7));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC040, MIMEPart.Ⴃ(null, 4, 'Á', 278932300));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC041, toitalic.Ⴃ(991524923, 'Å', 1));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC042, MIMEPart.Ⴃ(null, 1, 'µ', 278932410));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC043, toitalic.Ⴃ(991524973, '\t', 6));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC044, MIMEPart.Ⴃ(null, 8, '\'', 278932451));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC045, toitalic.Ⴃ(991526815, 'Ó', 4));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC046, MIMEPart.Ⴃ(null, 6, 'B', 278932445));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC047, toitalic.Ⴃ(991526860, '³', 7));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC048, MIMEPart.Ⴃ(null, 7, '®', 278932492));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC049, toitalic.Ⴃ(991526907, 'X', 0));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC04A, MIMEPart.Ⴃ(null, 7, 'd', 278932600));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC04B, toitalic.Ⴃ(991526699, 'Ü', 4));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC04C, MIMEPart.Ⴃ(null, 6, 'à', 278932644));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC04D, toitalic.Ⴃ(991526743, 'Ï', 7));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC04E, MIMEPart.Ⴃ(null, 0, '\u00AD', 278932624));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC04F, toitalic.Ⴃ(991526532, 'T', 6));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC050, MIMEPart.Ⴃ(null, 7, '.', 278932678));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC051, toitalic.Ⴃ(991526580, '\u0090', 1));
            // 0xC052 is 49234. Its low byte 0x52 puts it 82nd in this run, and 154 + 82 makes it
            // the 236th entry of the table.
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC052, MIMEPart.Ⴃ(null, 8, '\u0001', 278932789));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC053, toitalic.Ⴃ(991526626, 'É', 3));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC054, MIMEPart.Ⴃ(null, 4, '\u0083', 278932841));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC055, toitalic.Ⴃ(991526417, '4', 0));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC056, MIMEPart.Ⴃ(null, 8, 'º', 278932820));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC057, toitalic.Ⴃ(991526474, '\u0081', 4));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC058, MIMEPart.Ⴃ(null, 0, 'á', 278932876));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC059, toitalic.Ⴃ(991526526, '\u001E', 0));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC05A, MIMEPart.Ⴃ(null, 7, 'x', 278932984));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC05B, toitalic.Ⴃ(991526318, '\u0010', 1));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC05C, MIMEPart.Ⴃ(null, 2, 'L', 278933037));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC05D, toitalic.Ⴃ(991526367, 'Q', 0));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC05E, MIMEPart.Ⴃ(null, 7, 'é', 278933012));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC05F, toitalic.Ⴃ(991526147, 'J', 0));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC060, MIMEPart.Ⴃ(null, 4, '7', 278933058));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC061, toitalic.Ⴃ(991526196, '\u0094', 0));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC062, MIMEPart.Ⴃ(null, 0, 'D', 278933172));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC063, toitalic.Ⴃ(991526241, 'Ð', 7));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC064, MIMEPart.Ⴃ(null, 2, 'I', 278933223));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC065, toitalic.Ⴃ(991526062, '[', 7));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC066, MIMEPart.Ⴃ(null, 3, 'J', 278933202));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC067, toitalic.Ⴃ(991526082, 'ú', 7));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC068, MIMEPart.Ⴃ(null, 3, 'Z', 278933250));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC069, toitalic.Ⴃ(991526130, '!', 7));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC06A, MIMEPart.Ⴃ(null, 5, '\u008D', 278933364));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC06B, toitalic.Ⴃ(991525921, 'S', 4));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC06C, MIMEPart.Ⴃ(null, 0, '\u0019', 278933421));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC06D, toitalic.Ⴃ(991525971, '\u009D', 2));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC06E, MIMEPart.Ⴃ(null, 8, '\u0008', 278933397));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC06F, toitalic.Ⴃ(991523721, '\u00A0', 8));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC070, MIMEPart.Ⴃ(null, 4, '¿', 278933449));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC071, toitalic.Ⴃ(991523767, 'Ä', 6));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC072, MIMEPart.Ⴃ(null, 6, 'ñ', 278941749));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC073, toitalic.Ⴃ(991523808, 'Ã', 3));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC074, MIMEPart.Ⴃ(null, 0, '3', 278941819));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC075, toitalic.Ⴃ(991523628, '\u0080', 7));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC076, MIMEPart.Ⴃ(null, 5, 'Î', 278941863));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC077, toitalic.Ⴃ(991523670, '÷', 6));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC078, MIMEPart.Ⴃ(null, 3, '\u0015', 278941847));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC079, toitalic.Ⴃ(991523470, '\u007F', 8));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC07A, MIMEPart.Ⴃ(null, 1, 'æ', 278941912));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC07B, toitalic.Ⴃ(991523528, 'í', 5));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC07C, MIMEPart.Ⴃ(null, 6, '´', 278941967));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC07D, toitalic.Ⴃ(991523576, 'þ', 5));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC07E, MIMEPart.Ⴃ(null, 8, '-', 278942069));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC07F, toitalic.Ⴃ(991523366, 'L', 7));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC080, MIMEPart.Ⴃ(null, 3, '.', 278942115));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC081, toitalic.Ⴃ(991523413, '\u009A', 7));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC082, MIMEPart.Ⴃ(null, 5, '\u001A', 278942097));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC083, toitalic.Ⴃ(991523204, 'i', 2));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC084, MIMEPart.Ⴃ(null, 8, '\u0004', 278942163));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC085, toitalic.Ⴃ(991523275, 'u', 0));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC086, MIMEPart.Ⴃ(null, 6, '\u000B', 278942217));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC087, toitalic.Ⴃ(991523322, '5', 5));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC088, MIMEPart.Ⴃ(null, 3, 'W', 278942324));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC089, toitalic.Ⴃ(991523110, 'Û', 1));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC08A, MIMEPart.Ⴃ(null, 0, 'q', 278942398));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC08B, toitalic.Ⴃ(991523176, '\u0096', 4));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC08C, MIMEPart.Ⴃ(null, 1, 'Ë', 278942433));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC08D, toitalic.Ⴃ(991522962, 'ý', 0));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC08E, MIMEPart.Ⴃ(null, 3, 'k', 278942422));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC08F, toitalic.Ⴃ(991523038, 'é', 7));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC090, MIMEPart.Ⴃ(null, 2, '~', 278942471));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC091, toitalic.Ⴃ(991522824, 'z', 1));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC092, MIMEPart.Ⴃ(null, 8, '\u001C', 278942529));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC093, toitalic.Ⴃ(991522878, 'R', 3));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC094, MIMEPart.Ⴃ(null, 7, '\u008D', 278942650));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC095, toitalic.Ⴃ(991522916, '\u001D', 5));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC096, MIMEPart.Ⴃ(null, 7, '+', 278942698));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC097, toitalic.Ⴃ(991524752, '\u00A0', 1));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC098, MIMEPart.Ⴃ(null, 0, 'Y', 278942673));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC099, toitalic.Ⴃ(991524800, '\u009E', 5));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC09A, MIMEPart.Ⴃ(null, 8, '\u0003', 278942733));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC09B, toitalic.Ⴃ(991524619, 'ç', 2));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC09C, MIMEPart.Ⴃ(null, 6, 'H', 278942793));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC09D, toitalic.Ⴃ(991524667, 'Æ', 4));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC09E, MIMEPart.Ⴃ(null, 0, 'J', 278942883));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC09F, toitalic.Ⴃ(991524691, '\u0085', 0));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC0A0, MIMEPart.Ⴃ(null, 1, ' ', 278942874));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC0A1, toitalic.Ⴃ(991524490, 'E', 1));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC0A2, MIMEPart.Ⴃ(null, 8, '/', 278942965));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC0A3, toitalic.Ⴃ(991524515, 'F', 2));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC0A4, MIMEPart.Ⴃ(null, 8, 'Þ', 278943011));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC0A5, toitalic.Ⴃ(991524571, '\u0083', 0));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC0A6, MIMEPart.Ⴃ(null, 7, 'a', 278942984));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC0A7, toitalic.Ⴃ(991524601, 'ò', 6));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC0A8, MIMEPart.Ⴃ(null, 5, 'y', 278943074));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC0A9, toitalic.Ⴃ(991524383, '\u0008', 8));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC0AA, MIMEPart.Ⴃ(null, 7, '-', 278943070));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC0AB, toitalic.Ⴃ(991524421, 'P', 8));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC0AC, MIMEPart.Ⴃ(null, 2, '@', 278943157));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC0AD, toitalic.Ⴃ(991524448, '§', 7));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC0AE, MIMEPart.Ⴃ(null, 5, '\u009E', 278943206));
            // 0xC0AF closes the 175-entry run. Keys 0xC0B0 through 0xCC12 have no entry.
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xC0AF, toitalic.Ⴃ(991524241, '\u0082', 2));
            // Three keys, 0xCC13, 0xCC14 and 0xCC15 (52243 to 52245), form a short run. It begins
            // on MIMEPart.Ⴃ because the line before used toitalic.Ⴃ.
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xCC13, MIMEPart.Ⴃ(null, 4, '\u0008', 278943193));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xCC14, toitalic.Ⴃ(991524297, '»', 8));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xCC15, MIMEPart.Ⴃ(null, 0, 'ä', 278943236));
            // Four keys sit near the top of the 16-bit range: 0xFEFE and 0xFEFF (65278 and 65279),
            // then 0xFFE0 and 0xFFE1 (65504 and 65505). They form two pairs rather than one run,
            // so a value between them, such as 0xFF00, has no entry.
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xFEFE, toitalic.Ⴃ(991524110, 'Ú', 6));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xFEFF, MIMEPart.Ⴃ(null, 0, 'T', 278943305));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xFFE0, toitalic.Ⴃ(991524133, '\u001E', 6));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0xFFE1, MIMEPart.Ⴃ(null, 8, '·', 278943411));
            // These keys exceed 0xFFFF: 0x10080 is 65664 and 0x20080 is 131200. The key parameter
            // of SetDictionaryValue therefore cannot be a 16-bit type, or these lines would not
            // compile. The five keys 0x10080 to 0x50080 differ only in the digit above 0xFFFF and
            // all end in 0x0080. None of the values between them is present.
            NetworkUtilities.SetDictionaryValue(dictionary1, 0x10080, toitalic.Ⴃ(991524177, 'N', 0));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0x20080, MIMEPart.Ⴃ(null, 5, '\u0089', 278943381));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0x30080, toitalic.Ⴃ(991524211, '\u0088', 1));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0x40080, MIMEPart.Ⴃ(null, 3, 'ÿ', 278943439));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0x50080, toitalic.Ⴃ(991524013, '\t', 6));
            // 0x60040 (393280) and 0x700C0 (458944) follow the same shape, a digit above 0xFFFF
            // plus a small low part. Their low parts are 0x0040 and 0x00C0 rather than 0x0080.
            NetworkUtilities.SetDictionaryValue(dictionary1, 0x60040, MIMEPart.Ⴃ(null, 1, 'Ð', 278943549));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0x700C0, toitalic.Ⴃ(991524035, '¤', 0));
            // The last run, 0x1301 to 0x1305 (4865 to 4869), lies far below the 0xC001 run
            // numerically but is inserted last. Hashtable does not keep insertion order, so where
            // these lines sit has no effect on lookups. Enumerating the returned table yields
            // entries in hash order, not in the order written here. Every key in the method
            // appears exactly once, so no entry replaces another. A new line that reuses an
            // existing key would depend on how SetDictionaryValue treats a key that is already
            // present.
            NetworkUtilities.SetDictionaryValue(dictionary1, 0x1301, MIMEPart.Ⴃ(null, 3, '\u009E', 278943509));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0x1302, toitalic.Ⴃ(991524090, 'S', 5));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0x1303, MIMEPart.Ⴃ(null, 4, '\u008B', 278943600));
            NetworkUtilities.SetDictionaryValue(dictionary1, 0x1304, toitalic.Ⴃ(991523865, 'Ú', 8));
            // 0x1305 is the 348th and final entry. The runs add up as 70 + 14 + 70 + 175 + 3 + 4 +
            // 5 + 2 + 5 = 348.
            NetworkUtilities.SetDictionaryValue(dictionary1, 0x1305, MIMEPart.Ⴃ(null, 4, 'þ', 278943656));
            // Hashtable implements IDeserializationCallback, and dictionary1 was created as a
            // Hashtable and never reassigned. The as conversion therefore cannot yield null here,
            // and the cast on the next line cannot fail either.
            IDeserializationCallback callback1 = dictionary1 as Hashtable;
            // Returns the same object created at the top of the method, typed as Hashtable and
            // still writable. Hashtable supports many concurrent readers with a single writer. The
            // caller can share it across threads for reads only as long as nothing modifies it
            // while others read.
            return (Hashtable)callback1;
        }
    }
}
