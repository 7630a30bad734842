/*
 * Handles a MySQL command packet and returns an IAckReader.
 */
namespace DataAccess {
  internal interface IPacketHandler {
     IAckReader HandlePacket(MySQL.Core.MySqlCommandPacket packet);
  }
}
