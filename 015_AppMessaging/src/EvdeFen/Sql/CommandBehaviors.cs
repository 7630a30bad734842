/*
 * Integer codes for the default, schema-only and single-row command behaviours.
 */
namespace EvdeFen.Sql
{
  public class CommandBehaviors
  {
    public const int DEFAULT = 0;
    public const int SCHEMA_ONLY = 2;
    public const int SINGLE_ROW = 8;
  }
}
