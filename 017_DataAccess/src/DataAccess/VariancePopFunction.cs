using EvdeFen.Functions;
namespace DataAccess {
    /// <summary>
    /// Population variance aggregate; the VarP kind separates it from VarianceFunction.
    /// </summary>
    internal sealed class VariancePopFunction : AvgAggregate {
    #region Methods
        public VariancePopFunction() : base(DummyAggregate.VarP) { }
        #endregion 
    }
}
