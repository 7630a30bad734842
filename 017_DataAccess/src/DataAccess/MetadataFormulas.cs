/*
 * Four IFormula implementations turn a metadata input into a single value: each Evaluate reads
 * named text entries from the input through MetadataUtilExt.GetNamedValue, parses them to
 * integers, and picks a result by the parsed type code, returning null when the code does not
 * match. None of them supplies a SQL column or function, so GetColumn and GetFunction return null
 * throughout. Alongside them sit an ordinal-based comparer for ColumnInfo, a holder for a column
 * collection, and FunctionDefinition, a plain record of a name, display name, two integers and an
 * optional formula.
 */
using System.Collections.Generic;
using EvdeFen.Sql;
using MelmeTro.Formatters;

namespace DataAccess
{
    #region Class MetadataIntFormula

    internal sealed class MetadataIntFormula : IFormula
    {
        public object Evaluate(object input)
        {
            // The named entry's text is cast to string and parsed with -1 as the fallback
            // argument, and the branches below treat -1 or less as no value.
            string valueText = (string)global::MelmeTro.core.MetadataUtilExt.GetNamedValue(input, global::MelmeTro.Formatters.toitalic.Ⴃ(991551690, '(', 1), 16);
            int value = MelmeTro.core.Utilities.GetValueAsInt(valueText, -1);

            // A second named entry carries the type code that selects the branch.
            string typeText = (string)global::MelmeTro.core.MetadataUtilExt.GetNamedValue(input, ReturnValueCommand.DecodeTableEntry(1079456146, 28, 7, 12L), 16);
            int typeCode = MelmeTro.core.Utilities.GetValueAsInt(typeText, -1);

            switch (typeCode)
            {
                // Types 5 and 6 default to 6 when no value is present, e.g. value -1 with type 5
                // yields 6, while value 3 yields 3.
                case 5:
                case 6:
                {
                    return (value <= (-1) ? 6 : value);
                }
                // Type 17 defaults to 0 instead, so value -1 yields 0.
                case 17:
                {
                    return (value <= (-1) ? 0 : value);
                }
                // Any other type code, including -1 from unparsable text, gives null rather than a
                // number.
                default:
                {
                    return null;
                }
            }
        }

        public SqlFormulaColumn GetColumn()
        {
            return null;
        }

        public IFunction GetFunction()
        {
            object function = (null);
            // Casting null with as yields null, so no function is supplied.
            return (function) as IFunction;
        }

        /// <summary>
        /// Returns the node's InnerText only when key XOR seed equals 29, e.g. seed 0 and key 29;
        /// any other pair returns null without reading the node.
        /// </summary>
        internal static string ReadNodeText<T0>(T0 node, int seed, int key) where T0 : global::System.Xml.XmlNode
        {
            if ((key ^ seed) - 29 == 0)
            {
                return node.InnerText;
            }

            return null;
        }
    }

    #endregion

    #region Class MetadataValueFormula

    internal sealed class MetadataValueFormula : IFormula
    {
        public object Evaluate(object input)
        {
            string valueText = (string)global::MelmeTro.core.MetadataUtilExt.GetNamedValue(input, global::nsoftware.IPWorks.ECertMgr.Ⴍ(5, 6, 675277510), 16);
            int value = MelmeTro.core.Utilities.GetValueAsInt(valueText, -1);

            string typeText = (string)global::MelmeTro.core.MetadataUtilExt.GetNamedValue(input, ReturnValueCommand.DecodeTableEntry(1079456151, 4, 2, 5L), 16);
            int typeCode = MelmeTro.core.Utilities.GetValueAsInt(typeText, -1);

            // Unlike MetadataIntFormula there is no default here: a missing or negative value ends
            // evaluation with null before the type code is consulted.
            if (value <= -1)
            {
                return null;
            }

            // Only these eight type codes pass the parsed value through unchanged, boxed as int.
            switch (typeCode)
            {
                case 2:
                case 7:
                case 8:
                case 10:
                case 11:
                case 12:
                case 15:
                case 21:
                {
                    return value;
                }
                default:
                {
                    return null;
                }
            }
        }

        public SqlFormulaColumn GetColumn()
        {
            return null;
        }

