using EvdeFen.Sql;

namespace execmodel
{
    /**
     * Java like interface provides methods for conditional operation.
     */
    public interface IConditionOperator : IOperand
    {
        /// <summary>
        /// Exposes the SQL condition node and the join behind this operator.
        /// </summary>
        SqlConditionNode GetSqlConditionNode();
        SqlJoin GetSqlJoin();
    }
}
