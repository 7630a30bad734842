/*
 * Builds a text result for this MIRORELFormatter subclass. Format reads up to eight optional
 * string settings from param, keeps a helper-produced default for each one the caller leaves out,
 * and then assembles its output in three ByteBuffer instances plus a separate header string. The
 * first two buffers, bb and bbAlt, are both filled in full on every call, but only one of them is
 * appended into bb2. The choice comes from comparing a normalized form of the sql setting with a
 * helper-produced string. The id value and the elementId derived from it go into many of bb2's
 * pieces, and the return value is the header followed by bb2's text.
 */
using System;
using MelmeTro.core;
using DataAccess;
using TDS.Core;
using nsoftware.IPWorks;
using nsoftware.IPWorksSSH;
using ECertMgr = nsoftware.IPWorks.ECertMgr;

using MelmeTro.core.j2cs;
namespace MelmeTro.Formatters
{
    public partial class yuirte : MIRORELFormatter
    {

        /// <summary>
        /// Returns the string produced by ReturnValueCommand.DecodeTableEntry for a fixed set of
        /// arguments. It reads no instance state and takes no input, so every call passes exactly
        /// the same arguments to the helper.
        /// </summary>
        public string Info()
        {
            return ((string) (ReturnValueCommand.DecodeTableEntry(1079417388, 19, 0, (long) 2)));
        }

        /// <summary>
        /// Produces the output from param alone, reading slots by position: 0 id, 1 sql, 2 action,
        /// 3 query, 4 t, 5 schema, 6 clazz, 7 method. param must not be null, because each slot
        /// check reads param.Length first. A shorter array simply keeps the defaults for the
        /// missing slots, so an empty array yields the all-default output.
        /// </summary>
        public string Format(string[] value, string[] param)
        {
            // id, sql and action are declared without values, but each is assigned a default
            // before any read, so every later step sees a value.
            string id, sql, action;
            string query;

            // header starts from a helper-produced string and is extended twice after the settings
            // are resolved. It is kept apart from the buffers and is joined to bb2 only in the
            // return statement.
            string header = ResponseParser.DecodeStringAlternate(4, 333513046, '¿');


            // Slot 0 replaces this default when it is neither null nor empty, as slots 1 to 6 do.
            id = TDS_Token.DecodeCachedString(typeof(MetadataIntFormula), 7, 1094130832);


            // For example, param = {"abc"} sets id to "abc", and because Length is 1 every later
            // slot check fails and the other defaults stay. param = {null} or {""} keeps the
            // default id.
            if (param.Length > 0 && !MelmeTro.core.Utilities.IsNullOrEmpty(param[0]))
                id = param[0];


            // Default for sql. sql is never written into the output itself; it only drives the two
            // KeysEqual comparisons further down that choose between alternative pieces.
            sql = ResponseParser.DecodeStringFromTable(1, 851924669, '\u0092');


            if (param.Length > 1 && !MelmeTro.core.Utilities.IsNullOrEmpty(param[1]))
                sql = param[1];


            // action is used once, as the first argument of a ConcatenateValues call whose result
            // is appended to bb2.
            action = ResponseParser.DecodeStringAlternate(1, 333513043, 'y');


            if (param.Length > 2 && !MelmeTro.core.Utilities.IsNullOrEmpty(param[2]))
                action = param[2];


            // query is used once, passed as the middle argument of a ConcatOrReplace call in bb2
            // between two helper-produced strings.
            query = ConnectionOption.DecodeString(12, 1116047598, 2);


            if (param.Length > 3 && !MelmeTro.core.Utilities.IsNullOrEmpty(param[3]))
                query = param[3];


            // t, from slot 4, likewise appears once in bb2, in the piece right after query's
            // piece.
            string t = DaemonDataSourceFactory.ResolveName('õ', 4, 1485116059, typeof(Community.CsharpSqlite.Sqlite3.VdbeFrame));


            if (param.Length > 4 && !MelmeTro.core.Utilities.IsNullOrEmpty(param[4]))
                t = param[4];


            // schema, from slot 5, is only compared and never written out. A match adds one extra
            // piece to bb2, and a mismatch adds nothing.
            string schema = ReturnValueCommand.DecodeTableEntry(1079452927, 14, 6, (long) 8);


            if (param.Length > 5 && !MelmeTro.core.Utilities.IsNullOrEmpty(param[5]))
                schema = param[5];


            // clazz, from slot 6, goes into the second piece of both bb and bbAlt, so it reaches
            // the output whichever buffer is chosen.
            string clazz = ResponseParser.DecodeStringAlternate(8, 333513050, '\u0092');


            if (param.Length > 6 && !MelmeTro.core.Utilities.IsNullOrEmpty(param[6]))
                clazz = param[6];


            // Default for method. Unlike slots 0 to 6, the check below has no IsNullOrEmpty test.
            string method = TDS_Token.DecodeCachedString(typeof(ArithmeticFormula), 4, 1094158634);


            // Any slot 7 entry replaces the default, including null or an empty string. For
            // example, a param of length 8 whose last entry is "" gives an empty method, not the
            // default.
            if (param.Length > 7)
                method = param[7];

            // elementId is derived once from id, after slot 0 is resolved, so a caller-supplied id
            // also flows into elementId. elementId is then reused in many pieces of bb2, including
            // both branches of the second sql comparison.
            string elementId = ((string) (QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringFromTable(1, 851943763, 'É'), ((string) (id)), 56, 46)));
            // Each of these two steps passes the current header and a yuicore.GetScripts result to
            // ConcatenateValues and stores the result back into header. The second step takes the
            // first step's result as input, so the two must stay in this order.
            header = ((string)QueryPreparationStatement.ConcatenateValues<string, string>((string) header, ((string)(yuicore.GetScripts(ECertMgr.DecodeString(1, 2, 675227817), ConnectionOption.DecodeString(13, 1116048377, 4)))), 675, 693));
            header = ((string)QueryPreparationStatement.ConcatenateValues<string, string>((string) header, ((string)(yuicore.GetScripts(ResponseParser.DecodeStringAlternate(0, 333544053, '\u007F'), TDS_Token.DecodeCachedString(typeof(SettingsReader), 0, 1094130163)))), 630, 608));
            // bb holds one alternative block. It is built in full here even though it is used only
            // when the first sql comparison finds no match.
            ByteBuffer bb;
            bb = new ByteBuffer();

