/*
 * Base for SQL functions that take one argument and compute a scalar, where subclasses supply
 * Evaluate and this class works out the result's metadata. The constructor records whether the
 * function runs server side, and IsServerSideFunction reads that back. Prepare is a state loop: it
 * takes the declared return type or, when that is -99 and the function is an aggregate, reads the
 * type from the single argument's static or dynamic binding. It then remaps some type codes,
 * checks the function name in places, and wraps the final type in a FunctionArgument built on a
 * MetaInfo.
 */
namespace DataAccess {
    using System;
    using System.Text;
    using EvdeFen.Functions;
    using EvdeFen.Sql;

    internal abstract class ScalarFunctionBase : EvdeFen.Functions.DbFunction {

        /// <summary>
        /// Subclasses compute the function's value from the runtime arguments here.
        /// </summary>
        public abstract override object Evaluate(object[] args);
        /// <summary>
        /// Holds the server-side setting given to the constructor; IsServerSideFunction returns it.
        /// </summary>
        private FormatterStateHolder.ConnectionStateFlags flags = new FormatterStateHolder.ConnectionStateFlags();

        /// <summary>
        /// Passes 1 and 1 to the base constructor along with the name and return type, then stores
        /// serverSide in flags.
        /// </summary>
        public ScalarFunctionBase(string name, int returnType, bool serverSide) :
                base(name, returnType, 1, 1) {
            ScalarFunctionBase function = this;
            bool isServerSide = serverSide;
            function.flags.flag = isServerSide;
        }

        /// <summary>
        /// Returns true unconditionally.
        /// </summary>
        public override bool IsPredictableReturnDataType() {
            bool result;
            result = true;
            return result;
        }

