/*
 * Defines the string keys for connection properties as constants, so callers share one spelling of
 * each key.
 */
using EvdeFen.Sql;
namespace App.Messaging
{
   internal class ConnectionPropertyNames
   {
      public const string TableNameMaxSize = "TableNameMaxSize";
      /// <summary>
      /// Key casing is mixed: some keys are all lowercase and others are PascalCase, so a
      /// case-sensitive comparison only matches the exact spelling written here.
      /// </summary>
      public const string CommandTimeout = "commandtimeout";
      public const string ProviderNameKey = "providername";
      public const string ConnectionString = "connectionstring";
      public const string StoresUpperCaseIdentifiers = "StoresUpperCaseIdentifiers";
      public const string StoresLowerCaseIdentifiers = "StoresLowerCaseIdentifiers";
      public const string ConvertDateTimeToGmt = "convertdatetimetogmt";
      public const string StoreGmtDateTime = "storegmtdatetime";
      public const string DateTimeStringFormat = "DateTimeStringFormat";
      public const string BooleanAsBit = "BooleanAsBit";
      public const string QueryPassthrough = "QueryPassthrough";
      public const string IgnoreTypeErrors = "ignoretypeerrors";
      public const string ReplaceInvalidDatesWithNull = "ReplaceInvalidDatesWithNull";
      public const string BytesPerCharacter = "BytesPerCharacter";
      public const string IgnoreQueryAfterUpdate = "ignorequeryafterupdate";
      internal static byte[] CachedBytes;
   }
}
