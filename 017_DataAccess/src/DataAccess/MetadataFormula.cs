/*
 * Implements a metadata function whose result type comes from its arguments rather than from row
 * data. The second argument names a type, and the third and fourth, when present, supply size
 * values. GetReturningDataType evaluates these arguments without a result set. It matches the type
 * name against fixed groups of names to pick a numeric type code and to decide whether the size
 * values mean length, precision or scale. It then has MetadataUtil resolve the column size for the
 * current connection. The resulting ReturnTypeInfo is kept in the inherited ReturnInfo and reused
 * on later calls.
 */
using System;
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    internal sealed class MetadataFormula : FunctionFormula
    {
        /// <summary>
        /// Runs once before the type is first used, so resolver registration precedes any instance.
        /// </summary>
        static MetadataFormula()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// The function name passed to the base is a decoded constant; the argument list is passed
        /// through unchanged.
        /// </summary>
        public MetadataFormula(JavaArrayList<IFormulaEx> arguments)
            : base(StringResolver.DecodeString(4L, null, 994155428, 7), arguments)
        {
        }

        public override ReturnTypeInfo GetReturningDataType(EvalContext context)
        {
            // A result cached by an earlier call is returned without evaluating the arguments
            // again.
            if (ReturnInfo != null)
                return (ReturnTypeInfo)ReturnInfo;

            int argumentCount = GetArgumentCount(), dataType = 0;
            Object firstParameter = null, secondParameter = null;

            // Arguments at index 2 and 3 are read only if present. They are evaluated with a null
            // result set, so they must not depend on row data. With exactly three arguments only
            // firstParameter is set; with two or fewer both stay null.
            if (argumentCount >= 4)
            {
                firstParameter = GetArgument(2).Evaluate(context, null);
                secondParameter = GetArgument(3).Evaluate(context, null);
            }
            else if (argumentCount >= 3)
                firstParameter = GetArgument(2).Evaluate(context, null);

            // With fewer than two arguments no type is chosen, and the exception after this block
            // is thrown.
            if (argumentCount >= 2)
            {
                // The cast throws if the type-name argument evaluates to something other than a
                // string.
                string typeName = (string)GetArgument(1).Evaluate(context, null);
                Object length = null, precision = null, scale = null;

                // Branches are tested top to bottom and the first passing test decides. Most are
                // whole-name case-insensitive comparisons, but some use StartsWith, so a name can
                // be claimed by a prefix branch before a later branch is checked.
                if (Utilities.EqualIgnoreCase(typeName, MIMEPart.DecodeString(null, 2, '\u00A2', 278969502))
                    || Utilities.EqualIgnoreCase(typeName, MelmeTro.Formatters.toitalic.DecodeString(991554494, '\u00EE', 5))
                    || Utilities.EqualIgnoreCase(typeName, ConnectionOption.DecodeString(2, 1116026298, 3))
                    || Utilities.EqualIgnoreCase(typeName, MIMEPart.DecodeString(null, 0, '\u000F', 278963236))
                    || Utilities.EqualIgnoreCase(typeName, nsoftware.IPWorks.ECertMgr.DecodeString(6, 3, 675250406)))
                {
                    dataType = 16;
                    // For this group the first size value is a length; precision and scale stay
                    // null.
                    length = firstParameter;
                }
                else if (Utilities.EqualIgnoreCase(typeName, StringResolver.DecodeString(4L, null, 994149544, 0)))
                {
                    dataType = 2;
                    precision = firstParameter;
                }
                else if (Utilities.EqualIgnoreCase(typeName, MIMEPart.DecodeString(null, 8, '\u00A8', 278964202))
                    || Utilities.EqualIgnoreCase(typeName, ResponseParser.DecodeStringAlternate(0, 333521687, '\u00AE')))
                {
                    dataType = 10;
                    precision = firstParameter;
                }
                else if (Utilities.StartsWith(typeName, ResponseParser.DecodeStringFromTable(5, 851954506, 'C'), true))
                {
                    dataType = 11;
                    precision = firstParameter;
                }
                else if (Utilities.EqualIgnoreCase(typeName, ReturnValueCommand.DecodeTableEntry(1079457925, 8, 1, 5L))
                    || Utilities.EqualIgnoreCase(typeName, MIMEPart.DecodeString(null, 3, '\u00BD', 278967382)))
                {
                    dataType = 12;
                    precision = firstParameter;
                }
                else if (Utilities.EqualIgnoreCase(typeName, MIMEPart.DecodeString(null, 1, '\u00BA', 278969845)))
                {
                    // This code takes both values: with four arguments, for example, the third
                    // becomes precision and the fourth scale.
                    dataType = 15;
                    precision = firstParameter;
                    scale = secondParameter;
                }
                else if (Utilities.EqualIgnoreCase(typeName, ResponseParser.DecodeStringAlternate(0, 333518554, '\u0004'))
                    || Utilities.EqualIgnoreCase(typeName, DaemonDataSourceFactory.ResolveName('\u00A1', 5, 1485129232, typeof(MelmeTro.FileOps.Delete))))
                {
                    dataType = 8;
                    precision = firstParameter;
                    scale = secondParameter;
                }
                else if (Utilities.EqualIgnoreCase(typeName, nsoftware.IPWorks.ECertMgr.DecodeString(8, 3, 675252558))
                    || Utilities.EqualIgnoreCase(typeName, nsoftware.IPWorks.ECertMgr.DecodeString(8, 7, 675252343)))
                {
                    dataType = 7;
                    precision = firstParameter;
                    scale = secondParameter;
                }
                else if (Utilities.EqualIgnoreCase(typeName, DaemonDataSourceFactory.ResolveName('?', 7, 1485141615, typeof(Community.CsharpSqlite.SQLiteClient.SqliteException)))
                    || Utilities.EqualIgnoreCase(typeName, StringResolver.DecodeString(13L, null, 994161669, 3)))
                {
                    // No size values are passed for this code, even when extra arguments were
                    // given.
                    dataType = 3;
                }
                else if (Utilities.StartsWith(typeName, ReturnValueCommand.DecodeTableEntry(1079457950, 7, 7, 7L), true)
                    || Utilities.EqualIgnoreCase(typeName, MIMEPart.DecodeString(null, 0, '\u00B9', 278967385)))
                {
                    // Here the first size value is read as scale, not precision.
                    dataType = 6;
                    scale = firstParameter;
                }
                else if (Utilities.StartsWith(typeName, ConnectionOption.DecodeString(4, 1116023043, 2), true))
                {
                    dataType = 5;
                    scale = firstParameter;
                }
                else if (Utilities.EqualIgnoreCase(typeName, DaemonDataSourceFactory.ResolveName('\u00B7', 4, 1485127720, typeof(execmodel.BaseValue.FloatOperand))))
                {
                    dataType = 17;
                    scale = firstParameter;
                }
                else if (Utilities.EqualIgnoreCase(typeName, ConnectionOption.DecodeString(4, 1116032522, 8))
                    || Utilities.EqualIgnoreCase(typeName, ResponseParser.DecodeStringAlternate(3, 333523684, '\u00CD')))
                {
                    dataType = 9;
                    length = firstParameter;
                }
                else if (Utilities.EqualIgnoreCase(typeName, MIMEPart.DecodeString(null, 4, '\u00F5', 278969582))
                    || Utilities.EqualIgnoreCase(typeName, ResponseParser.DecodeStringAlternate(8, 333521667, '\u00E5'))
                    || Utilities.EqualIgnoreCase(typeName, ConnectionOption.DecodeString(3, 1116032526, 3)))
                {
                    // These names are recognized but rejected with their own error, distinct from
                    // the error for unknown names below; both pass the type name as the message
                    // argument.
                    throw CoreProviderExceptions.Exception(nsoftware.IPWorks.ECertMgr.DecodeString(1, 2, 675258353), StringResolver.DecodeString(6L, null, 994155486, 4), new object[] { typeName });
                }
                else
                {
                    throw CoreProviderExceptions.Exception(nsoftware.IPWorks.ECertMgr.DecodeString(0, 7, 675258356), ResponseParser.DecodeStringFromTable(4, 851960572, '\u0085'), new object[] { typeName });
                }

                // Each size value that is present is converted to text before the call, and absent
                // ones are passed as null. The result is cast to an int array whose first three
                // entries become the three size fields of the ReturnTypeInfo.
                object sizes = MetadataUtil.ResolveColumnSize(context.GetConnection() as IDataConnection, dataType,
                    length == null ? null : SubExpressionWrapper.ToText<System.Object>(length, '\u0332', 881),
                    precision == null ? null : SubExpressionWrapper.ToText<System.Object>(precision, '\u0140', 259),
                    scale == null ? null : SubExpressionWrapper.ToText<System.Object>(scale, '\u00D0', 147), false);

                ReturnInfo = new ReturnTypeInfo(dataType, ((int[])sizes)[0], (sizes as int[])[1], ((int[])sizes)[2]);
            }

            // ReturnInfo can be null here only when fewer than two arguments were given, because
            // every type-name branch either leads to setting ReturnInfo or throws.
            if (ReturnInfo == null)
                throw new System.Exception(ResponseParser.DecodeStringFromTable(3, 851962126, '\u00CC'));

            return (ReturnTypeInfo)ReturnInfo;
        }

        /// <summary>
        /// Groups two table collections and a column collection; Auto layout lets the runtime
        /// choose the order of the fields in memory.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct TableScope
        {
            internal SqlCollection<SqlTable> Tables;
            internal SqlCollection<SqlTable> SecondaryTables;
            internal SqlCollection<SqlColumn> Columns;
        }
    }
}
