/*
 * Pairs an option-type code with a data context Type. The two shared presets, Default (code 0) and
 * EnhancedQuery (code 1), both have a null context class.
 */
using System;

namespace EvdeFen.Sql
{
  public class DataAccessOptions
  {
    public const int OPTION_TYPE_DEFAULT = 0;
    public const int OPTION_TYPE_ENHANCED_QUERY = 1;

    public readonly int OptionType;
    public readonly Type DataContextClass;

    public DataAccessOptions(int optionType, Type dataContextClass)
    {
      OptionType = optionType;
      DataContextClass = dataContextClass;
    }

    public static DataAccessOptions Default = new DataAccessOptions(OPTION_TYPE_DEFAULT, null);
    public static DataAccessOptions EnhancedQuery = new DataAccessOptions(1, null);
  }
}
