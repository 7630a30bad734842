/*
 * Four IColumnExpressionMapper implementations rewrite particular SQL formula columns into other
 * formula expressions. Each IsMappable accepts only a SqlFormulaColumn whose name matches,
 * ignoring case, and whose parameter count is the one that rewriter expects. MapColumn then builds
 * the replacement, or returns the column unchanged when the name does not match. Each static
 * constructor registers a resolver first, and two of them also build constant argument expressions
 * once and share them across every rewritten formula.
 */
using Microsoft.Win32;
using System.Configuration.Install;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security;
using System.ServiceProcess;
using nsoftware.IPWorks;
using System.Net.Mail;
using System.Management;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Reflection.Emit;
using MelmeTro;
using MelmeTro.core;
using System.Windows.Forms;
using TDS.Core;
using EvdeFen.Sql;
using ISqlElement = EvdeFen.Sql.ISqlElement;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;

namespace DataAccess
{
    internal sealed class FormulaColumnRewriter3 : IColumnExpressionMapper
    {
        /// <summary>
        /// Both values are built once in the static constructor and added by reference to every
        /// rewritten formula, so all outputs share these two instances.
        /// </summary>
        private static EvdeFen.Sql.SqlValueExpression Separator;
        private static EvdeFen.Sql.SqlValueExpression Terminator;

        static FormulaColumnRewriter3()
        {
            QueryNormalizer2.RegisterResourceResolver();
            Separator = new SqlValueExpression(new SqlValue(SqlValueType.STRING, ReturnValueCommand.DecodeTableEntry(1079453762, 23, 5, 11L)));
            Terminator = new SqlValueExpression(new SqlValue(SqlValueType.STRING, MelmeTro.core.MIMEPart.Ⴃ(null, 3, '"', 278967386)));
        }

        public EvdeFen.Sql.SqlExpression MapColumn(EvdeFen.Sql.SqlColumn column)
        {
            SqlFormulaColumn formula;
            SqlFormulaColumn inner;
            SqlFormulaColumn result;
            SqlCollection<SqlExpression> arguments;
            SqlCollection<SqlExpression> innerArguments;
            if (MelmeTro.core.Utilities.EqualIgnoreCase(MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u0088', 278967291), column.GetColumnName()))
            {
                formula = (SqlFormulaColumn)column;
                arguments = new SqlCollection<SqlExpression>();
                // With any count other than two, the method falls through and returns the column
                // unchanged even though its name matched. For parameters a and b, the result is an
                // outer formula over (inner(a, Separator, b), Terminator).
                if (formula.GetParameters().Size() == 2)
                {
                    innerArguments = new SqlCollection<SqlExpression>();
                    innerArguments.Add(formula.GetParameters().Get(0));
                    innerArguments.Add(Separator);
                    innerArguments.Add(formula.GetParameters().Get(1));
                    // The inner formula gets no alias; only the outer formula carries the original
                    // alias.
                    inner = new SqlFormulaColumn(ResponseParser.DecodeStringAlternate(5, 333531087, 'f'), innerArguments);
                    arguments.Add(inner);
                    arguments.Add(Terminator);
                    // Unlike the other rewriters here, this one passes GetAlias() directly without
                    // checking HasAlias first.
                    result = new SqlFormulaColumn(StringResolver.DecodeString(5L, null, 994155428, 7), formula.GetAlias(), arguments);
                    return result;
                }
            }
            return column;
        }

        public bool IsMappable(EvdeFen.Sql.SqlColumn column)
        {
            SqlFormulaColumn formula;
            if (column is SqlFormulaColumn)
            {
                formula = (SqlFormulaColumn)column;
                if (MelmeTro.core.Utilities.EqualIgnoreCase(MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'B', 278967291), formula.GetColumnName()))
                {
                    // Exactly two parameters are required, which is the only case MapColumn
                    // rewrites.
                    return 2 == formula.GetParameters().Size();
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Renames a zero-parameter formula column to another function name. It keeps the alias when
    /// the column has one and passes the empty parameter collection through.
    /// </summary>
    internal sealed class JoinFormulaRewriter : IColumnExpressionMapper
    {
        static JoinFormulaRewriter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public EvdeFen.Sql.SqlExpression MapColumn(EvdeFen.Sql.SqlColumn column)
        {
            SqlFormulaColumn formula;
            SqlFormulaColumn result;
            if (MelmeTro.core.Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079432920, 13, 3, 0L), column.GetColumnName()))
            {
                formula = (SqlFormulaColumn)column;
                if (column.HasAlias())
                    result = new SqlFormulaColumn(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.Events.ႭႠ), 1, 1094184431), formula.GetAlias(), formula.GetParameters());
                else
                    result = new SqlFormulaColumn(TDS.Core.TDS_Token.DecodeCachedString(typeof(Base32Tea), 5, 1094184427), formula.GetParameters());
                return result;
            }
            return column;
        }

        public bool IsMappable(EvdeFen.Sql.SqlColumn column)
        {
            SqlFormulaColumn formula;
            if (column is SqlFormulaColumn)
            {
                formula = (SqlFormulaColumn)column;
                if (MelmeTro.core.Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079432923, 14, 0, 11L), formula.GetColumnName()))
                {
                    // Only calls with no arguments qualify; MapColumn itself does not check the
                    // count again.
                    return 0 == formula.GetParameters().Size();
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Follows the same pattern as JoinFormulaRewriter: a matching zero-parameter formula is
    /// renamed, its alias is kept only when HasAlias is true, and its parameters pass through.
    /// </summary>
    internal sealed class AliasFormulaRewriter : IColumnExpressionMapper
    {
        static AliasFormulaRewriter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public EvdeFen.Sql.SqlExpression MapColumn(EvdeFen.Sql.SqlColumn column)
        {
            SqlFormulaColumn formula;
            SqlFormulaColumn result;
            // Once the name matches, MapColumn accepts any column type and casts it to
            // SqlFormulaColumn.
            if (MelmeTro.core.Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079432903, 8, 6, 4L), column.GetColumnName()))
            {
                formula = (SqlFormulaColumn)column;
                if (column.HasAlias())
                    result = new SqlFormulaColumn(DaemonDataSourceFactory.ResolveName('\n', 7, 1485121398, typeof(EmptyTextFormatterA)), formula.GetAlias(), formula.GetParameters());
                else
                    result = new SqlFormulaColumn(DaemonDataSourceFactory.ResolveName('Õ', 6, 1485121399, typeof(ArgumentHolder)), formula.GetParameters());
                return result;
            }
            return column;
        }

        public bool IsMappable(EvdeFen.Sql.SqlColumn column)
        {
            SqlFormulaColumn formula;
            if (column is SqlFormulaColumn)
            {
                formula = (SqlFormulaColumn)column;
                if (MelmeTro.core.Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079432896, 14, 1, 2L), formula.GetColumnName()))
                {
                    return 0 == formula.GetParameters().Size();
                }
            }
            return false;
        }

