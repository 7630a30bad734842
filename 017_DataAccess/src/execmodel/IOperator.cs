using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace execmodel
{
    /// <summary>
    /// A node of the in-memory execution tree (BaseOperator implements it): its parent and child
    /// operands, preparing against the compilation, running on a row and the metadata of its
    /// result.
    /// </summary>
    public interface IOperator
    {
        IOperator Parent();
        JavaArrayList<IOperand> Children();
        void Prepare(ICompilationResult compilation);
        IValue Exec(IRow row);
        IValue Finalize(IRow row);
        bool IsStaticValue();
        bool IsAggregatable();
        bool IsGroupBy();
        bool IsOrderBy();
        bool IsPartitioning();
        bool EqualsToGroup(IOperand operand);
        IOperator[] GetResultDimensions();
        ColumnInfo GetTargetMetaData(int column, int level);
    }
}
