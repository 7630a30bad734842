/*
 * Sealed aggregate whose constructor passes DummyAggregate.Min to the DummyAggregate base.
 */
using EvdeFen.Functions;
namespace DataAccess {
    internal sealed class MinFunction : DummyAggregate { 
    #region Methods
        public MinFunction() : base(DummyAggregate.Min) { }
        #endregion 
    }
}