        /// <summary>
        /// Auto layout lets the runtime order these fields as it chooses, so the struct cannot be
        /// marshaled to native code with a fixed layout.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct RetryState
        {
            internal int RetryCount;
            internal MelmeTro.core.ICoreMethod Method;
            internal MelmeTro.core.j2cs.JavaArrayList<MelmeTro.core.MIRORELRetryException> Exceptions;
        }
    }

    /// <summary>
    /// Replaces a zero-argument formula column with a formula that takes two fixed arguments: a
    /// nested zero-argument formula and a string value.
    /// </summary>
    internal sealed class CollectionFormulaRewriter : IColumnExpressionMapper
    {
        /// <summary>
        /// Both arguments are created once in the static constructor, and the same instances are
        /// added to every result.
        /// </summary>
        private static EvdeFen.Sql.SqlValueExpression ValueArgument;
        private static EvdeFen.Sql.SqlFormulaColumn FormulaArgument;

        static CollectionFormulaRewriter()
        {
            QueryNormalizer2.RegisterResourceResolver();
            ValueArgument = new SqlValueExpression(SqlValueType.STRING, ResponseParser.DecodeStringAlternate(7, 333531227, '\u0001'));
            // FormulaArgument is itself a formula with an empty parameter collection.
            FormulaArgument = new SqlFormulaColumn(DaemonDataSourceFactory.ResolveName('Í', 7, 1485121398, typeof(TDS.Core.TDSPacket)), new SqlCollection<SqlExpression>());
        }

        public EvdeFen.Sql.SqlExpression MapColumn(EvdeFen.Sql.SqlColumn column)
        {
            SqlFormulaColumn formula;
            SqlFormulaColumn result;
            SqlCollection<SqlExpression> arguments;
            if (MelmeTro.core.Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079432945, 28, 0, 9L), column.GetColumnName()))
            {
                formula = (SqlFormulaColumn)column;
                // The original parameters are not copied; because IsMappable requires zero, a
                // column that passed it loses nothing.
                arguments = new SqlCollection<SqlExpression>();
                arguments.Add(FormulaArgument);
                arguments.Add(ValueArgument);
                // When the column has an alias, the new formula keeps it; without one, the
                // two-argument constructor builds the formula unaliased.
                if (column.HasAlias())
                    result = new SqlFormulaColumn(MelmeTro.core.MIMEPart.Ⴃ(null, 5, '¢', 278974297), formula.GetAlias(), arguments);
                else
                    result = new SqlFormulaColumn(MelmeTro.core.MIMEPart.Ⴃ(null, 7, '?', 278974299), arguments);
                return result;
            }
            return column;
        }

        public bool IsMappable(EvdeFen.Sql.SqlColumn column)
        {
            SqlFormulaColumn formula;
            if (column is SqlFormulaColumn)
            {
                formula = (SqlFormulaColumn)column;
                // Only calls with no arguments are accepted, which is why MapColumn can discard
                // the original parameter list.
                if (MelmeTro.core.Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079432944, 11, 1, 9L), formula.GetColumnName()))
                {
                    return 0 == formula.GetParameters().Size();
                }
            }
            return false;
        }
    }
}
