namespace EvdeFen.Sql
{
  public class FunctionSearchOptions
  {
    /// <summary>
    /// The byte casts keep each value within 0 to 255, stored as int.
    /// </summary>
    public const int SEARCH_OPTION_AUTO = (byte)0;
    public const int SEARCH_OPTION_CLIENT = (byte)1;
    public const int SEARCH_OPTION_SERVER = (byte)2;
  }
}
