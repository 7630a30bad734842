using System;

namespace App.Messaging
{
  /// <summary>
  /// Provider error that keeps the numeric code of a wrapped CodedException. It is -1 when there is
  /// none.
  /// </summary>
  internal class ProviderException : Exception
  {
    private int a = -1;
    /// <summary>
    /// Constructor
    /// </summary>
    public ProviderException() 
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="message">The error message.</param>
    public ProviderException(String message) : this(message, (Exception)null)
    {
    }

    internal ProviderException(CodedException t) : this(t.GetText(), t)
    {
    }
    
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <param name="throwable">The throwable object.</param>
    public ProviderException(String message, Exception throwable) : base(message, throwable)
    {
      // Only a CodedException cause sets the code. Other causes, or null, leave it at -1.
      if (throwable != null && throwable is CodedException) {
        this.a = ((CodedException)throwable).GetCode();
      }
    }
    
    /// <summary>
    /// 返回底层错误代码。
    /// </summary>
    public int ErrorCode {
      get {
        return a;
      }
    }
    /// <summary>
    /// Same value as ErrorCode, kept for callers that use method-style access.
    /// </summary>
    public int GetErrorCode() 
    {
      return a;
    }

  }
}
