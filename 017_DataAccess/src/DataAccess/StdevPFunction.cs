/*
 * Sealed aggregate passing DummyAggregate.StdevP to its AvgAggregate base constructor.
 */
using EvdeFen.Functions;
namespace DataAccess {
    internal sealed class StdevPFunction : AvgAggregate { 
    #region Methods
        public StdevPFunction() : base(DummyAggregate.StdevP) { }
        #endregion 
    }
}
