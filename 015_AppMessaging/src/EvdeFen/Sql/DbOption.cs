/*
 * Captures the database settings from a DbOptionBuilder once, in the constructor. A missing or
 * wrongly typed value gets a default, and four fields are fixed whatever the builder holds. A
 * generic helper parses a date against one exact format.
 */
namespace EvdeFen.Sql
{
  public sealed class DbOption
  {
    public bool SourceResolvesAliases;
    public bool SupportsAccessMultipleIdSelect;
    public string[] PreferredDateFormats;
    public string[] ServerSideFunctions;
    public bool HasDynamicProperty;
    public string ResultsIncludeSchema;
    public bool SourceResolvesConstantColumns;
    public bool AllowMultipleConnections;
    public string[] DDLCapabilities;
    public string[] DMLCapabilities;
    public string[] SqlCap;
    public bool SupportTransaction;

    /// <summary>
    /// Booleans default to false, and the two string arrays to empty arrays. ResultsIncludeSchema
    /// becomes an empty string when unset, or comma-joined text when a string array was configured.
    /// </summary>
    public DbOption(DbOptionBuilder builder)
    {
      SourceResolvesAliases = builder.GetConfigAsBoolean(DbOptions.SourceResolvesAliases, false);
      SupportsAccessMultipleIdSelect = builder.GetConfigAsBoolean(DbOptions.SupportsAccessMultipleIdSelect, false);
      PreferredDateFormats = builder.GetConfigAsStringArray(DbOptions.PreferredDateFormats, new string[0]);
      ServerSideFunctions = builder.GetConfigAsStringArray(DbOptions.ServerSideFunctions);
      HasDynamicProperty = builder.GetConfigAsBoolean(DbOptions.HasDynamicProperty, false);
      ResultsIncludeSchema = builder.GetConfigAsString(DbOptions.ResultsIncludeSchema);
      SourceResolvesConstantColumns = builder.GetConfigAsBoolean(DbOptions.SourceResolvesConstantColumns, false);
      SupportTransaction = builder.GetConfigAsBoolean(DbOptions.SupportTransaction, false);
      // Not read from the builder: multiple connections are always allowed, DDLCapabilities is
      // always empty, and DMLCapabilities and SqlCap are always null.
      AllowMultipleConnections = true;
      DDLCapabilities = new string[0];
      DMLCapabilities = null;
      SqlCap = null;
    }

    public bool GetSourceResolvesAliases()
    {
      return SourceResolvesAliases;
    }

    public bool GetSupportsAccessMultipleIdSelect()
    {
      return SupportsAccessMultipleIdSelect;
    }

    public string[] GetPreferredDateFormats()
    {
      return PreferredDateFormats;
    }

    public string[] GetServerSideFunctions()
    {
      return ServerSideFunctions;
    }

    public bool GetHasDynamicProperty()
    {
      return HasDynamicProperty;
    }

    public string GetResultsIncludeSchema()
    {
      return ResultsIncludeSchema;
    }

    public bool GetSourceResolvesConstantColumns()
    {
      return SourceResolvesConstantColumns;
    }

    /// <summary>
    /// Text and format are cast through object to string, so at run time they must be strings or
    /// null, or the cast throws InvalidCastException. ParseExact throws FormatException when the
    /// text does not match the format exactly.
    /// </summary>
    internal static System.DateTime ParseDate<T0, T1, T2>(T0 text, T2 format, T1 provider, int key1, int key2) where T0 : class where T1 : System.IFormatProvider where T2 : class
    {
        return System.DateTime.ParseExact((string)(object)text, (string)(object)format, provider);
    }
  }
}