            bb.Append(ResponseParser.DecodeStringAlternate(7, 333544118, 'ø'));
            // clazz enters bb only here, as the middle argument of ConcatOrReplace between two
            // helper-produced strings.
            bb.Append(((string)(ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(13L, null, 994138224, 6), clazz, ResponseParser.DecodeStringFromTable(8, 851923153, '£'), 'Ý', 183))));
            // From here to the end of bb, every piece is a fixed helper-produced string with no
            // setting mixed in, appended in a fixed order.
            bb.Append(ECertMgr.DecodeString(12, 4, 675228566));
            bb.Append(MIMEPart.DecodeString(null, 7, '«', 278928079));
            bb.Append(DaemonDataSourceFactory.ResolveName('/', 3, 1485116052, typeof(SocketSession)));
            bb.Append(ConnectionOption.DecodeString(8, 1116047644, 8));
            bb.Append(ResponseParser.DecodeStringAlternate(1, 333544100, '½'));
            bb.Append(StringResolver.DecodeString(1L, null, 994138213, 1));
            bb.Append(toitalic.DecodeString(991512906, (char) (Char.MinValue + 23), 7));
            bb.Append(TDS_Token.DecodeCachedString(typeof(MelmeTro.core.UserForm.FormField), 2, 1094130828));
            bb.Append(ReturnValueCommand.DecodeTableEntry(1079418512, 19, 3, (long) 0));
            bb.Append(ResponseParser.DecodeStringFromTable(3, 851924660, '\u0018'));
            bb.Append(ECertMgr.DecodeString(5, 0, 675228556));
            bb.Append(MIMEPart.DecodeString(null, 4, 'È', 278928095));
            bb.Append(DaemonDataSourceFactory.ResolveName('&', 6, 1485116124, typeof(EvdeFen.Sql.TablePartType)));
            bb.Append(ConnectionOption.DecodeString(15, 1116047627, 4));
            bb.Append(ResponseParser.DecodeStringAlternate(5, 333544731, '\u0081'));
            bb.Append(StringResolver.DecodeString(2L, null, 994138289, 2));
            bb.Append(toitalic.DecodeString(991512950, 'o', 1));
            bb.Append(TDS_Token.DecodeCachedString(typeof(BatchOperationManager), 7, 1094130778));
            bb.Append(ReturnValueCommand.DecodeTableEntry(1079418542, 8, 8, (long) 4));
            bb.Append(ResponseParser.DecodeStringFromTable(5, 851924579, 'Q'));
            bb.Append(ECertMgr.DecodeString(13, 0, 675228632));
            bb.Append(MIMEPart.DecodeString(null, 3, 'G', 278928180));
            bb.Append(ConnectionOption.DecodeString(7, 1116047638, 2));
            bb.Append(ConnectionOption.DecodeString(6, 1116047711, 2));
            bb.Append(ResponseParser.DecodeStringAlternate(2, 333544744, 'ð'));
            bb.Append(StringResolver.DecodeString(5L, null, 994138331, 2));
            bb.Append(toitalic.DecodeString(991512792, (char) (Char.MinValue + 141), 6));
            bb.Append(TDS_Token.DecodeCachedString(typeof(PrivilegeValue), 1, 1094131149));
            bb.Append(ReturnValueCommand.DecodeTableEntry(1079418567, 11, 4, (long) 12));
            bb.Append(ReturnValueCommand.DecodeTableEntry(1079418534, 6, 0, (long) 2));
            bb.Append(ResponseParser.DecodeStringFromTable(5, 851924579, '¾'));
            bb.Append(ECertMgr.DecodeString(15, 6, 675228638));
            bb.Append(DaemonDataSourceFactory.ResolveName('å', 7, 1485116787, typeof(SQLBrokerLogInfo)));
            bb.Append(ConnectionOption.DecodeString(12, 1116047633, 5));
            bb.Append(ResponseParser.DecodeStringAlternate(0, 333544863, '\u0085'));
            bb.Append(StringResolver.DecodeString(3L, null, 994138537, 6));
            bb.Append(ReturnValueCommand.DecodeTableEntry(1079418531, 11, 5, (long) 6));
            bb.Append(ResponseParser.DecodeStringFromTable(8, 851924590, '²'));
            bb.Append(ECertMgr.DecodeString(9, 1, 675228633));
            bb.Append(ResponseParser.DecodeStringFromTable(3, 851924542, '\u0090'));
            bb.Append(ConnectionOption.DecodeString(12, 1116047636, 0));
            bb.Append(MIMEPart.DecodeString(null, 4, 'á', 278928218));
            bb.Append(DaemonDataSourceFactory.ResolveName('\r', 5, 1485116750, typeof(isspace)));
            bb.Append(ReturnValueCommand.DecodeTableEntry(1079418542, 16, 8, (long) 8));
            bb.Append(ResponseParser.DecodeStringAlternate(1, 333544547, 'ö'));
            bb.Append(StringResolver.DecodeString(10L, null, 994138639, 2));
            // bbAlt is the other alternative block, used when the first sql comparison matches.
            // Like bb, it is always fully built, so both sets of helper calls run on every Format
            // call.
            ByteBuffer bbAlt;
            bbAlt = new ByteBuffer();

