/*
 * Operand bound to a source column: it holds its source table, column name, value expression,
 * position, metadata and parent operator. It can take another plug as its origin and be copied,
 * either as is or with a new nesting level and associated source node, which NestedLevel and
 * AssociatedNode report.
 */
using System;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace execmodel
{
    /**
     * Java like interface provides methods for building a column operator.
     */
    public interface IPlugOperand : IOperand
    {
        SqlTable SourceTable();
        void SetSourceTable(SqlTable srcTable);
        String SourcColumn();
        SqlExpression ValueExpression();
        SqlExpression GetSqlPrimitive();
        bool IsParameterValue();
        void SetSourcePosition(int position);
        int GetSourcePosition();
        void SetSourceMetaData(int ordinal, ColumnInfo meta);
        void SetParentOperator(IOperator parent);
        void FeedBy(IPlugOperand originPlug);

        IPlugOperand MakeCopy();
        IPlugOperand MakeCopy(int newNestedLevel, SelectStatement.SourceMap.SourceNode associatedNode);
        int NestedLevel();
        SelectStatement.SourceMap.SourceNode AssociatedNode();
        /// <summary>
        /// Takes the collector buffer and returns a ByteBuffer after adding this operand's
        /// identifier.
        /// </summary>
        ByteBuffer AppendIdentifier(ByteBuffer collector);
    }
}
