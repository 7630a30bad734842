/*
 * Sealed aggregate passing DummyAggregate.Var to its AvgAggregate base constructor.
 */
using EvdeFen.Functions;
namespace DataAccess {
    internal sealed class VarianceFunction : AvgAggregate { 
    #region Methods
        public VarianceFunction() : base(DummyAggregate.Var) { }
        #endregion 
    }
}
