/*
 * Defines numeric error codes and message texts for connection, command and reader failures, and
 * turns them into exception objects. The private switch maps a code to its message, and the static
 * factories combine that text with any extra message and inner exception. A single static instance
 * also serves as the key composer passed to the localizer. When the alternate language is
 * requested, it swaps a message for its entry in a per-instance lookup table.
 */
using System;
using System.Data.Common;
using System.Data.CData.DrabeDex;

namespace App.Messaging {
  internal class MakeShopErrors : IKeyComposer {
    public const int TimeoutErrorCode = 101;

    public const int AlreadyOpenErrorCode = 200;

    public const int ClosedConnectionErrorCode = 201;

    public const int MissingConnectionErrorCode = 240;

    public const int ClosedReaderErrorCode = 300;

    public const int NoCurrentRowErrorCode = 301;

    public const int PastLastRecordErrorCode = 302;

    public const int BadRequestErrorCode = 400;

    public const int NullValueErrorCode = 401;

    public const int OfflineErrorCode = 450;

    public const int GenericErrorCode = 500;

    public const String RestrictionsExceededMessage = "More restrictions were provided than the requested schema ('{0}') supports.";

    public const String TimeoutMessage = "The command could not be executed within the specified timeout.";

    public const String AlreadyOpenMessage = "The connection is already open.";

    public const String ClosedConnectionMessage = "Cannot execute a command on a closed connection.";

    public const String MissingConnectionMessage = "You must specify a connection object before executing the command.";

    public const String ClosedReaderMessage = "Cannot read a closed data reader.";

    public const String NoCurrentRowMessage = "Cannot access values on result set without calling Read() at least once.";

    public const String PastLastRecordMessage = "Cannot read past the last record in the result set.";

    public const String NullValueMessage = "This method or property cannot be called on Null values.";

    public const String OfflineMessage = "The specified command cannot be executed when offline.";

    public const String EmptyMessage = "";

    public const String UntestedConnectionMessage = "A connection must be opened before it can be tested.";

    public const String NextResultClosedMessage = "Invalid attempt to call NextResult when reader is closed.";

    public const String CollectionNotDefinedMessage = "The requested collection ({0}) is not defined.";

    public const String BytesNotSupportedMessage = "The provider does not support bytes type now.";

    public const String InvalidParametersMessage = "Invalid parameters.";
    public const String MethodNotSupportedMessage = "The method '{0}' is not supported.";

    /// <summary>
    /// Keyed by the exact English message text and filled once by the constructor of each instance.
    /// </summary>
    private KeyValueMap<string, string> legacyExceptions = new KeyValueMap<string, string>();

    /// <summary>
    /// Every key added here is a distinct constant, and MethodNotSupportedMessage is not among
    /// them, so Compose returns that message unchanged.
    /// </summary>
    public MakeShopErrors() {
      legacyExceptions.Add(RestrictionsExceededMessage, "TBD");
      legacyExceptions.Add(TimeoutMessage, "TBD");
      legacyExceptions.Add(AlreadyOpenMessage, "TBD");
      legacyExceptions.Add(ClosedConnectionMessage, "TBD");
      legacyExceptions.Add(MissingConnectionMessage, "TBD");
      legacyExceptions.Add(ClosedReaderMessage, "TBD");
      legacyExceptions.Add(NoCurrentRowMessage, "TBD");
      legacyExceptions.Add(PastLastRecordMessage, "TBD");
      legacyExceptions.Add(NullValueMessage, "TBD");
      legacyExceptions.Add(OfflineMessage, "TBD");
      legacyExceptions.Add(EmptyMessage, "TBD");
      legacyExceptions.Add(UntestedConnectionMessage, "TBD");
      legacyExceptions.Add(NextResultClosedMessage, "TBD");
      legacyExceptions.Add(CollectionNotDefinedMessage, "TBD");
      legacyExceptions.Add(BytesNotSupportedMessage, "TBD");
      legacyExceptions.Add(InvalidParametersMessage, "TBD");
    }

    /// <summary>
    /// Codes without a case, such as BadRequestErrorCode (400), fall to the default and give the
    /// empty message, the same text GenericErrorCode gets.
    /// </summary>
    private static string ERROR(int errorId) {
      switch (errorId) {
        case TimeoutErrorCode:
          return TimeoutMessage;
        case AlreadyOpenErrorCode:
          return AlreadyOpenMessage;
        case ClosedConnectionErrorCode:
          return ClosedConnectionMessage;
        case MissingConnectionErrorCode:
          return MissingConnectionMessage;
        case ClosedReaderErrorCode:
          return ClosedReaderMessage;
        case NoCurrentRowErrorCode:
          return NoCurrentRowMessage;
        case PastLastRecordErrorCode:
          return PastLastRecordMessage;
        case NullValueErrorCode:
          return NullValueMessage;
        case OfflineErrorCode:
          return OfflineMessage;
        case GenericErrorCode:
          return EmptyMessage;
        default:
          return EmptyMessage;
      }
    }

    /// <summary>
    /// Always uses GenericErrorCode and keeps the original message, with the original exception as
    /// the inner one.
    /// </summary>
    public static Exception WrapException(Exception exception) {
      return new GMOMakeShopException(GenericErrorCode, exception.Message, exception);
    }

    /// <summary>
    /// A lookup happens only when key equals the alternate language; an unknown message or a null
    /// from the table leaves errorMessage as it came.
    /// </summary>
    public String Compose(String key, String errorMessage) {
      String returnMessage = errorMessage;
      if (key.Equals(Localizer.AlternateLanguage)) {
        String keyResult = legacyExceptions.Get(errorMessage);
        if(keyResult != null) {
          returnMessage = keyResult;
        }
      }
      return returnMessage;
    }

    public static String FormatMessage(String format, params Object[] args) {
      // Relies on the static instance field being set; it is the only static field, so it is ready
      // once the class is initialised.
      return Localizer.Translate(instance, format, args);
    }

    public static DbException CreateDbException(int errorId, String additonalMessage, params Object[] param) {
      // The text is the code's message, then two dashes, then the extra message: code 101 with "x"
      // gives "The command could not be executed within the specified timeout.--x", and an
      // unmapped code gives "--x". Only a first argument that is an Exception becomes the inner
      // exception; null, empty or non-exception arguments give none.
      return CreateGmoException(errorId, ERROR(errorId) + "--" + additonalMessage, param != null && param.Length != 0 ? param[0] as Exception : null);
    }

    public static GMOMakeShopException CreateExceptionFromCode(int errorId) {
      return CreateGmoException(errorId, ERROR(errorId), null);
    }

    public static GMOMakeShopException CreateExceptionWithMessage(int errorId, String additonalMessage) {
      // Uses the given text as it is, without the code's own message.
      return CreateGmoException(errorId, additonalMessage, null);
    }

    public static GMOMakeShopException CreateGmoException(int errorId, String additonalMessage, Exception e) {
      return new GMOMakeShopException(errorId, additonalMessage, e);
    }

    /// <summary>
    /// Created during static initialisation, which runs the constructor once to fill its lookup
    /// table.
    /// </summary>
    private static MakeShopErrors instance = new MakeShopErrors();
  }
}
