/*
 * Single-method contract that moves to an int position.
 */
namespace DataAccess {
  internal interface IPositionSetter {
     void SetPosition(int position);
  }
}
