/*
 * Exposes three BigNumber4 values through getters A, B and C.
 */
namespace DataAccess {
  internal interface INodeCollection {
     BigNumber4 GetNodeA();
     BigNumber4 GetNodeB();
     BigNumber4 GetNodeC();
  }
}
