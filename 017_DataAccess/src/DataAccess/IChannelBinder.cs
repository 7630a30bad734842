/*
 * Single-method contract that binds a channel to a given TreeNode.
 */
namespace DataAccess {
  internal interface IChannelBinder {
     void BindChannel(TreeNode node);
  }
}
