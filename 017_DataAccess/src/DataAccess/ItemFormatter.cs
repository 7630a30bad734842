/*
 * Formats a single configuration item as one element. The item is unwrapped to its ConfigNode, the
 * node lists its value names, and the names are copied into an array and sorted. A name with zero
 * or one matching child node takes its escaped attribute value. A name with several children gets
 * a composite value: one escaped segment per child, wrapped in a fixed prefix and suffix. Each
 * name/value pair is appended to the result in the same shape, and a closing string ends it. As in
 * the other formatters, the static constructor registers the resource resolver before first use.
 */
using System;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    internal sealed class ItemFormatter : MIRORELItemFormatter
    {
        /// <summary>
        /// The item must wrap a ConfigNode through VectorMirorelItem; any other item type throws
        /// InvalidCastException.
        /// </summary>
        public String FormatItem(MelmeTro.MIRORELItem item, String[] parameters)
        {
            string ret = DaemonDataSourceFactory.ResolveName('M', 2, 1485127227, typeof(nsoftware.IPWorksEncrypt.IETEAEvents));
            ConfigNode node = (ConfigNode)((VectorMirorelItem)(object)item).GetVectorItem();
            object valueList = node.BuildValueList(ResponseParser.DecodeStringFromTable(5, 851956685, '~'), false);
            JavaVector list = (JavaVector)valueList;
            // The array is sized from the list, so the loop below copies every element once; a
            // non-string element throws on the cast.
            string[] names = new string[list.Size()];
            for (int i = 0; i < list.Size(); i++)
            {
                names[i] = (string)list.ElementAt(i);
            }
            // Sorting makes the output order independent of the order BuildValueList returns.
            Array.Sort<string>(names);
            for (int i = 0; i < names.Length; i++)
            {
                // This initial value is overwritten or extended in both branches below. It serves
                // only as the starting prefix in the multi-child branch.
                string value = ResponseParser.DecodeStringAlternate(4, 333513046, '\u001D');
                object found = node.FindNodes(names[i], false);
                JavaVector children = found as JavaVector;
                // A null result covers FindNodes returning something other than a JavaVector.
                // Together with a size of 0 or 1, that case falls back to a plain attribute
                // lookup.
                if (children == null || children.Size() <= 1)
                {
                    // The lookup key is the name after ConfigParser.EscapeText, and the value read
                    // back is passed through SecurityElement.Escape.
                    value = System.Security.SecurityElement.Escape((string)item.GetAttr(ConfigParser.EscapeText(names[i])));
                }
                else
                {
                    value = QueryPreparationStatement.ConcatenateValues<string, string>(value, DaemonDataSourceFactory.ResolveName('8', 8, 1485127217, typeof(IBlockPayloadSource)), 1000, 1022);
                    // Each child is escaped on its own and placed between the same pair of fixed
                    // strings. For example, three children give three wrapped segments in list
                    // order.
                    for (int k = 0; k < children.Size(); k++)
                    {
                        value = string.Concat(value, TDS.Core.TDS_Token.DecodeCachedString(typeof(NativeInvoker), 3, 1094182754), ConfigParser.EscapeText((string)children.ElementAt(k)), TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.NegatedFloatCoercion), 2, 1094182684));
                    }
                    value = QueryPreparationStatement.ConcatenateValues<string, string>(value, MIMEPart.DecodeString(null, 7, '\u009A', 278984643), 435, 421);
                }
                ret = string.Concat(new string[]
                {
                    ret,
                    TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxProfile), 6, 1094182759),
                    names[i],
                    ResponseParser.DecodeStringFromTable(1, 851948219, '\u00DA'),
                    value,
                    TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.isnull), 6, 1094182680)
                });
            }
            ret = string.Concat(ret, MIMEPart.DecodeString(null, 8, '\u00EB', 278984652));
            return ret as string;
        }

        public String Info()
        {
            string info = ResponseParser.DecodeStringFromTable(7, 851948105, '\u0089');
            return ((string)info) as string;
        }

        static ItemFormatter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Sets CommandType only when key2 XOR key1 equals 123, for example key1 = '{' (code 123)
        /// and key2 = 0. With any other pair the command is left untouched and nothing is reported.
        /// </summary>
        internal static void ApplyCommandType<T0>(T0 command, System.Data.CommandType commandType, char key1, int key2) where T0 : System.Data.Common.DbCommand
        {
            if (((key2 ^ key1) - 123) == 0)
            {
                command.CommandType = commandType;
            }
        }
    }
}