            bbAlt.Append(ResponseParser.DecodeStringAlternate(5, 333544116, 'J'));
            // clazz is placed the same way as in bb's second piece, but with different surrounding
            // helper strings.
            bbAlt.Append(((string)(ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(6L, null, 994138227, 5), clazz, ResponseParser.DecodeStringFromTable(6, 851923167, '\u009A'), '\u0010', 122))));
            // The rest of bbAlt carries no setting value, as with bb after its second piece. bbAlt
            // has more Append calls than bb.
            bbAlt.Append(ECertMgr.DecodeString(3, 1, 675228563));
            bbAlt.Append(DaemonDataSourceFactory.ResolveName('ð', 7, 1485116926, typeof(SessionRowLoader)));
            bbAlt.Append(MIMEPart.DecodeString(null, 5, 'E', 278928077));
            bbAlt.Append(DaemonDataSourceFactory.ResolveName('o', 0, 1485116055, typeof(CreateSchema)));
            bbAlt.Append(ConnectionOption.DecodeString(9, 1116047635, 7));
            bbAlt.Append(ResponseParser.DecodeStringAlternate(7, 333544098, '\u000E'));
            bbAlt.Append(StringResolver.DecodeString(14L, null, 994138210, 6));
            bbAlt.Append(toitalic.DecodeString(991512905, 'þ', 4));
            bbAlt.Append(TDS_Token.DecodeCachedString(typeof(TagItemBuilder), 2, 1094130828));
            bbAlt.Append(ReturnValueCommand.DecodeTableEntry(1079418514, 27, 1, (long) 8));
            bbAlt.Append(ResponseParser.DecodeStringFromTable(0, 851924663, '¢'));
            bbAlt.Append(ECertMgr.DecodeString(5, 2, 675228558));
            bbAlt.Append(MIMEPart.DecodeString(null, 6, 'Ñ', 278928093));
            bbAlt.Append(DaemonDataSourceFactory.ResolveName('\u0017', 5, 1485116127, typeof(BinaryPayload)));
            bbAlt.Append(ConnectionOption.DecodeString(11, 1116047624, 7));
            bbAlt.Append(ResponseParser.DecodeStringAlternate(3, 333544733, 'Í'));
            bbAlt.Append(StringResolver.DecodeString(8L, null, 994138299, 8));
            bbAlt.Append(toitalic.DecodeString(991512947, 'ÿ', 4));
            bbAlt.Append(TDS_Token.DecodeCachedString(typeof(ByteAccumulator), 7, 1094130778));
            bbAlt.Append(ReturnValueCommand.DecodeTableEntry(1079418530, 13, 4, (long) 9));
            bbAlt.Append(ResponseParser.DecodeStringFromTable(4, 851924578, '.'));
            bbAlt.Append(ECertMgr.DecodeString(15, 1, 675228633));
            bbAlt.Append(MIMEPart.DecodeString(null, 6, 'Í', 278928177));
            bbAlt.Append(ConnectionOption.DecodeString(1, 1116047633, 5));
            bbAlt.Append(ConnectionOption.DecodeString(6, 1116047709, 0));
            bbAlt.Append(ResponseParser.DecodeStringAlternate(2, 333544744, '®'));
            bbAlt.Append(StringResolver.DecodeString(4L, null, 994138334, 7));
            bbAlt.Append(toitalic.DecodeString(991512798, '@', 0));
            bbAlt.Append(ResponseParser.DecodeStringFromTable(5, 851924461, 'F'));
            bbAlt.Append(ECertMgr.DecodeString(15, 7, 675228246));
            bbAlt.Append(toitalic.DecodeString(991512798, '·', 0));
            bbAlt.Append(TDS_Token.DecodeCachedString(typeof(NonQueryOperator), 0, 1094131148));
            bbAlt.Append(ConnectionOption.DecodeString(15, 1116047832, 8));
            bbAlt.Append(toitalic.DecodeString(991512790, 'q', 8));
            bbAlt.Append(StringResolver.DecodeString(13L, null, 994138633, 2));
            bbAlt.Append(toitalic.DecodeString(991512816, ']', 7));
            bbAlt.Append(ReturnValueCommand.DecodeTableEntry(1079418535, 12, 1, (long) 1));
            bbAlt.Append(ResponseParser.DecodeStringFromTable(0, 851924582, '\''));
            bbAlt.Append(ECertMgr.DecodeString(2, 6, 675228638));
            bbAlt.Append(ECertMgr.DecodeString(7, 7, 675228340));
            bbAlt.Append(ConnectionOption.DecodeString(12, 1116047634, 6));
            bbAlt.Append(DaemonDataSourceFactory.ResolveName('\u0018', 2, 1485116895, typeof(DateFormula)));
            bbAlt.Append(ConnectionOption.DecodeString(3, 1116046935, 1));
            bbAlt.Append(ResponseParser.DecodeStringAlternate(4, 333544556, '¿'));
            bbAlt.Append(StringResolver.DecodeString(1L, null, 994138721, 1));
            bbAlt.Append(ReturnValueCommand.DecodeTableEntry(1079418528, 14, 6, (long) 8));
            bbAlt.Append(ResponseParser.DecodeStringFromTable(7, 851924577, '%'));
            bbAlt.Append(ECertMgr.DecodeString(1, 4, 675228636));
            bbAlt.Append(ResponseParser.DecodeStringFromTable(6, 851924404, 'Ô'));
            bbAlt.Append(ConnectionOption.DecodeString(12, 1116047637, 1));
            bbAlt.Append(MIMEPart.DecodeString(null, 2, '\u0097', 278928425));
            bbAlt.Append(DaemonDataSourceFactory.ResolveName('\u008E', 8, 1485116427, typeof(Community.CsharpSqlite.Sqlite3.AuthContext)));
            bbAlt.Append(ConnectionOption.DecodeString(15, 1116047029, 1));
            bbAlt.Append(ResponseParser.DecodeStringAlternate(0, 333544582, 'æ'));
            bbAlt.Append(StringResolver.DecodeString(15L, null, 994138840, 1));
            bbAlt.Append(toitalic.DecodeString(991514520, 'a', 4));
            bbAlt.Append(TDS_Token.DecodeCachedString(typeof(ByteWordConverter), 8, 1094131104));
            bbAlt.Append(ReturnValueCommand.DecodeTableEntry(1079418657, 24, 5, (long) 13));
            bbAlt.Append(ResponseParser.DecodeStringFromTable(6, 851924348, '÷'));
            bbAlt.Append(ECertMgr.DecodeString(10, 4, 675228357));
            bbAlt.Append(MIMEPart.DecodeString(null, 6, '°', 278928510));
            bbAlt.Append(ReturnValueCommand.DecodeTableEntry(1079418528, 27, 6, (long) 5));
            bbAlt.Append(ResponseParser.DecodeStringFromTable(8, 851924590, '\u009C'));
            bbAlt.Append(ECertMgr.DecodeString(6, 5, 675228637));
            bbAlt.Append(StringResolver.DecodeString(5L, null, 994138856, 8));
            bbAlt.Append(ConnectionOption.DecodeString(9, 1116047644, 8));
            bbAlt.Append(TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.ISqlCloneable), 6, 1094131063));
            bbAlt.Append(ReturnValueCommand.DecodeTableEntry(1079418750, 22, 5, (long) 0));
            bbAlt.Append(ResponseParser.DecodeStringAlternate(4, 333544859, '¦'));
            bbAlt.Append(StringResolver.DecodeString(15L, null, 994138541, 2));
            bbAlt.Append(ReturnValueCommand.DecodeTableEntry(1079418528, 29, 6, (long) 2));
            bbAlt.Append(ResponseParser.DecodeStringFromTable(7, 851924577, 'q'));
            bbAlt.Append(ECertMgr.DecodeString(4, 8, 675228624));
            bbAlt.Append(ResponseParser.DecodeStringFromTable(7, 851924538, '\u0011'));
            bbAlt.Append(ConnectionOption.DecodeString(3, 1116047637, 1));
            bbAlt.Append(MIMEPart.DecodeString(null, 5, 'Ú', 278928219));
            bbAlt.Append(DaemonDataSourceFactory.ResolveName('ß', 2, 1485116745, typeof(BTreeCore.CursorPosition)));
            bbAlt.Append(ReturnValueCommand.DecodeTableEntry(1079418529, 1, 7, (long) 7));
            bbAlt.Append(ResponseParser.DecodeStringAlternate(2, 333544544, '¶'));
            bbAlt.Append(StringResolver.DecodeString(3L, null, 994138629, 8));
            // methodCall joins method with a helper-produced string through ConcatenateValues. It
            // is computed after both alternative blocks but before bb2, where it is used twice.
            string methodCall = ((string) (QueryPreparationStatement.ConcatenateValues<string, string>(((string)(method)), ((string)(MIMEPart.DecodeString(null, 4, 'V', 278928521))), 963, 981)));
            // bb2 is the main body: everything returned after the header comes from it, including
            // whichever of bb or bbAlt is chosen.
            ByteBuffer bb2;
            bb2 = new ByteBuffer();

            bb2.Append(ResponseParser.DecodeStringAlternate(8, 333544315, 'h'));
            // First id-bearing piece: id sits between two helper strings in a ConcatOrReplace
            // call. The same pattern, with id, elementId, methodCall, query or t in the middle,
            // recurs throughout bb2.
            bb2.Append(((string)(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(1, 851924103, '\u001D'), id, MIMEPart.DecodeString(null, 6, 'z', 278928534), 'Á', 171))));
            // First use of methodCall. Its second use is at the matching spot two pieces after the
            // next id piece, so id and methodCall appear in two parallel groups.
            bb2.Append(((string)(ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxFree), 8, 1094131336), methodCall, toitalic.DecodeString(991514290, 'ÿ', 7), 'Ȓ', 632))));
            bb2.Append(DaemonDataSourceFactory.ResolveName('¸', 6, 1485116634, typeof(ConnectionSetting)));
            bb2.Append(ConnectionOption.DecodeString(10, 1116047223, 4));
            bb2.Append(StringResolver.DecodeString(8L, null, 994133627, 2));
            bb2.Append(((string)(ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(1L, null, 994139086, 8), id, TDS_Token.DecodeCachedString(typeof(TextPager), 6, 1094131364), 'V', 60))));
            bb2.Append(((string)(ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS_Token.DecodeCachedString(typeof(nsoftware.core.IOpenpgpEvents), 7, 1094131335), methodCall, toitalic.DecodeString(991514291, '\'', 6), 'ʕ', 767))));
            bb2.Append(DaemonDataSourceFactory.ResolveName('m', 1, 1485116637, typeof(EvdeFen.Sql.SqlIntervalExpression)));
            bb2.Append(ConnectionOption.DecodeString(3, 1116047227, 8));
            bb2.Append(StringResolver.DecodeString(11L, null, 994133631, 6));
            // A third id piece follows the two parallel groups; here id is used without
            // methodCall.
            bb2.Append(((string)(ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS_Token.DecodeCachedString(typeof(ListItemWriter), 6, 1094158632), ((string)id), ConnectionOption.DecodeString(9, 1116047210, 4), '˫', 641))));
            bb2.Append(ResponseParser.DecodeStringFromTable(0, 851924045, 'Å'));
            bb2.Append(ECertMgr.DecodeString(11, 2, 675226913));
            bb2.Append(MIMEPart.DecodeString(null, 2, '+', 278928627));
            bb2.Append(DaemonDataSourceFactory.ResolveName('A', 0, 1485117240, typeof(MelmeTro.core.PageTokenList)));
            bb2.Append(ResponseParser.DecodeStringAlternate(7, 333544549, 'o'));
            bb2.Append(ResponseParser.DecodeStringAlternate(5, 333545236, 'Û'));
            bb2.Append(StringResolver.DecodeString(2L, null, 994139162, 8));
            bb2.Append(toitalic.DecodeString(991514317, (char) (Char.MinValue + 21), 0));
            bb2.Append(TDS_Token.DecodeCachedString(typeof(FeedFormatter), 6, 1094131326));
            bb2.Append(ResponseParser.DecodeStringAlternate(0, 333544546, '\u0082'));
            bb2.Append(StringResolver.DecodeString(15L, null, 994133675, 4));
            bb2.Append(ECertMgr.DecodeString(0, 5, 675226972));
            // ESExec.Concat receives a five-element array in which id fills the second and fourth
            // positions, each bounded by helper strings.
            bb2.Append(ESExec.Concat(new string[] { ReturnValueCommand.DecodeTableEntry(1079414811, 12, 6, 8L), id, toitalic.DecodeString(991514320, '\u0003', 2), id, ResponseParser.DecodeStringAlternate(0, 333545275, 'ã') }, 598, 629));
            // Only use of action, passed as the first argument to ConcatenateValues with a helper
            // string as the second.
            bb2.Append(((string)(QueryPreparationStatement.ConcatenateValues<string, string>(((string)(action)), DaemonDataSourceFactory.ResolveName('\r', 0, 1485138190, typeof(str)), 77, 91))));
            bb2.Append(ResponseParser.DecodeStringAlternate(6, 333545424, '\u0099'));
            bb2.Append(toitalic.DecodeString(991513490, '^', 3));
            bb2.Append(TDS_Token.DecodeCachedString(typeof(ResourceEntry), 7, 1094130153));
            // First appearance of elementId in bb2, placed between two helper strings. The next
            // few pieces alternate between id and elementId.
            bb2.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(5, 851924821, '\u0092'), elementId, toitalic.DecodeString(991514349, '·', 2), 'V', 60));
            bb2.Append(DaemonDataSourceFactory.ResolveName('M', 7, 1485117215, typeof(EvdeFen.Sql.IDataConnection)));
            bb2.Append(ConnectionOption.DecodeString(10, 1116047248, 0));
            bb2.Append(ResponseParser.DecodeStringAlternate(5, 333545411, 'ï'));
            bb2.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(1, 851924817, 'f'), ((string)id), TDS_Token.DecodeCachedString(typeof(FlushStage), 0, 1094131296), 'ˡ', 651));
            bb2.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(((string)(StringResolver.DecodeString(11L, null, 994133768, 7))), ((string)(elementId)), DaemonDataSourceFactory.ResolveName('\u0096', 6, 1485117256, typeof(SessionInfo)), 'Ʒ', 477));
            // query and t are inserted in this piece and the next one, each with its own
            // surrounding helper strings.
            bb2.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079414895, 30, 4, (long) 1), ((string)(query)), ResponseParser.DecodeStringFromTable(7, 851923166, '\u008B'), 'Ǆ', 430));
            bb2.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ConnectionOption.DecodeString(12, 1116047359, 5), ((string)(t)), ResponseParser.DecodeStringFromTable(6, 851923167, 'i'), 'Ȩ', 578));
            bb2.Append(ReturnValueCommand.DecodeTableEntry(1079414939, 22, 4, (long) 6));
            bb2.Append(ResponseParser.DecodeStringFromTable(4, 851925994, 'B'));
            bb2.Append(ECertMgr.DecodeString(15, 7, 675227017));
            bb2.Append(MIMEPart.DecodeString(null, 5, 'ß', 278928685));
            bb2.Append(DaemonDataSourceFactory.ResolveName('o', 1, 1485117322, typeof(FeedContext)));
            // First sql test: sql is normalized, then compared with a helper string through
            // KeysEqual. On no match bb is appended, and on a match bbAlt is. With the default
            // sql, the branch depends only on helper results, since no caller input is involved.
            if (!SmpSessionTable.KeysEqual<string, string>(StringConverter2.Normalize<string>((string)(sql), 'ʆ', 'ʜ'), MIMEPart.DecodeString(null, 4, '§', 278928654), 'Ƭ', 'ǂ'))
                bb2.Append(bb);
            else
                bb2.Append(bbAlt);
            // Both branches rejoin here, so the pieces below follow whichever block was chosen.
            bb2.Append(StringResolver.DecodeString(1L, null, 994133626, 3));
            bb2.Append(ConnectionOption.DecodeString(9, 1116047343, 6));
            // Second sql test, using normalization and comparison arguments that differ from the
            // first test. Each branch builds a six-element array with elementId in the first and
            // fifth positions and id in the third; the two branches differ only in the helper
            // strings between them.
            if (!SmpSessionTable.KeysEqual<string, string>(StringConverter2.Normalize<string>((string)(sql), '\u0016', '\u000C'), ResponseParser.DecodeStringFromTable(8, 851924660, '³'), 'F', '('))
                bb2.Append(ESExec.Concat(new string[] { elementId, MIMEPart.DecodeString(null, 4, '\u0081', 278928662), id, ResponseParser.DecodeStringFromTable(1, 851926002, 'L'), elementId, MIMEPart.DecodeString(null, 4, 'Z', 278928645) }, 487, 452));
            else
                bb2.Append(ESExec.Concat(new string[] { elementId, ReturnValueCommand.DecodeTableEntry(1079414962, 27, 8, 11L), id, toitalic.DecodeString(991514210, '\u0012', 7), elementId, MIMEPart.DecodeString(null, 2, '\u00AD', 278928643) }, 645, 678));
            // elementId is used in two pieces in turn, each joined through ConcatenateValues with
            // a different helper string.
            bb2.Append(QueryPreparationStatement.ConcatenateValues<string, string>(((string)(elementId)), StringResolver.DecodeString(2L, null, 994139201, 5), 566, 544));
            bb2.Append(QueryPreparationStatement.ConcatenateValues<string, string>(((string)(elementId)), StringResolver.DecodeString(8L, null, 994139282, 8), 620, 634));
            bb2.Append(MIMEPart.DecodeString(null, 6, '$', 278928763));
            bb2.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(DaemonDataSourceFactory.ResolveName('\u009A', 1, 1485117435, typeof(EvdeFen.Sql.SqlOperationType)), ((string)(id)), ResponseParser.DecodeStringAlternate(7, 333545074, 'y'), 'Ë', 161));
            bb2.Append(ECertMgr.DecodeString(6, 1, 675227132));
            // Only use of schema: when its normalized form matches the helper string, exactly one
            // extra piece is appended. Otherwise nothing is added here, and the output has one
            // piece fewer.
            if (SmpSessionTable.KeysEqual<string, string>(StringConverter2.Normalize<string>((string)(schema), '»', '¡'), ReturnValueCommand.DecodeTableEntry(1079452921, 9, 0, (long) 11), 'ǘ', 'ƶ'))
                bb2.Append(ECertMgr.DecodeString(13, 6, 675227110));
            // From here the id pattern repeats many times with different surrounding helpers. id
            // is the only setting used from this point until the elementId pieces near the end.
            bb2.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079415018, 26, 8, 15L), ((string)(id)), ECertMgr.DecodeString(9, 4, 675226657), 'l', 6));
            bb2.Append(toitalic.DecodeString(991514001, '\u009A', 8));
            bb2.Append(TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksEncrypt.DefaultEOpenPGPEvents), 3, 1094131664));
            bb2.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079415063, 15, 1, (long) 2), ((string)(id)), ECertMgr.DecodeString(14, 6, 675226688), 'ν', 983));
            bb2.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(MIMEPart.DecodeString(null, 8, 'þ', 278928195), ((string)(id)), TDS_Token.DecodeCachedString(typeof(MelmeTro.FileOps.Write), 7, 1094131303), 'Ϲ', 915));
            bb2.Append(ResponseParser.DecodeStringAlternate(3, 333545056, '\u008A'));
            bb2.Append(StringResolver.DecodeString(7L, null, 994139296, 8));
            bb2.Append(toitalic.DecodeString(991514032, (char) (Char.MinValue + 24), 7));
            bb2.Append(TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock28), 7, 1094131604));
            bb2.Append(ReturnValueCommand.DecodeTableEntry(1079415051, 20, 2, (long) 10));
            bb2.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(2, 851925899, '^'), ((string)(id)), MIMEPart.DecodeString(null, 6, 'É', 278928782), 'Ί', 992));
            bb2.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS_Token.DecodeCachedString(typeof(ArchiveResourceLoader), 2, 1094131474), ((string)(id)), MIMEPart.DecodeString(null, 6, '[', 278928782), 'Ϙ', 946));
            bb2.Append(StringResolver.DecodeString(9L, null, 994139387, 1));
            bb2.Append(toitalic.DecodeString(991514091, 'ò', 8));
            bb2.Append(TDS_Token.DecodeCachedString(typeof(IColumnComparer), 2, 1094131497));
            bb2.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(MIMEPart.DecodeString(null, 8, '\u001F', 278928195), ((string)(id)), ECertMgr.DecodeString(2, 0, 675226739), 'ʴ', 734));
            bb2.Append(toitalic.DecodeString(991513887, '6', 5));
            bb2.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS_Token.DecodeCachedString(typeof(TableAliasNormalizer), 3, 1094127825), ((string)(id)), MIMEPart.DecodeString(null, 7, 'Y', 278928783), 'Ā', 362));
            bb2.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(14L, null, 994139418, 1), ((string)(id)), MIMEPart.DecodeString(null, 4, '\u0004', 278928780), 'ě', 369));
            bb2.Append(ConnectionOption.DecodeString(10, 1116046360, 8));
            bb2.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(5, 333544992, '»'), ((string)(id)), toitalic.DecodeString(991513933, 'Ã', 8), 'ȟ', 629));
            bb2.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(DaemonDataSourceFactory.ResolveName('Ó', 6, 1485116986, typeof(HandlerRegistry.DatabaseHandler)), ((string)(id)), ResponseParser.DecodeStringAlternate(3, 333545208, 'g'), 'ǁ', 427));
            bb2.Append(ECertMgr.DecodeString(4, 4, 675226771));
            bb2.Append(MIMEPart.DecodeString(null, 5, '¥', 278928862));
            bb2.Append(ResponseParser.DecodeStringFromTable(8, 851924507, 'j'));
            bb2.Append(ConnectionOption.DecodeString(9, 1116046429, 5));
            bb2.Append(ResponseParser.DecodeStringAlternate(2, 333545189, 'Ì'));
            bb2.Append(StringResolver.DecodeString(12L, null, 994139515, 8));
            bb2.Append(toitalic.DecodeString(991513748, 'ª', 7));
            bb2.Append(ResponseParser.DecodeStringAlternate(3, 333545188, '7'));
            bb2.Append(ReturnValueCommand.DecodeTableEntry(1079415196, 17, 0, (long) 5));
            bb2.Append(ResponseParser.DecodeStringFromTable(5, 851925868, '\\'));
            bb2.Append(ECertMgr.DecodeString(10, 7, 675226834));
            bb2.Append(MIMEPart.DecodeString(null, 4, '\u0086', 278929006));
            bb2.Append(DaemonDataSourceFactory.ResolveName('?', 8, 1485117046, typeof(IESOAPEvents)));
            bb2.Append(ConnectionOption.DecodeString(8, 1116046463, 5));
            bb2.Append(ResponseParser.DecodeStringAlternate(1, 333545090, '\\'));
            bb2.Append(StringResolver.DecodeString(12L, null, 994139525, 6));
            bb2.Append(toitalic.DecodeString(991513798, (char) (Char.MinValue + 244), 0));
            // Plain + concatenation is used for this id piece and for the two elementId pieces
            // that follow, instead of the helper calls used elsewhere in bb2.
            bb2.Append(TDS_Token.DecodeCachedString(typeof(InflateState), 7, 1094127625) + ((string) (id)) + MIMEPart.DecodeString(null, 8, 'î', 278928768));
            bb2.Append(ResponseParser.DecodeStringAlternate(5, 333545186, 'R'));
            bb2.Append(toitalic.DecodeString(991513846, '8', 1) + ((string)(elementId)) + StringResolver.DecodeString(14L, null, 994139614, 8));
            bb2.Append(MIMEPart.DecodeString(null, 7, '\u0011', 278928989) + ((string)(elementId)) + ECertMgr.DecodeString(8, 4, 675226863));
            // The last two fixed pieces close bb2; nothing after this point depends on any
            // setting.
            bb2.Append(toitalic.DecodeString(991513604, 'G', 5));
            bb2.Append(toitalic.DecodeString(991513509, '¿', 3));
            // The header built earlier comes first and bb2's text second. header never goes into
            // bb2, so the two parts stay separate until this join.
            return string.Concat(((string)(header)), bb2.ToString());
        }

        /// <summary>
        /// Runs once, before the first instance is created or any static member is referenced. As a
        /// result, QueryNormalizer2.RegisterResourceResolver has already been called before any
        /// Info or Format call on this class.
        /// </summary>
        static yuirte()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
