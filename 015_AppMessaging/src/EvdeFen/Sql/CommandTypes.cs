/*
 * Integer codes for text, table and procedure command kinds.
 */
namespace EvdeFen.Sql
{
  public class CommandTypes
  {
    public const int TEXT = 1;
    public const int TABLE = 512;
    public const int PROCEDURE = 4;
  }
}
