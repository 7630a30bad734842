using System;
using System.Globalization;

using MelmeTro.core;

namespace EvdeFen.Functions {
  /// <summary>
  /// The exception type thrown by SQLGateway functions.
  /// </summary>
  public class FunctionException : MelmeTro.MIRORELException {
    #region Constructors
    /// <summary>
    /// Creates a FunctionException.
    /// </summary>
    /// <param name="message">The exception message.</param>
    /// <param name="innerException">The inner exception.</param>
    public FunctionException(string message, Exception innerException)
        : base("REMOTE", message, innerException)
    {
      // Source names this assembly so callers can tell a function error apart from other errors of
      // the base exception type.
      this.Source = "EvdeFen.Functions";
    }

    /// <summary>
    /// Creates a FunctionException.
    /// </summary>
    /// <param name="message">The exception message.</param>
    public FunctionException(string message)
        : this(message, null) { }
    #endregion
  }  // class FunctionException

  /// <summary>
  /// Functions for creating and handling exceptions to be thrown back to the connection stack.
  /// </summary>
  public static class FunctionExceptions {
    /// <summary>
    /// The error kind FROM_DAYS raises; hidden like its message, and not filled in this tree.
    /// </summary>
    internal static readonly string InvalidArgument;

    #region Public procedures

    /// <summary>
    /// Creates a new FunctionException with the given parameters.
    /// </summary>
    /// <param name="function">The name of the function being invoked.</param>
    /// <param name="message">An exception message.</param>
    /// <param name="messageArgs">Format arguments for the exception message.</param>
    /// <returns>A new FunctionException.</returns>
    public static Exception Exception(string function, string message, params object[] messageArgs) {
      // The message is formatted here and then wrapped again below, so a message that still holds
      // braces after formatting must not reach a second format call.
      var formatMsg = LocalizedMessage(message, messageArgs);
      // The "SGFUNC[name]: " prefix lets a query error be traced to the function that raised it.
      return new FunctionException(string.Format("SGFUNC[{0}]: {1}", function, formatMsg));
    }

    /// <summary>
    /// Returns the input message, localized for the current culture.
    /// </summary>
    /// <param name="message">The message format.</param>
    /// <param name="messageArgs">Any format arguments to the message.</param>
    /// <returns>A localized version of the message.</returns>
    internal static string LocalizedMessage(string message, params object[] messageArgs) {
      // Formatting uses the current culture, so numbers and dates in the arguments appear in the
      // user's locale.
      return string.Format(CultureInfo.CurrentCulture, message, messageArgs);
    }
    #endregion
  }  // class FunctionExceptions
}  // namespace EvdeFen.Functions
