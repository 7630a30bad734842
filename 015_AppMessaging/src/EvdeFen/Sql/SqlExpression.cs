/*
 * Abstract base for SQL expression nodes that report whether they can be evaluated, evaluate
 * themselves, and deep-clone.
 */
namespace EvdeFen.Sql
{
    public abstract class SqlExpression : ISqlCloneable
    {
        public abstract bool IsEvaluatable();

        public abstract SqlValue Evaluate();

        public abstract object Clone();

        protected abstract void Copy(SqlExpression obj);
    }
}
