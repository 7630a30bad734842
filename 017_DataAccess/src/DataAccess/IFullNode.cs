/*
 * Extends IChildLinked and adds six BigNumber4 getters, A through F.
 */
namespace DataAccess {
  internal interface IFullNode : IChildLinked, IKeyEncoder, IBytesProvider, ISiblingProvider {
     BigNumber4 GetFullA();
     BigNumber4 GetFullB();
     BigNumber4 GetFullC();
     BigNumber4 GetFullD();
     BigNumber4 GetFullE();
     BigNumber4 GetFullF();
  }
}
