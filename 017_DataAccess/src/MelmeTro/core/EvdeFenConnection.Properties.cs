/*
 * Reads this connection's settings into nullable typed properties once and caches them until
 * Invalidate clears the ValuesRead flag in innerSettings. Initialize pulls each setting through
 * helpers that turn a missing, empty or unconvertible value into null instead of throwing. The log
 * file path is resolved against the connection's location, and DisableTelemetry falls back to an
 * environment variable when no connection property gives it. The static constructors of both
 * nested classes register a resource resolver before either type is first used.
 */
using System;

using MelmeTro;
using System.Data.Common;

namespace MelmeTro.core {
  internal abstract partial class EvdeFenConnection : ICoreConnection, EvdeFen.Sql.IDataConnection, LogEventHandler {

    /// <summary>
    /// Groups the provider-specific extension objects as plain public fields.
    /// </summary>
    internal sealed class ProviderExtensions {
      public EvdeFen.Sql.IProviderOptionsExtension ProviderOptionsExtension;
      public EvdeFen.Sql.IDataTypeExtension DataTypeExtension;
      public EvdeFen.Sql.IFunctionResolver FunctionResolver;
      public IExternalBulkInfoColumns ExternalBulkInfoColumns;
      public ICustomizedCapabilities CustomizedCapabilities;

      /// <summary>
      /// A static constructor runs once, before the first use of the type, so the resolver is
      /// registered before any instance exists.
      /// </summary>
      static ProviderExtensions() {
        DataAccess.QueryNormalizer2.RegisterResourceResolver();
      }
    }

    protected internal partial class Properties  {      

      /// <summary>
      /// Performs the same registration as ProviderExtensions, so whichever class is touched first
      /// triggers it.
      /// </summary>
      static Properties() {
        DataAccess.QueryNormalizer2.RegisterResourceResolver();
      }

