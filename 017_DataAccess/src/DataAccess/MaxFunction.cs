/*
 * Sealed aggregate that hands DummyAggregate.Max to its base constructor, plus a list-slot helper.
 */
using EvdeFen.Functions;
namespace DataAccess {
    internal sealed class MaxFunction : DummyAggregate { 
    #region Methods
        public MaxFunction() : base(DummyAggregate.Max) { }
        #endregion 

    /// <summary>
    /// Overwrites an existing slot, so index must fall below the ArrayList's Count.
    /// </summary>
    internal static void FillList<T0, T1>(T1 list, int index, T0 item, int key1, int key2) where T0 : class where T1 : System.Collections.ArrayList
    {
        list[index] = item;
    }
    }
}
