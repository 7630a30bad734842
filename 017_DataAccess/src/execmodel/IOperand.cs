using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace execmodel
{
    /**
     * Java like interface provides methods for building a column operand.
     */
    public interface IOperand : IOperator, IProjectedSqlCollection, IValue
    {
        /// <summary>
        /// Says whether the operand comes from a pseudo source or is a server function.
        /// </summary>
        bool IsPseudoSrc();
        bool IsServerFunc();
    }
}