      /// <summary>
      /// Reads all settings only while ValuesRead is false. The flag is set only after the last
      /// read, so an exception escaping before that point leaves it false and the next call starts
      /// again from the top.
      /// </summary>
      public void Initialize(EvdeFenConnection conn) {
        if (!this.innerSettings.ValuesRead) {
          DefaultStringColumnSize = this.ParseIntProperty(conn, DataAccess.DaemonDataSourceFactory.ResolveName('\u000E', 4, 1485133895, typeof(MelmeTro.Formatters.charindex)));
          DefaultDecimalPrecision = this.ParseIntProperty(conn, MIMEPart.Ⴃ(null, 0, 'ã', 278963964));
          DefaultDecimalScale = this.ParseIntProperty(conn, nsoftware.IPWorks.ECertMgr.Ⴍ(15, 3, 675257565));
          DefaultTimeStampScale = this.ParseIntProperty(conn, DataAccess.ResponseParser.DecodeStringFromTable(3, 851960782, '¦'));
          BooleanColumnSize = this.ParseIntProperty(conn, DataAccess.ReturnValueCommand.DecodeTableEntry(1079447419, 24, 5, 15L));
          DateTimeColumnSize = this.ParseIntProperty(conn, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.getrootpath), 5, 1094175221));
          DateColumnSize = this.ParseIntProperty(conn, MelmeTro.Formatters.toitalic.Ⴃ(991559481, '\u008F', 1));
          TimeColumnSize = this.ParseIntProperty(conn, DataAccess.StringResolver.DecodeString(10L, null, 994155015, 5));
          // The log file goes through ResolveLogFilePath rather than being read raw, so a relative
          // path can be rebased.
          LogFile = this.ResolveLogFilePath(conn);
          LogVerbosity = this.ParseIntProperty(conn, DataAccess.ResponseParser.DecodeStringFromTable(4, 851955540, 'Î'));
          MaxPrecision = this.ParseIntProperty(conn, TDS.Core.TDS_Token.DecodeCachedString(typeof(ICredentialRetriever), 2, 1094175129));
          MaxKeyColumnSize = this.ParseIntProperty(conn, MelmeTro.Formatters.toitalic.Ⴃ(991559500, '\u0003', 7));
          Offline = this.ParseBoolProperty(conn, DataAccess.StringResolver.DecodeString(2L, null, 994155060, 7));
          // The property name for QueryPassthrough comes from configuration, with a fixed name
          // passed as the fallback.
          QueryPassthrough = this.ParseBoolProperty(conn, ProviderOptions.Configurations.GetConfigAsString(EvdeFen.Sql.DbOptions.QueryPassthroughAlternativeName, TDS.Core.TDS_Token.DecodeCachedString(typeof(DataAccess.TupleNode), 8, 1094169465)));
          DisableTelemetry = this.ParseBoolProperty(conn, DataAccess.ReturnValueCommand.DecodeTableEntry(1079447454, 0, 2, 0L));
          // Null here means the connection property was absent or unparsable. Only then is the
          // environment variable consulted.
          if (DisableTelemetry == null) {
            DisableTelemetry = this.ParseBoolValue(DataAccess.ReturnValueCommand.DecodeTableEntry(1079447444, 24, 8, 0L));
          }
          // These three booleans take explicit defaults: true for catalog and schema, and false
          // for views-as-tables.
          ReturnCatalog = conn.GetConnectionPropertyAsBoolean(DataAccess.ResponseParser.DecodeStringFromTable(1, 851967018, '7'), true);
          ReturnSchema = conn.GetConnectionPropertyAsBoolean(DataAccess.ResponseParser.DecodeStringAlternate(6, 333523108, 'ú'), true);
          ReturnViewsAsTables = conn.GetConnectionPropertyAsBoolean(DataAccess.StringResolver.DecodeString(7L, null, 994155044, 1), false);
          // Tables, Views and UserDefinedViews are kept as the raw property values, with no
          // parsing.
          Tables = conn.GetConnectionProperty(nsoftware.IPWorks.ECertMgr.Ⴍ(6, 4, 675253981));
          Views = conn.GetConnectionProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.Table), 4, 1094172379));
          UpperCaseIdentifiers = conn.GetConnectionPropertyAsBoolean(ConnectionOption.DecodeString(1, 1116024931, 1), false);
          ConvertDateTimeToGMT = conn.GetConnectionPropertyAsBoolean(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.DbFunctions), 7, 1094168906), false);
          UserDefinedViews = conn.GetConnectionProperty(DataAccess.StringResolver.DecodeString(5L, null, 994155197, 7));
          this.innerSettings.ValuesRead = true;
        }
      }

      /// <summary>
      /// Only clears the flag. The old values stay in place until the next Initialize call
      /// overwrites them.
      /// </summary>
      public void Invalidate() {
        this.innerSettings.ValuesRead = false;
      }

      /// <summary>
      /// The value is combined with conn.ResolveLocation() only when it is non-null, ParseOrLength
      /// gives a positive result, the path is not rooted and IndexOfSequence finds no match. If
      /// combining throws, the unmodified value is returned.
      /// </summary>
      private string ResolveLogFilePath(EvdeFenConnection conn) {
        Object logFile;
        logFile = conn.GetConnectionProperty(DataAccess.ResponseParser.DecodeStringAlternate(7, 333519502, '°'));
        if (logFile != null && execmodel.ExistsExecutor.ParseOrLength<string>((logFile as string), 'å', 'Ñ') > 0
            && !Utilities.IsPathRooted((logFile as string))
            && DataAccess.IndexEncoder.IndexOfSequence<string, string>((logFile as string), MIMEPart.Ⴃ(null, 5, '\u000C', 278958142), 385, 414) < 0) {
          try {
            logFile = Utilities.PathCombine(conn.ResolveLocation(), logFile as string);
          }
          catch (Exception) {
          }
        }
        // A non-string property value comes back as null from the as cast.
        return (logFile as string);
      }

      /// <summary>
      /// Returns null both when the property is missing or empty and when conversion throws, so
      /// callers cannot tell an unset value from an invalid one.
      /// </summary>
      private Nullable<int> ParseIntProperty(EvdeFenConnection conn, string name) {
        String value;     
        value = conn.GetConnectionProperty(name);
        if (!Utilities.IsNullOrEmpty(value)) {
          try {
            return Utilities.GetValueAsInt(value, 0);
          }
          catch (Exception) {
            return null; //return nulls for all exceptions                     
          }
        }
        return null;
      }

      /// <summary>
      /// Follows the same null-on-failure rule as ParseIntProperty, applied to booleans. The value
      /// is read as Object and cast with as, so a non-string value becomes null before the
      /// emptiness check.
      /// </summary>
      private Nullable<bool> ParseBoolProperty(EvdeFenConnection conn, string name) {
        Object value;
        value = conn.GetConnectionProperty(name);
        if (!Utilities.IsNullOrEmpty((value as string))) {
          try {
            return Utilities.GetValueAsBool((value as string), false);
          }
          catch (Exception) {
            return null; //return nulls for all exceptions                     
          }
        }
        return null;
      }

      /// <summary>
      /// Parses with the same rule, but the name identifies an environment variable rather than a
      /// connection property.
      /// </summary>
      private Nullable<bool> ParseBoolValue(string name) {
        Object value;
        value = DataAccess.UpsertQueryHandler.GetEnvironmentVariable<string>(name, '¶', '\u00AD');
        if (!Utilities.IsNullOrEmpty((value as string))) {
          try {
            return Utilities.GetValueAsBool((value as string), false);
          }
          catch (Exception) {
            return null; //return nulls for all exceptions                     
          }
        }
        return null;
      }
    }
  }
}
