/*
 * Builds a lookup table from integer keys to values by filling a fresh
 * MelmeTro.core.j2cs.JavaHashtable with 348 entries. Each key is written as a literal, and each
 * value comes from a call to one of two Ⴃ methods, one on MelmeTro.Formatters.toitalic and one on
 * MelmeTro.core.MIMEPart, which strictly alternate from one line to the next. The method reads and
 * writes no fields of CacheEntry, and the table stays in a local until it is returned. Every
 * insertion goes through NetworkHelper.SetValue, so any rule about how an entry is stored belongs
 * to that helper and not to this code.
 */
namespace DataAccess {
    internal sealed partial class CacheEntry {
        /// <summary>
        /// Static and parameterless, so it can be called before any CacheEntry exists. Each call
        /// allocates a new table and repeats all 348 value calls, so callers that look keys up
        /// often should keep the returned table rather than rebuild it. Keys come in runs: 1–70,
        /// 96–109, 128–197, 49153–49327, 52243–52245, the pairs 65278–65279 and 65504–65505, seven
        /// keys from 65664 to 458944, and last 4865–4869. Keys between runs, such as 71 to 95, get
        /// no entry. No key is passed to SetValue twice, so a new line must use a key not already
        /// listed. If any value call throws, the exception leaves this method and the half-filled
        /// table is dropped with it.
        /// </summary>
        internal static MelmeTro.core.j2cs.JavaHashtable BuildCodeTable() {
            // Created empty and filled only by the calls below. Nothing else holds a reference to
            // it before the return, so the order in which it is filled cannot be seen from
            // outside.
            MelmeTro.core.j2cs.JavaHashtable table = new MelmeTro.core.j2cs.JavaHashtable();
            // Each line pairs one literal key with one computed value. The value call runs first,
            // as an argument, and its result is then handed with the key to
            // NetworkHelper.SetValue. Moving a call to another line therefore stores its result
            // under a different key. Lines alternate between the toitalic form, which takes an
            // int, a char and an int, and the MIMEPart form, which takes null, an int, a char and
            // an int. This line starts the pattern with toitalic, so within this first run odd
            // keys take toitalic values.
            NetworkHelper.SetValue(table, 1, MelmeTro.Formatters.toitalic.Ⴃ(991517943, 'L', 7));
            // Every MIMEPart call in the table passes null as its first argument. The other three
            // arguments vary per entry and must stay together with the key on the same line.
            NetworkHelper.SetValue(table, 2, MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'k', 278924864));
            NetworkHelper.SetValue(table, 3, MelmeTro.Formatters.toitalic.Ⴃ(991517718, '}', 5));
            NetworkHelper.SetValue(table, 4, MelmeTro.core.MIMEPart.Ⴃ(null, 3, '(', 278924960));
            NetworkHelper.SetValue(table, 5, MelmeTro.Formatters.toitalic.Ⴃ(991517768, 'J', 5));
            NetworkHelper.SetValue(table, 6, MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u0012', 278924933));
            NetworkHelper.SetValue(table, 7, MelmeTro.Formatters.toitalic.Ⴃ(991517799, '¦', 6));
            NetworkHelper.SetValue(table, 8, MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'd', 278925045));
            NetworkHelper.SetValue(table, 9, MelmeTro.Formatters.toitalic.Ⴃ(991515521, '_', 5));
            NetworkHelper.SetValue(table, 10, MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'w', 278925095));
            NetworkHelper.SetValue(table, 11, MelmeTro.Formatters.toitalic.Ⴃ(991515577, '\u008E', 1));
            NetworkHelper.SetValue(table, 12, MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\u008F', 278925075));
            NetworkHelper.SetValue(table, 13, MelmeTro.Formatters.toitalic.Ⴃ(991515630, '\\', 6));
            NetworkHelper.SetValue(table, 14, MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\u0004', 278933557));
            NetworkHelper.SetValue(table, 15, MelmeTro.Formatters.toitalic.Ⴃ(991515207, '\u0006', 3));
            NetworkHelper.SetValue(table, 16, MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'ö', 278933605));
            NetworkHelper.SetValue(table, 17, MelmeTro.Formatters.toitalic.Ⴃ(991515030, '¥', 0));
            NetworkHelper.SetValue(table, 18, MelmeTro.core.MIMEPart.Ⴃ(null, 0, '\u001A', 278933640));
            NetworkHelper.SetValue(table, 19, MelmeTro.Formatters.toitalic.Ⴃ(991515097, 'm', 0));
            NetworkHelper.SetValue(table, 20, MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'i', 278933905));
            NetworkHelper.SetValue(table, 21, MelmeTro.Formatters.toitalic.Ⴃ(991514968, 'I', 5));
            NetworkHelper.SetValue(table, 22, MelmeTro.core.MIMEPart.Ⴃ(null, 5, '.', 278933952));
            NetworkHelper.SetValue(table, 23, MelmeTro.Formatters.toitalic.Ⴃ(991514996, 'ç', 1));
            NetworkHelper.SetValue(table, 24, MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'Z', 278934064));
            NetworkHelper.SetValue(table, 25, MelmeTro.Formatters.toitalic.Ⴃ(991514790, '+', 5));
            NetworkHelper.SetValue(table, 26, MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'Ö', 278934123));
            NetworkHelper.SetValue(table, 27, MelmeTro.Formatters.toitalic.Ⴃ(991514837, '*', 7));
            NetworkHelper.SetValue(table, 28, MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'K', 278934082));
            NetworkHelper.SetValue(table, 29, MelmeTro.Formatters.toitalic.Ⴃ(991514626, '°', 3));
            NetworkHelper.SetValue(table, 30, MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'L', 278934149));
            NetworkHelper.SetValue(table, 31, MelmeTro.Formatters.toitalic.Ⴃ(991514713, '\\', 8));
            NetworkHelper.SetValue(table, 32, MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u008B', 278934243));
            NetworkHelper.SetValue(table, 33, MelmeTro.Formatters.toitalic.Ⴃ(991516439, 'G', 6));
            NetworkHelper.SetValue(table, 34, MelmeTro.core.MIMEPart.Ⴃ(null, 0, '\n', 278934440));
            NetworkHelper.SetValue(table, 35, MelmeTro.Formatters.toitalic.Ⴃ(991516371, ']', 5));
            NetworkHelper.SetValue(table, 36, MelmeTro.core.MIMEPart.Ⴃ(null, 3, '!', 278934470));
            NetworkHelper.SetValue(table, 37, MelmeTro.Formatters.toitalic.Ⴃ(991516274, ':', 6));
            NetworkHelper.SetValue(table, 38, MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'Õ', 278934838));
            NetworkHelper.SetValue(table, 39, MelmeTro.Formatters.toitalic.Ⴃ(991516066, 'µ', 8));
            NetworkHelper.SetValue(table, 40, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'Ò', 278934926));
            NetworkHelper.SetValue(table, 41, MelmeTro.Formatters.toitalic.Ⴃ(991515908, '.', 6));
            NetworkHelper.SetValue(table, 42, MelmeTro.core.MIMEPart.Ⴃ(null, 3, '-', 278935035));
            NetworkHelper.SetValue(table, 43, MelmeTro.Formatters.toitalic.Ⴃ(991515952, '²', 3));
            NetworkHelper.SetValue(table, 44, MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'à', 278935083));
            NetworkHelper.SetValue(table, 45, MelmeTro.Formatters.toitalic.Ⴃ(991516013, 'Ë', 1));
            NetworkHelper.SetValue(table, 46, MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'Q', 278935054));
            NetworkHelper.SetValue(table, 47, MelmeTro.Formatters.toitalic.Ⴃ(991515781, 'Q', 6));
            NetworkHelper.SetValue(table, 48, MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'F', 278935145));
            NetworkHelper.SetValue(table, 49, MelmeTro.Formatters.toitalic.Ⴃ(991515839, '\u0019', 4));
            NetworkHelper.SetValue(table, 50, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'ä', 278935131));
            NetworkHelper.SetValue(table, 51, MelmeTro.Formatters.toitalic.Ⴃ(991515878, '¢', 7));
            NetworkHelper.SetValue(table, 52, MelmeTro.core.MIMEPart.Ⴃ(null, 7, '6', 278935219));
            NetworkHelper.SetValue(table, 53, MelmeTro.Formatters.toitalic.Ⴃ(991515688, '\u0087', 7));
            NetworkHelper.SetValue(table, 54, MelmeTro.core.MIMEPart.Ⴃ(null, 0, '¦', 278935264));
            NetworkHelper.SetValue(table, 55, MelmeTro.Formatters.toitalic.Ⴃ(991515770, '¨', 3));
            NetworkHelper.SetValue(table, 56, MelmeTro.core.MIMEPart.Ⴃ(null, 3, '±', 278935260));
            NetworkHelper.SetValue(table, 57, MelmeTro.Formatters.toitalic.Ⴃ(991521712, 'ß', 2));
            NetworkHelper.SetValue(table, 58, MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'Å', 278935310));
            NetworkHelper.SetValue(table, 59, MelmeTro.Formatters.toitalic.Ⴃ(991521429, '¢', 8));
            NetworkHelper.SetValue(table, 60, MelmeTro.core.MIMEPart.Ⴃ(null, 1, '\u000F', 278935439));
            NetworkHelper.SetValue(table, 61, MelmeTro.Formatters.toitalic.Ⴃ(991521456, '\'', 1));
            NetworkHelper.SetValue(table, 62, MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'Â', 278935522));
            NetworkHelper.SetValue(table, 63, MelmeTro.Formatters.toitalic.Ⴃ(991521519, '\u0011', 5));
            NetworkHelper.SetValue(table, 64, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'o', 278935755));
            NetworkHelper.SetValue(table, 65, MelmeTro.Formatters.toitalic.Ⴃ(991521035, '\u008D', 6));
            NetworkHelper.SetValue(table, 66, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'Ï', 278935924));
            NetworkHelper.SetValue(table, 67, MelmeTro.Formatters.toitalic.Ⴃ(991521115, '~', 2));
            NetworkHelper.SetValue(table, 68, MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\u000E', 278936086));
            NetworkHelper.SetValue(table, 69, MelmeTro.Formatters.toitalic.Ⴃ(991520781, '9', 3));
            // Key 70 closes the first run, which holds 70 − 1 + 1 = 70 keys. Because the run has
            // an even length, it starts on toitalic and ends on MIMEPart, so the next line resumes
            // with toitalic.
            NetworkHelper.SetValue(table, 70, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'Õ', 278936140));
            // The second run starts at 96, not 71, so keys 71 through 95 have no entry. It covers
            // 96 to 109, which is 109 − 96 + 1 = 14 keys. It starts on toitalic at an even key, so
            // in this run even keys take toitalic values and odd keys take MIMEPart values, the
            // reverse of the first run.
            NetworkHelper.SetValue(table, 96, MelmeTro.Formatters.toitalic.Ⴃ(991520863, 'o', 5));
            NetworkHelper.SetValue(table, 97, MelmeTro.core.MIMEPart.Ⴃ(null, 4, '~', 278936196));
            NetworkHelper.SetValue(table, 98, MelmeTro.Formatters.toitalic.Ⴃ(991522732, '\u0001', 3));
            NetworkHelper.SetValue(table, 99, MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'Û', 278936417));
            NetworkHelper.SetValue(table, 100, MelmeTro.Formatters.toitalic.Ⴃ(991522778, '¯', 6));
            NetworkHelper.SetValue(table, 101, MelmeTro.core.MIMEPart.Ⴃ(null, 3, '×', 278936407));
            NetworkHelper.SetValue(table, 102, MelmeTro.Formatters.toitalic.Ⴃ(991522489, '\\', 8));
            NetworkHelper.SetValue(table, 103, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '·', 278936583));
            NetworkHelper.SetValue(table, 104, MelmeTro.Formatters.toitalic.Ⴃ(991522543, '\u0008', 6));
            NetworkHelper.SetValue(table, 105, MelmeTro.core.MIMEPart.Ⴃ(null, 4, '·', 278936692));
            NetworkHelper.SetValue(table, 106, MelmeTro.Formatters.toitalic.Ⴃ(991522365, '¦', 1));
            NetworkHelper.SetValue(table, 107, MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'É', 278936727));
            NetworkHelper.SetValue(table, 108, MelmeTro.Formatters.toitalic.Ⴃ(991522423, '\u0093', 2));
            NetworkHelper.SetValue(table, 109, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'Ï', 278936934));
            // The third run covers 128 to 197, after a gap from 110 to 127. It holds 197 − 128 + 1
            // = 70 keys. It again starts on toitalic at an even key, so even keys keep taking
            // toitalic values until 197, which takes a MIMEPart value.
            NetworkHelper.SetValue(table, 128, MelmeTro.Formatters.toitalic.Ⴃ(991522128, '\u008D', 8));
            NetworkHelper.SetValue(table, 129, MelmeTro.core.MIMEPart.Ⴃ(null, 3, '³', 278937386));
            NetworkHelper.SetValue(table, 130, MelmeTro.Formatters.toitalic.Ⴃ(991521931, 'Y', 2));
            NetworkHelper.SetValue(table, 131, MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'Â', 278937372));
            NetworkHelper.SetValue(table, 132, MelmeTro.Formatters.toitalic.Ⴃ(991521955, 'c', 5));
            NetworkHelper.SetValue(table, 133, MelmeTro.core.MIMEPart.Ⴃ(null, 3, '©', 278937416));
            NetworkHelper.SetValue(table, 134, MelmeTro.Formatters.toitalic.Ⴃ(991522005, '\u008A', 0));
            NetworkHelper.SetValue(table, 135, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\u0015', 278937533));
            NetworkHelper.SetValue(table, 136, MelmeTro.Formatters.toitalic.Ⴃ(991521796, '\u0084', 1));
            NetworkHelper.SetValue(table, 137, MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'ì', 278937568));
            NetworkHelper.SetValue(table, 138, MelmeTro.Formatters.toitalic.Ⴃ(991521843, ';', 7));
            NetworkHelper.SetValue(table, 139, MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'Z', 278937563));
            NetworkHelper.SetValue(table, 140, MelmeTro.Formatters.toitalic.Ⴃ(991521902, '¬', 6));
            NetworkHelper.SetValue(table, 141, MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'õ', 278929456));
            NetworkHelper.SetValue(table, 142, MelmeTro.Formatters.toitalic.Ⴃ(991519620, 'À', 4));
            NetworkHelper.SetValue(table, 143, MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'Õ', 278929519));
            NetworkHelper.SetValue(table, 144, MelmeTro.Formatters.toitalic.Ⴃ(991519677, '3', 5));
            NetworkHelper.SetValue(table, 145, MelmeTro.core.MIMEPart.Ⴃ(null, 8, '(', 278929491));
            NetworkHelper.SetValue(table, 146, MelmeTro.Formatters.toitalic.Ⴃ(991519702, '¦', 2));
            NetworkHelper.SetValue(table, 147, MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\u0091', 278929586));
            NetworkHelper.SetValue(table, 148, MelmeTro.Formatters.toitalic.Ⴃ(991519492, 'ð', 8));
            NetworkHelper.SetValue(table, 149, MelmeTro.core.MIMEPart.Ⴃ(null, 0, '\\', 278929632));
            NetworkHelper.SetValue(table, 150, MelmeTro.Formatters.toitalic.Ⴃ(991519550, 'â', 6));
            NetworkHelper.SetValue(table, 151, MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\u0096', 278929625));
            NetworkHelper.SetValue(table, 152, MelmeTro.Formatters.toitalic.Ⴃ(991519575, 'Ì', 8));
            NetworkHelper.SetValue(table, 153, MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'É', 278929713));
            NetworkHelper.SetValue(table, 154, MelmeTro.Formatters.toitalic.Ⴃ(991519601, '|', 6));
            NetworkHelper.SetValue(table, 155, MelmeTro.core.MIMEPart.Ⴃ(null, 0, '°', 278929773));
            NetworkHelper.SetValue(table, 156, MelmeTro.Formatters.toitalic.Ⴃ(991519404, '\u0007', 2));
            NetworkHelper.SetValue(table, 157, MelmeTro.core.MIMEPart.Ⴃ(null, 0, '\u0092', 278929754));
            NetworkHelper.SetValue(table, 158, MelmeTro.Formatters.toitalic.Ⴃ(991519188, '}', 5));
            NetworkHelper.SetValue(table, 159, MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'Ü', 278929973));
            NetworkHelper.SetValue(table, 160, MelmeTro.Formatters.toitalic.Ⴃ(991518991, '\u0083', 1));
            NetworkHelper.SetValue(table, 161, MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'Ú', 278930023));
            NetworkHelper.SetValue(table, 162, MelmeTro.Formatters.toitalic.Ⴃ(991519033, '\u0091', 5));
            NetworkHelper.SetValue(table, 163, MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u008C', 278930006));
            NetworkHelper.SetValue(table, 164, MelmeTro.Formatters.toitalic.Ⴃ(991519077, 'R', 8));
            NetworkHelper.SetValue(table, 165, MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'Û', 278930048));
            NetworkHelper.SetValue(table, 166, MelmeTro.Formatters.toitalic.Ⴃ(991518874, 'ò', 1));
            NetworkHelper.SetValue(table, 167, MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'É', 278930164));
            NetworkHelper.SetValue(table, 168, MelmeTro.Formatters.toitalic.Ⴃ(991518920, '\u001D', 0));
            NetworkHelper.SetValue(table, 169, MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'Á', 278930221));
            NetworkHelper.SetValue(table, 170, MelmeTro.Formatters.toitalic.Ⴃ(991518948, 'h', 1));
            NetworkHelper.SetValue(table, 171, MelmeTro.core.MIMEPart.Ⴃ(null, 1, '\u001C', 278930201));
            NetworkHelper.SetValue(table, 172, MelmeTro.Formatters.toitalic.Ⴃ(991518739, '>', 1));
            NetworkHelper.SetValue(table, 173, MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'F', 278930243));
            NetworkHelper.SetValue(table, 174, MelmeTro.Formatters.toitalic.Ⴃ(991518790, '\u0006', 5));
            NetworkHelper.SetValue(table, 175, MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'k', 278930354));
            NetworkHelper.SetValue(table, 176, MelmeTro.Formatters.toitalic.Ⴃ(991518842, '<', 6));
            NetworkHelper.SetValue(table, 177, MelmeTro.core.MIMEPart.Ⴃ(null, 1, '+', 278930320));
            NetworkHelper.SetValue(table, 178, MelmeTro.Formatters.toitalic.Ⴃ(991520663, 'Ï', 7));
            NetworkHelper.SetValue(table, 179, MelmeTro.core.MIMEPart.Ⴃ(null, 8, '[', 278930429));
            NetworkHelper.SetValue(table, 180, MelmeTro.Formatters.toitalic.Ⴃ(991520705, '\t', 0));
            NetworkHelper.SetValue(table, 181, MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\\', 278930467));
            NetworkHelper.SetValue(table, 182, MelmeTro.Formatters.toitalic.Ⴃ(991520765, '(', 4));
            NetworkHelper.SetValue(table, 183, MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'L', 278930456));
            NetworkHelper.SetValue(table, 184, MelmeTro.Formatters.toitalic.Ⴃ(991520533, '<', 3));
            NetworkHelper.SetValue(table, 185, MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\u0088', 278930506));
            NetworkHelper.SetValue(table, 186, MelmeTro.Formatters.toitalic.Ⴃ(991520586, 's', 4));
            NetworkHelper.SetValue(table, 187, MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'É', 278930593));
            NetworkHelper.SetValue(table, 188, MelmeTro.Formatters.toitalic.Ⴃ(991520637, 'ô', 3));
            NetworkHelper.SetValue(table, 189, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\\', 278930668));
            NetworkHelper.SetValue(table, 190, MelmeTro.Formatters.toitalic.Ⴃ(991520422, '\u0081', 5));
            NetworkHelper.SetValue(table, 191, MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'å', 278930646));
            NetworkHelper.SetValue(table, 192, MelmeTro.Formatters.toitalic.Ⴃ(991520468, '\u0097', 3));
            NetworkHelper.SetValue(table, 193, MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'æ', 278930691));
            NetworkHelper.SetValue(table, 194, MelmeTro.Formatters.toitalic.Ⴃ(991520256, '\u0080', 7));
            NetworkHelper.SetValue(table, 195, MelmeTro.core.MIMEPart.Ⴃ(null, 8, '2', 278930809));
            NetworkHelper.SetValue(table, 196, MelmeTro.Formatters.toitalic.Ⴃ(991520329, '¬', 1));
            NetworkHelper.SetValue(table, 197, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '!', 278930851));
            // The longest run starts here and covers 49153 through 49327, which is 49327 − 49153 +
            // 1 = 175 keys. Between 198 and 49152, only the five keys added at the end of the
            // method have entries. Key 49153 is odd and takes a toitalic value, so in this run odd
            // keys take toitalic values and even keys take MIMEPart values.
            NetworkHelper.SetValue(table, 49153, MelmeTro.Formatters.toitalic.Ⴃ(991520376, 'Ê', 4));
            NetworkHelper.SetValue(table, 49154, MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\u0006', 278930924));
            NetworkHelper.SetValue(table, 49155, MelmeTro.Formatters.toitalic.Ⴃ(991520146, '\u009D', 6));
            NetworkHelper.SetValue(table, 49156, MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'c', 278930892));
            NetworkHelper.SetValue(table, 49157, MelmeTro.Formatters.toitalic.Ⴃ(991520192, 'c', 4));
            NetworkHelper.SetValue(table, 49158, MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'G', 278931007));
            NetworkHelper.SetValue(table, 49159, MelmeTro.Formatters.toitalic.Ⴃ(991520241, '`', 4));
            NetworkHelper.SetValue(table, 49160, MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'Þ', 278931051));
            NetworkHelper.SetValue(table, 49161, MelmeTro.Formatters.toitalic.Ⴃ(991520032, '\u009F', 1));
            NetworkHelper.SetValue(table, 49162, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\u0083', 278931035));
            NetworkHelper.SetValue(table, 49163, MelmeTro.Formatters.toitalic.Ⴃ(991520080, '÷', 1));
            NetworkHelper.SetValue(table, 49164, MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'à', 278931077));
            NetworkHelper.SetValue(table, 49165, MelmeTro.Formatters.toitalic.Ⴃ(991520119, '§', 0));
            NetworkHelper.SetValue(table, 49166, MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'Û', 278931198));
            NetworkHelper.SetValue(table, 49167, MelmeTro.Formatters.toitalic.Ⴃ(991519911, '\\', 2));
            NetworkHelper.SetValue(table, 49168, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'Ç', 278931156));
            NetworkHelper.SetValue(table, 49169, MelmeTro.Formatters.toitalic.Ⴃ(991519958, '\u0090', 6));
            NetworkHelper.SetValue(table, 49170, MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u0092', 278931212));
            NetworkHelper.SetValue(table, 49171, MelmeTro.Formatters.toitalic.Ⴃ(991519752, '¤', 2));
            NetworkHelper.SetValue(table, 49172, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\n', 278931327));
            NetworkHelper.SetValue(table, 49173, MelmeTro.Formatters.toitalic.Ⴃ(991519805, '\u0089', 5));
            NetworkHelper.SetValue(table, 49174, MelmeTro.core.MIMEPart.Ⴃ(null, 3, '\u0002', 278931368));
            NetworkHelper.SetValue(table, 49175, MelmeTro.Formatters.toitalic.Ⴃ(991519828, 'Ø', 5));
            NetworkHelper.SetValue(table, 49176, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'h', 278931330));
            NetworkHelper.SetValue(table, 49177, MelmeTro.Formatters.toitalic.Ⴃ(991525768, '\u0019', 6));
            NetworkHelper.SetValue(table, 49178, MelmeTro.core.MIMEPart.Ⴃ(null, 0, '\u0081', 278931443));
            NetworkHelper.SetValue(table, 49179, MelmeTro.Formatters.toitalic.Ⴃ(991525812, '8', 8));
            NetworkHelper.SetValue(table, 49180, MelmeTro.core.MIMEPart.Ⴃ(null, 0, '\u0093', 278931500));
            NetworkHelper.SetValue(table, 49181, MelmeTro.Formatters.toitalic.Ⴃ(991525864, 'Ã', 7));
            NetworkHelper.SetValue(table, 49182, MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\t', 278931477));
            NetworkHelper.SetValue(table, 49183, MelmeTro.Formatters.toitalic.Ⴃ(991525659, '\u000F', 0));
            NetworkHelper.SetValue(table, 49184, MelmeTro.core.MIMEPart.Ⴃ(null, 1, '\u0019', 278931532));
            NetworkHelper.SetValue(table, 49185, MelmeTro.Formatters.toitalic.Ⴃ(991525699, '.', 8));
            NetworkHelper.SetValue(table, 49186, MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'ù', 278931644));
            NetworkHelper.SetValue(table, 49187, MelmeTro.Formatters.toitalic.Ⴃ(991525754, ';', 1));
            NetworkHelper.SetValue(table, 49188, MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\u0080', 278931693));
            NetworkHelper.SetValue(table, 49189, MelmeTro.Formatters.toitalic.Ⴃ(991525540, '©', 8));
            NetworkHelper.SetValue(table, 49190, MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\u0093', 278931668));
            NetworkHelper.SetValue(table, 49191, MelmeTro.Formatters.toitalic.Ⴃ(991525594, 'ò', 4));
            NetworkHelper.SetValue(table, 49192, MelmeTro.core.MIMEPart.Ⴃ(null, 2, '0', 278931712));
            NetworkHelper.SetValue(table, 49193, MelmeTro.Formatters.toitalic.Ⴃ(991525379, '\u001A', 2));
            NetworkHelper.SetValue(table, 49194, MelmeTro.core.MIMEPart.Ⴃ(null, 1, '+', 278931826));
            NetworkHelper.SetValue(table, 49195, MelmeTro.Formatters.toitalic.Ⴃ(991525427, 'ä', 2));
            NetworkHelper.SetValue(table, 49196, MelmeTro.core.MIMEPart.Ⴃ(null, 7, '~', 278931876));
            NetworkHelper.SetValue(table, 49197, MelmeTro.Formatters.toitalic.Ⴃ(991525478, '«', 4));
            NetworkHelper.SetValue(table, 49198, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\u008C', 278931856));
            NetworkHelper.SetValue(table, 49199, MelmeTro.Formatters.toitalic.Ⴃ(991525265, '¢', 5));
            NetworkHelper.SetValue(table, 49200, MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\u0087', 278931916));
            NetworkHelper.SetValue(table, 49201, MelmeTro.Formatters.toitalic.Ⴃ(991525316, 'U', 3));
            NetworkHelper.SetValue(table, 49202, MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'r', 278932021));
            NetworkHelper.SetValue(table, 49203, MelmeTro.Formatters.toitalic.Ⴃ(991525365, 'b', 2));
            NetworkHelper.SetValue(table, 49204, MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'v', 278932071));
            NetworkHelper.SetValue(table, 49205, MelmeTro.Formatters.toitalic.Ⴃ(991525157, '\u008D', 4));
            NetworkHelper.SetValue(table, 49206, MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'O', 278932048));
            NetworkHelper.SetValue(table, 49207, MelmeTro.Formatters.toitalic.Ⴃ(991525213, 'q', 2));
            NetworkHelper.SetValue(table, 49208, MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'á', 278932102));
            NetworkHelper.SetValue(table, 49209, MelmeTro.Formatters.toitalic.Ⴃ(991525002, 'Í', 4));
            NetworkHelper.SetValue(table, 49210, MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'ÿ', 278932209));
            NetworkHelper.SetValue(table, 49211, MelmeTro.Formatters.toitalic.Ⴃ(991525039, 'ò', 8));
            NetworkHelper.SetValue(table, 49212, MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u0018', 278932266));
            NetworkHelper.SetValue(table, 49213, MelmeTro.Formatters.toitalic.Ⴃ(991525074, '\u0012', 3));
            NetworkHelper.SetValue(table, 49214, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'u', 278932250));
            NetworkHelper.SetValue(table, 49215, MelmeTro.Formatters.toitalic.Ⴃ(991524873, '\u0001', 4));
            NetworkHelper.SetValue(table, 49216, MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'R', 278932303));
            NetworkHelper.SetValue(table, 49217, MelmeTro.Formatters.toitalic.Ⴃ(991524924, 'e', 6));
            NetworkHelper.SetValue(table, 49218, MelmeTro.core.MIMEPart.Ⴃ(null, 1, '2', 278932410));
            NetworkHelper.SetValue(table, 49219, MelmeTro.Formatters.toitalic.Ⴃ(991524963, 'Ì', 8));
            NetworkHelper.SetValue(table, 49220, MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'é', 278932451));
            NetworkHelper.SetValue(table, 49221, MelmeTro.Formatters.toitalic.Ⴃ(991526812, '²', 7));
            NetworkHelper.SetValue(table, 49222, MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'Á', 278932446));
            NetworkHelper.SetValue(table, 49223, MelmeTro.Formatters.toitalic.Ⴃ(991526856, '\u007F', 3));
            NetworkHelper.SetValue(table, 49224, MelmeTro.core.MIMEPart.Ⴃ(null, 1, '\u001A', 278932490));
            NetworkHelper.SetValue(table, 49225, MelmeTro.Formatters.toitalic.Ⴃ(991526910, 'Ü', 5));
            NetworkHelper.SetValue(table, 49226, MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'Ù', 278932607));
            NetworkHelper.SetValue(table, 49227, MelmeTro.Formatters.toitalic.Ⴃ(991526695, 'ð', 8));
            NetworkHelper.SetValue(table, 49228, MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'y', 278932647));
            NetworkHelper.SetValue(table, 49229, MelmeTro.Formatters.toitalic.Ⴃ(991526740, 'ì', 4));
            NetworkHelper.SetValue(table, 49230, MelmeTro.core.MIMEPart.Ⴃ(null, 0, '5', 278932624));
            NetworkHelper.SetValue(table, 49231, MelmeTro.Formatters.toitalic.Ⴃ(991526538, 'Ñ', 8));
            NetworkHelper.SetValue(table, 49232, MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\u008A', 278932681));
            NetworkHelper.SetValue(table, 49233, MelmeTro.Formatters.toitalic.Ⴃ(991526579, ';', 6));
            NetworkHelper.SetValue(table, 49234, MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'å', 278932792));
            NetworkHelper.SetValue(table, 49235, MelmeTro.Formatters.toitalic.Ⴃ(991526627, '×', 2));
            NetworkHelper.SetValue(table, 49236, MelmeTro.core.MIMEPart.Ⴃ(null, 8, '·', 278932837));
            NetworkHelper.SetValue(table, 49237, MelmeTro.Formatters.toitalic.Ⴃ(991526425, 'Ô', 8));
            NetworkHelper.SetValue(table, 49238, MelmeTro.core.MIMEPart.Ⴃ(null, 1, '2', 278932829));
            NetworkHelper.SetValue(table, 49239, MelmeTro.Formatters.toitalic.Ⴃ(991526476, '\u0008', 2));
            NetworkHelper.SetValue(table, 49240, MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'ß', 278932874));
            NetworkHelper.SetValue(table, 49241, MelmeTro.Formatters.toitalic.Ⴃ(991526521, 'R', 7));
            NetworkHelper.SetValue(table, 49242, MelmeTro.core.MIMEPart.Ⴃ(null, 7, '¡', 278932984));
            NetworkHelper.SetValue(table, 49243, MelmeTro.Formatters.toitalic.Ⴃ(991526311, '\u0001', 8));
            NetworkHelper.SetValue(table, 49244, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'È', 278933036));
            NetworkHelper.SetValue(table, 49245, MelmeTro.Formatters.toitalic.Ⴃ(991526361, '®', 6));
            NetworkHelper.SetValue(table, 49246, MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\0', 278933014));
            NetworkHelper.SetValue(table, 49247, MelmeTro.Formatters.toitalic.Ⴃ(991526149, '³', 6));
            NetworkHelper.SetValue(table, 49248, MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\0', 278933070));
            NetworkHelper.SetValue(table, 49249, MelmeTro.Formatters.toitalic.Ⴃ(991526194, '\u0015', 6));
            NetworkHelper.SetValue(table, 49250, MelmeTro.core.MIMEPart.Ⴃ(null, 0, '\u001B', 278933172));
            NetworkHelper.SetValue(table, 49251, MelmeTro.Formatters.toitalic.Ⴃ(991526254, 'L', 8));
            NetworkHelper.SetValue(table, 49252, MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'É', 278933218));
            NetworkHelper.SetValue(table, 49253, MelmeTro.Formatters.toitalic.Ⴃ(991526049, 'Q', 8));
            NetworkHelper.SetValue(table, 49254, MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\u0010', 278933209));
            NetworkHelper.SetValue(table, 49255, MelmeTro.Formatters.toitalic.Ⴃ(991526083, 'o', 6));
            NetworkHelper.SetValue(table, 49256, MelmeTro.core.MIMEPart.Ⴃ(null, 1, '\u0082', 278933248));
            NetworkHelper.SetValue(table, 49257, MelmeTro.Formatters.toitalic.Ⴃ(991526132, '3', 1));
            NetworkHelper.SetValue(table, 49258, MelmeTro.core.MIMEPart.Ⴃ(null, 2, '¡', 278933363));
            NetworkHelper.SetValue(table, 49259, MelmeTro.Formatters.toitalic.Ⴃ(991525933, 'X', 8));
            NetworkHelper.SetValue(table, 49260, MelmeTro.core.MIMEPart.Ⴃ(null, 5, '±', 278933416));
            NetworkHelper.SetValue(table, 49261, MelmeTro.Formatters.toitalic.Ⴃ(991525974, 'Î', 7));
            NetworkHelper.SetValue(table, 49262, MelmeTro.core.MIMEPart.Ⴃ(null, 1, '\u009A', 278933404));
            NetworkHelper.SetValue(table, 49263, MelmeTro.Formatters.toitalic.Ⴃ(991523712, 'ô', 1));
            NetworkHelper.SetValue(table, 49264, MelmeTro.core.MIMEPart.Ⴃ(null, 8, '0', 278933445));
            NetworkHelper.SetValue(table, 49265, MelmeTro.Formatters.toitalic.Ⴃ(991523766, ',', 7));
            NetworkHelper.SetValue(table, 49266, MelmeTro.core.MIMEPart.Ⴃ(null, 4, '<', 278941751));
            NetworkHelper.SetValue(table, 49267, MelmeTro.Formatters.toitalic.Ⴃ(991523819, '¦', 8));
            NetworkHelper.SetValue(table, 49268, MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\u0093', 278941811));
            NetworkHelper.SetValue(table, 49269, MelmeTro.Formatters.toitalic.Ⴃ(991523631, '\u000B', 4));
            NetworkHelper.SetValue(table, 49270, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '¦', 278941860));
            NetworkHelper.SetValue(table, 49271, MelmeTro.Formatters.toitalic.Ⴃ(991523664, '\\', 0));
            NetworkHelper.SetValue(table, 49272, MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'T', 278941844));
            NetworkHelper.SetValue(table, 49273, MelmeTro.Formatters.toitalic.Ⴃ(991523458, '%', 4));
            NetworkHelper.SetValue(table, 49274, MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u0086', 278941918));
            NetworkHelper.SetValue(table, 49275, MelmeTro.Formatters.toitalic.Ⴃ(991523534, 'R', 3));
            NetworkHelper.SetValue(table, 49276, MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'a', 278941961));
            NetworkHelper.SetValue(table, 49277, MelmeTro.Formatters.toitalic.Ⴃ(991523577, ']', 4));
            NetworkHelper.SetValue(table, 49278, MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u001A', 278942079));
            NetworkHelper.SetValue(table, 49279, MelmeTro.Formatters.toitalic.Ⴃ(991523360, '6', 1));
            NetworkHelper.SetValue(table, 49280, MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'ó', 278942117));
            NetworkHelper.SetValue(table, 49281, MelmeTro.Formatters.toitalic.Ⴃ(991523408, 'Ä', 2));
            NetworkHelper.SetValue(table, 49282, MelmeTro.core.MIMEPart.Ⴃ(null, 1, '\u0097', 278942101));
            NetworkHelper.SetValue(table, 49283, MelmeTro.Formatters.toitalic.Ⴃ(991523214, 'é', 8));
            NetworkHelper.SetValue(table, 49284, MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\u0084', 278942175));
            NetworkHelper.SetValue(table, 49285, MelmeTro.Formatters.toitalic.Ⴃ(991523273, 'Á', 2));
            NetworkHelper.SetValue(table, 49286, MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'ñ', 278942222));
            NetworkHelper.SetValue(table, 49287, MelmeTro.Formatters.toitalic.Ⴃ(991523322, 'ì', 5));
            NetworkHelper.SetValue(table, 49288, MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'q', 278942322));
            NetworkHelper.SetValue(table, 49289, MelmeTro.Formatters.toitalic.Ⴃ(991523104, 'Í', 7));
            NetworkHelper.SetValue(table, 49290, MelmeTro.core.MIMEPart.Ⴃ(null, 0, '\n', 278942398));
            NetworkHelper.SetValue(table, 49291, MelmeTro.Formatters.toitalic.Ⴃ(991523181, 'v', 1));
            NetworkHelper.SetValue(table, 49292, MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u008D', 278942439));
            NetworkHelper.SetValue(table, 49293, MelmeTro.Formatters.toitalic.Ⴃ(991522963, '\u0018', 1));
            NetworkHelper.SetValue(table, 49294, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\u009C', 278942419));
            NetworkHelper.SetValue(table, 49295, MelmeTro.Formatters.toitalic.Ⴃ(991523034, 'Û', 3));
            NetworkHelper.SetValue(table, 49296, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'K', 278942470));
            NetworkHelper.SetValue(table, 49297, MelmeTro.Formatters.toitalic.Ⴃ(991522829, 'Æ', 4));
            NetworkHelper.SetValue(table, 49298, MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'G', 278942539));
            NetworkHelper.SetValue(table, 49299, MelmeTro.Formatters.toitalic.Ⴃ(991522876, 'm', 1));
            NetworkHelper.SetValue(table, 49300, MelmeTro.core.MIMEPart.Ⴃ(null, 3, '\u009E', 278942654));
            NetworkHelper.SetValue(table, 49301, MelmeTro.Formatters.toitalic.Ⴃ(991522916, 'Q', 5));
            NetworkHelper.SetValue(table, 49302, MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u009D', 278942703));
            NetworkHelper.SetValue(table, 49303, MelmeTro.Formatters.toitalic.Ⴃ(991524752, '\u0012', 1));
            NetworkHelper.SetValue(table, 49304, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\u0096', 278942679));
            NetworkHelper.SetValue(table, 49305, MelmeTro.Formatters.toitalic.Ⴃ(991524803, 'Ü', 6));
            NetworkHelper.SetValue(table, 49306, MelmeTro.core.MIMEPart.Ⴃ(null, 2, ']', 278942727));
            NetworkHelper.SetValue(table, 49307, MelmeTro.Formatters.toitalic.Ⴃ(991524616, '\u008E', 1));
            NetworkHelper.SetValue(table, 49308, MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'Þ', 278942792));
            NetworkHelper.SetValue(table, 49309, MelmeTro.Formatters.toitalic.Ⴃ(991524663, '¢', 8));
            NetworkHelper.SetValue(table, 49310, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'Ý', 278942880));
            NetworkHelper.SetValue(table, 49311, MelmeTro.Formatters.toitalic.Ⴃ(991524690, 'ë', 1));
            NetworkHelper.SetValue(table, 49312, MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'a', 278942874));
            NetworkHelper.SetValue(table, 49313, MelmeTro.Formatters.toitalic.Ⴃ(991524488, 'Ô', 3));
            NetworkHelper.SetValue(table, 49314, MelmeTro.core.MIMEPart.Ⴃ(null, 4, '×', 278942969));
            NetworkHelper.SetValue(table, 49315, MelmeTro.Formatters.toitalic.Ⴃ(991524516, ']', 5));
            NetworkHelper.SetValue(table, 49316, MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\\', 278943017));
            NetworkHelper.SetValue(table, 49317, MelmeTro.Formatters.toitalic.Ⴃ(991524568, 't', 3));
            NetworkHelper.SetValue(table, 49318, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'Ì', 278942988));
            NetworkHelper.SetValue(table, 49319, MelmeTro.Formatters.toitalic.Ⴃ(991524606, '4', 1));
            NetworkHelper.SetValue(table, 49320, MelmeTro.core.MIMEPart.Ⴃ(null, 3, '\u0016', 278943076));
            NetworkHelper.SetValue(table, 49321, MelmeTro.Formatters.toitalic.Ⴃ(991524373, '#', 2));
            NetworkHelper.SetValue(table, 49322, MelmeTro.core.MIMEPart.Ⴃ(null, 8, '}', 278943057));
            NetworkHelper.SetValue(table, 49323, MelmeTro.Formatters.toitalic.Ⴃ(991524425, '\u000B', 4));
            NetworkHelper.SetValue(table, 49324, MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'ä', 278943158));
            NetworkHelper.SetValue(table, 49325, MelmeTro.Formatters.toitalic.Ⴃ(991524463, 's', 8));
            NetworkHelper.SetValue(table, 49326, MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u0089', 278943201));
            // Last key of the long run. The run has an odd length of 175 entries, so it both
            // starts and ends on toitalic, and the next line continues the alternation with
            // MIMEPart.
            NetworkHelper.SetValue(table, 49327, MelmeTro.Formatters.toitalic.Ⴃ(991524251, '\u0081', 8));
            // Three consecutive keys, 52243 to 52245, follow a gap after 49327. The line-by-line
            // alternation carries straight across the gap, so here the odd keys 52243 and 52245
            // take MIMEPart values and 52244 takes a toitalic value, unlike the odd keys of the
            // run before.
            NetworkHelper.SetValue(table, 52243, MelmeTro.core.MIMEPart.Ⴃ(null, 3, '°', 278943198));
            NetworkHelper.SetValue(table, 52244, MelmeTro.Formatters.toitalic.Ⴃ(991524288, 'è', 1));
            NetworkHelper.SetValue(table, 52245, MelmeTro.core.MIMEPart.Ⴃ(null, 2, '^', 278943238));
            // Two adjacent pairs come next: 65278 and 65279, then 65504 and 65505. In each pair
            // the even key takes a toitalic value and the odd key takes a MIMEPart value.
            NetworkHelper.SetValue(table, 65278, MelmeTro.Formatters.toitalic.Ⴃ(991524109, 'ë', 5));
            NetworkHelper.SetValue(table, 65279, MelmeTro.core.MIMEPart.Ⴃ(null, 8, '[', 278943297));
            NetworkHelper.SetValue(table, 65504, MelmeTro.Formatters.toitalic.Ⴃ(991524134, 'ó', 5));
            NetworkHelper.SetValue(table, 65505, MelmeTro.core.MIMEPart.Ⴃ(null, 8, '®', 278943411));
            // These seven keys are not consecutive and all exceed 65535, so keys must stay at
            // least 32 bits wide. Narrowed to 16 bits they would collide with earlier entries. For
            // example, 65664 − 65536 = 128 and 131200 − 2 × 65536 = 128, and key 128 already has
            // an entry.
            NetworkHelper.SetValue(table, 65664, MelmeTro.Formatters.toitalic.Ⴃ(991524176, '\u0008', 1));
            NetworkHelper.SetValue(table, 131200, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '½', 278943382));
            NetworkHelper.SetValue(table, 196736, MelmeTro.Formatters.toitalic.Ⴃ(991524208, 'X', 2));
            NetworkHelper.SetValue(table, 262272, MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\u000C', 278943432));
            NetworkHelper.SetValue(table, 327808, MelmeTro.Formatters.toitalic.Ⴃ(991524011, '®', 0));
            NetworkHelper.SetValue(table, 393280, MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'L', 278943547));
            NetworkHelper.SetValue(table, 458944, MelmeTro.Formatters.toitalic.Ⴃ(991524037, '\u009A', 6));
            // Five keys, 4865 to 4869, are added last even though they are smaller than every key
            // from 49153 upward. The order of calls here is therefore not ascending key order, and
            // no ordering of the table should be inferred from it. These keys fill part of the gap
            // between 197 and 49153. Here odd keys take MIMEPart values, because the previous line
            // ended on toitalic.
            NetworkHelper.SetValue(table, 4865, MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\'', 278943518));
            NetworkHelper.SetValue(table, 4866, MelmeTro.Formatters.toitalic.Ⴃ(991524095, 'º', 0));
            NetworkHelper.SetValue(table, 4867, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'ë', 278943607));
            NetworkHelper.SetValue(table, 4868, MelmeTro.Formatters.toitalic.Ⴃ(991523857, '½', 0));
            NetworkHelper.SetValue(table, 4869, MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'C', 278943657));
            // Returns the caller's own instance. A new one is built on every call, so a caller
            // that changes it does not affect the table any other caller holds.
            return table;
        }
    }
}
