using execmodel;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;
using TDS.Core;
namespace DataAccess
{
	internal sealed partial class ErrorMessages : LangDictionary
	{
    /// <summary>
    /// Shared table handed to the localization helpers by FormatMessage and CreateException; it is
    /// set by the static constructor, but as a public non-readonly field it can be replaced from
    /// outside.
    /// </summary>
    public static ErrorMessages Instance;
    private JavaHashtable<string, string> messages;

    public string GetLocalizedString(string lang, string message)
    {
      // Defaults to the original message, so a non-Japanese language, a missing key or an empty
      // translation all return the input as given.
      string str = message;
      // Only the JAPANESE language constant selects the table; any other value of lang skips the
      // lookup entirely.
      if (SmpSessionTable.KeysEqual<string, string>(lang, MIRORELLocalizedException.JAPANESE, 'ǁ', 'Ư'))
      {
        string local = this.messages.Get(message);
        // An entry that is null or empty is treated as missing, so a blank translation never
        // replaces the original message.
        if (!Utilities.IsNullOrEmpty(local))
          str = local;
      }
      return str;
    }

    /// <summary>
    /// Formats a message through the shared Japanese table. The message and args are passed
    /// unchanged to MIRORELLocalizedException.LocalizedMessage, which decides the language and how args
    /// are applied.
    /// </summary>
    public static string FormatMessage(string message, params object[] args)
    {
      return MIRORELLocalizedException.LocalizedMessage(ErrorMessages.Instance, message, args);
    }

    /// <summary>
    /// Builds an exception for the given code from a message looked up in the shared table, with
    /// args passed through unchanged.
    /// </summary>
    public static MelmeTro.MIRORELException CreateException(string code, string message, params object[] args)
    {
      // The "as" cast gives null rather than throwing when GetException returns something other
      // than an MelmeTro.MIRORELException, so callers that throw the result directly must be sure that
      // type is what comes back.
      return MIRORELLocalizedException.GetException((LangDictionary) ErrorMessages.Instance, code, message, args) as MelmeTro.MIRORELException;
    }
	}
}