        public IFunction GetFunction()
        {
            object function = (null);
            return (function) as IFunction;
        }
    }

    #endregion

    #region Class MetadataLevelFormula

    internal sealed class MetadataLevelFormula : IFormula
    {
        public object Evaluate(object input)
        {
            string valueText = (string)global::MelmeTro.core.MetadataUtilExt.GetNamedValue(input, ResponseParser.DecodeStringAlternate(5, 333521671, '\u001F'), 16);
            int value = MelmeTro.core.Utilities.GetValueAsInt(valueText, -1);

            string typeText = (string)global::MelmeTro.core.MetadataUtilExt.GetNamedValue(input, ReturnValueCommand.DecodeTableEntry(1079456150, 1, 3, 10L), 16);
            int typeCode = MelmeTro.core.Utilities.GetValueAsInt(typeText, -1);

            // Only type 16 yields a result, and the value is returned without a range check, so -1
            // from an unparsable entry passes through.
            if (typeCode == 16)
            {
                return value;
            }
            return null;
        }

        public SqlFormulaColumn GetColumn()
        {
            return null;
        }

        public IFunction GetFunction()
        {
            object function = (null);
            return (function) as IFunction;
        }
    }

    #endregion

    #region Class MetadataNameFormula

    internal sealed class MetadataNameFormula : IFormula
    {
        public object Evaluate(object input)
        {
            // Only the type code is read; no value entry is consulted.
            string typeText = (string)global::MelmeTro.core.MetadataUtilExt.GetNamedValue(input, ReturnValueCommand.DecodeTableEntry(1079456147, 2, 6, 3L), 16);
            int typeCode = MelmeTro.core.Utilities.GetValueAsInt(typeText, -1);

            if (typeCode == 16)
            {
                // For type 16 the result is the string produced by ConnectionOption.DecodeString,
                // not a number.
                return global::MelmeTro.core.ConnectionOption.DecodeString(12, 1116035100, 3);
            }
            return null;
        }

        public SqlFormulaColumn GetColumn()
        {
            return null;
        }

        public IFunction GetFunction()
        {
            object function = (null);
            return (function) as IFunction;
        }

        /// <summary>
        /// The argument must be a System.Threading.Thread at run time, otherwise the cast throws
        /// InvalidCastException.
        /// </summary>
        internal static void SetIsBackground<T0>(T0 thread, bool value, int key1, int key2) where T0 : class
        {
            ((System.Threading.Thread)(object)thread).IsBackground = value;
        }
    }

    #endregion

    #region Class ColumnOrdinalComparer

    internal sealed class ColumnOrdinalComparer : IComparer<ColumnInfo>
    {
        public int Compare(ColumnInfo x, ColumnInfo y)
        {
            // Sorts ascending by ordinal: a negative result places x before y, e.g. ordinals 2 and
            // 5 give -3.
            return x.GetOrdinal() - y.GetOrdinal();
        }

        internal sealed class ColumnCollectionHolder
        {
            /// <summary>
            /// The constructor leaves this unassigned, so it stays null until set.
            /// </summary>
            internal SqlCollection<SqlColumn> Columns;

            internal ColumnCollectionHolder()
            {
            }
        }
    }

    #endregion

    #region Class FunctionDefinition

    internal sealed class FunctionDefinition
    {
        public string Name;
        public int Arity;
        public int Precision;
        public string DisplayName;
        public IFormula Formula;

        /// <summary>
        /// Uses arg as both Name and DisplayName.
        /// </summary>
        public FunctionDefinition(string arg, int prec, int relation)
            : this(arg, arg, prec, relation)
        {
        }

        public FunctionDefinition(string wildArg, string displayName, int prec, int relation) : this(wildArg, displayName, prec, relation, null)
        {
        }

        /// <summary>
        /// prec is stored in Arity and relation in Precision; formula may be null, which is what
        /// the shorter overloads pass.
        /// </summary>
        public FunctionDefinition(string wildArg, string displayName, int prec, int relation, IFormula formula)
        {
            this.Name = wildArg;
            this.Precision = relation;
            this.Arity = prec;
            this.DisplayName = displayName;
            this.Formula = formula;
        }
    }

    #endregion
}
