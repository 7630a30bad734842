/*
 * Rewrites one named SQL formula column into a formula with another name. It implements
 * IColumnExpressionMapper, so a caller can test a column with IsMappable and then replace it with
 * MapColumn. The static constructor registers a resolver before either method first runs. Both
 * methods compare names without regard to case.
 */
using System;
using EvdeFen.Sql;



namespace DataAccess
{
    internal sealed class ColumnAliasRewriter2 : IColumnExpressionMapper
    {
        static ColumnAliasRewriter2()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public EvdeFen.Sql.SqlExpression MapColumn(SqlColumn column)
        {
            SqlFormulaColumn formula;
            SqlExpression result;

            // A column whose name matches is cast straight to SqlFormulaColumn, so a column of
            // another type with that name makes the cast throw InvalidCastException.
            if (MelmeTro.core.Utilities.EqualIgnoreCase(MelmeTro.Formatters.toitalic.Ⴃ(991553175, '\u001F', 4), column.GetColumnName()))
            {
                formula = (SqlFormulaColumn)column;

                // The alias is carried over only when the column has one, and the parameters pass
                // through unchanged, so the rewrite changes only the function name.
                if (column.HasAlias())
                    result = new SqlFormulaColumn(TDS.Core.TDS_Token.DecodeCachedString(typeof(ProviderOptions3), 2, 1094184808), formula.GetAlias(), formula.GetParameters());
                else
                    result = new SqlFormulaColumn(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxMutexHeld), 0, 1094184810), formula.GetParameters());

                return result;
            }
            return column;
        }

        public bool IsMappable(SqlColumn column)
        {
            SqlFormulaColumn formula;

            if (column is SqlFormulaColumn)
            {
                formula = (SqlFormulaColumn)column;
                // Only calls with exactly two arguments qualify; a matching name with any other
                // count leaves the column unmapped.
                if (MelmeTro.core.Utilities.EqualIgnoreCase(MelmeTro.Formatters.toitalic.Ⴃ(991553169, '\u0017', 2), formula.GetColumnName()))
                    return 2 == formula.GetParameters().Size();
            }
            return false;
        }

        /// <summary>
        /// The value is cast to string through object, so a T0 other than string throws
        /// InvalidCastException, while null makes TryParse return false with result set to 0.
        /// </summary>
        internal static bool TryParseByte<T0>(T0 value, ref byte result, char seed, int key) where T0 : class
        {
            return byte.TryParse((string)(object)value, out result);
        }

        internal sealed class FilterHolder
        {
            internal nsoftware.IPWorks.ESSLFilter sslFilter;
            internal MelmeTro.core.ISocketWriter writer;

            internal FilterHolder()
            {
            }
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct NodeState
        {
            internal CacheNode First;
            internal CacheNode Second;
            internal int Index;
            internal bool Flag;
            internal PageData Page;
        }
    }
}
