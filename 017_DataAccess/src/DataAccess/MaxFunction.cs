using EvdeFen.Functions;
namespace DataAccess {
    /// <summary>
    /// Maximum aggregate; the Max kind is its only difference from MinFunction.
    /// </summary>
    internal sealed class MaxFunction : DummyAggregate { 
    #region Methods
        public MaxFunction() : base(DummyAggregate.Max) { }
        #endregion 
    }
}
