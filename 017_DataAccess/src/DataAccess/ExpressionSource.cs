/*
 * Declares the abstract source that yields an SQL expression on demand.
 */
using MelmeTro.core;
using MelmeTro.core.j2cs;

using EvdeFen.Sql;

namespace DataAccess {
    internal abstract class ExpressionSource {

        public abstract SqlExpression GetExpression();

        protected ExpressionSource() {
        }
    }
}