        public override EvdeFen.Sql.IFunctionArg Prepare(EvdeFen.Sql.IFunctionArg[] args) {
            object result = null;
            bool flag = false;
            int type = 0;
            int dataType = 0;
            int state = 22;
            byte[] codes = MelmeTro.Formatters.fullpath.Codes;
            char[] charTable = SessionConnectorBase.CharTable;
            char[] chars = CharTable.Chars;
            int[] lookupTable = PatternMatcher.LookupTable;
            int[] connectionCodes = MelmeTro.core.ConnectionStringPrps.Codes;
            int[] loggerTable = RollingFileLogger.lookupTable;
            char[] lookup = ConditionCollector.Lookup;
            while (true) {
                switch (state) {
                    case 22:
                        dataType = GetReturnDataType();
                        // A return type other than -99 is used as it is; -99 sends control to the
                        // aggregate check to derive the type from the argument.
                        state = dataType != -99 ? 26 : 35;
                        break;
                    case 26:
                    case 35:
                        // Coming from 26 makes flag true, so the declared type is wrapped at state
                        // 0. Coming from 35 depends on IsAggregateFunction, which returns true in
                        // this class, so control goes on to 23.
                        flag = state == 26 || !IsAggregateFunction();
                        state = flag ? 0 : 23;
                        break;
                    case 23:
                        // Exactly one argument is accepted here; any other count reaches state 3
                        // and throws.
                        flag = args.Length == 1;
                        state = flag ? 33 : 3;
                        break;
                    case 3:
                        string code = StringResolver.DecodeString(13L, null, 994154668, 3);
                        string message = nsoftware.IPWorks.ECertMgr.Ⴍ(9, 0, 675251100);
                        object[] messageArgs = new object[1];
                        messageArgs[0] = GetName();
                        // The exception carries a resolved code and a localized message whose
                        // single format argument is the function name.
                        throw EvdeFen.Functions.FunctionExceptions.Exception(code, EvdeFen.Functions.FunctionExceptions.LocalizedMessage(message, messageArgs), new object[0]);
                    case 33:
                        flag = args[0].GetStaticBinding() == null;
                        // With no static binding the next state comes from a table lookup;
                        // otherwise state 19 reads the type from the bound value.
                        state = flag ? codes[447] - 213 : 19;
                        break;
                    case 19:
                    case 25:
                        // The static binding is cast to SqlValue, so a binding of another type
                        // would fail the cast here.
                        dataType = ((EvdeFen.Sql.SqlValue)args[0].GetStaticBinding()).GetDataType();
                        state = 16;
                        break;
                    case 16:
                        state = charTable[66] - 52840;
                        break;
                    case 4:
                        flag = args[0].GetDynamicBinding() == null;
                        state = flag ? 14 : 8;
                        break;
                    case 8:
                        // The dynamic binding is cast to ColumnInfo, and its data type replaces
                        // any type found so far.
                        dataType = ((EvdeFen.Sql.ColumnInfo)args[0].GetDynamicBinding()).GetDataType();
                        state = 14;
                        break;
                    case 14:
                        // The case-insensitive name comparison is stored in flag, and state 32
                        // branches on it.
                        flag = !MelmeTro.core.Utilities.EqualIgnoreCase(MelmeTro.Formatters.toitalic.Ⴃ(991558002, 'Y', 0), GetName());
                        state = 32;
                        break;
                    case 32:
                        state = flag ? 2 : 15;
                        break;
                    case 15:
                        type = dataType;
                        // Type codes are remapped: 2 becomes 11 through state 36, 11 becomes 12
                        // through state 24, and 10 takes a table-driven state. Other codes pass
                        // through state 31 unchanged; for example, a binding of type 2 leaves this
                        // step as 11.
                        state = type == 2 ? 36 : 11;
                        break;
                    case 11:
                        switch (type) {
                            case 10:
                                state = codes[8];
                                break;
                            case 11:
                                state = 24;
                                break;
                            default:
                                state = 31;
                                break;
                        }
                        break;
                    case 31:
                        state = 9;
                        break;
                    case 36:
                        dataType = 11;
                        state = 9;
                        break;
                    case 24:
                        dataType = 12;
                        state = 9;
                        break;
                    case 9:
                        state = charTable[247] - 5669;
                        break;
                    case 2:
                        state = MelmeTro.core.Utilities.EqualIgnoreCase(ResponseParser.DecodeStringFromTable(5, 851967461, 'O'), GetName()) ? 29 : chars[148] - 49396;
                        break;
                    case 12:
                    case 29:
                        // Flag can be true only when control came from state 12 and the name
                        // differs from the resolved string; coming from 29 always makes it false.
                        flag = state == 12 && !MelmeTro.core.Utilities.EqualIgnoreCase(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.arraymedian), 6, 1094170559), GetName());
                        state = flag ? connectionCodes[148] - 40798 : lookupTable[361] - 45084;
                        break;
                    case 17:
                    case 28:
                        type = dataType;
                        // Data types 5, 6 and 7 each choose a different next state, and all other
                        // types take a table-driven one.
                        switch (type) {
                            case 5:
                                state = loggerTable[88] - 13303;
                                break;
                            case 6:
                                state = 21;
                                break;
                            case 7:
                                state = loggerTable[151] - 31373;
                                break;
                            default:
                                state = codes[152] - 238;
                                break;
                        }
                        break;
                    case 6:
                        // A type of 17 joins the route that leads straight to building the result;
                        // anything else goes through state 34.
                        state = type == 17 ? 21 : 34;
                        break;
                    case 34:
                        state = chars[225] - 48894;
                        break;
                    case 21:
                        state = 1;
                        break;
                    case 1:
                        state = 18;
                        break;
                    case 10:
                        dataType = 8;
                        state = lookup[272] - 34991;
                        break;
                    case 5:
                    case 27:
                        // Flag is false when the name matches the resolved string, and state 13
                        // then forces the data type to 11.
                        flag = !MelmeTro.core.Utilities.EqualIgnoreCase(nsoftware.IPWorks.ECertMgr.Ⴍ(7, 3, 675251158), GetName());
                        state = charTable[146] - 39326;
                        break;
                    case 13:
                        state = flag ? 18 : 20;
                        break;
                    case 20:
                        dataType = 11;
                        state = 18;
                        break;
                    case 18:
                        // States 18 and 0 both wrap a MetaInfo in a FunctionArgument with -1, four
                        // resolved strings, the name twice and the chosen data type; they differ
                        // only in those resolved strings.
                        result = new App.Messaging.FunctionArgument(new EvdeFen.Sql.MetaInfo(-1, ResponseParser.DecodeStringAlternate(5, 333513047, '7'), ResponseParser.DecodeStringAlternate(5, 333513047, 'Ø'), ResponseParser.DecodeStringAlternate(6, 333513044, 'L'), ResponseParser.DecodeStringAlternate(1, 333513043, '\u0085'), GetName(), GetName(), dataType, 0, 0, 0, 0, false, false, false, true, true, false, false, null, null, null), null);
                        state = 7;
                        break;
                    case 0:
                        result = new App.Messaging.FunctionArgument(new EvdeFen.Sql.MetaInfo(-1, ResponseParser.DecodeStringAlternate(1, 333513043, ' '), ResponseParser.DecodeStringAlternate(0, 333513042, '\u0095'), ResponseParser.DecodeStringAlternate(1, 333513043, 'G'), ResponseParser.DecodeStringAlternate(1, 333513043, 'à'), GetName(), GetName(), dataType, 0, 0, 0, 0, false, false, false, true, true, false, false, null, null, null), null);
                        state = 7;
                        break;
                    case 7:
                        // State 7 is the only exit that returns a value.
                        return (EvdeFen.Sql.IFunctionArg)result;
                    default:
                        // Any unlisted state restarts the loop at 22, which evaluates the return
                        // type again from the start.
                        state = 22;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns true unconditionally. In Prepare this sends a -99 return type on to derive the
        /// type from the argument.
        /// </summary>
        public override bool IsAggregateFunction() {
            bool result;
            result = true;
            return result;
        }

        public override bool IsServerSideFunction() {
            bool serverSide = flags.flag;
            bool result = serverSide;
            // Besides returning the stored setting, each call rewrites one entry of a shared
            // static char table.
            ComparisonFormula.charTable[71] = (char)((uint)ComparisonFormula.charTable[71] * (uint)QueryExecutor2.delimiters[157] & 252u);
            return result;
        }

        internal static Encoding DecodeEncoding(int key, short salt) {
            // Changes one entry of the shared CharTable.Chars array using salt and then returns
            // Encoding.ASCII.
            CharTable.Chars[306] = (char)((CharTable.Chars[306] | salt) & 103);
            return Encoding.ASCII;
        }

        /// <summary>
        /// Returns the Tag of the given ListViewItem.
        /// </summary>
        internal static object GetItemTag<T0>(T0 item, int key, short salt) where T0 : System.Windows.Forms.ListViewItem {
            return item.Tag;
        }
    }
}
