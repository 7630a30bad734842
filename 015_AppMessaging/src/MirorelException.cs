namespace App.Messaging 
{
    using System;

/// <summary>
/// Carries an error code. The full message joins code and text: ("mirorel:StrFormat", "bad") gives
/// "mirorel:StrFormat -- bad", and a null code gives " -- bad".
/// </summary>
internal class MirorelException : System.Exception 
{
    private string errorCode;
    private string fullMessage;

    public MirorelException(string param, string msg) : base(msg)
    {
        errorCode = param;
        fullMessage = (param == null ? "" : param) + " -- " + msg;
    }
    public MirorelException(string param, string msg, System.Exception e) : base(msg, e)
    {
        errorCode = param;
        fullMessage = (param == null ? "" : param) + " -- " + msg;
    }
    /// <summary>
    /// full is stored as given, without the code prefix.
    /// </summary>
    public MirorelException(string param, string msg, string full) : base(msg)
    {
        errorCode = param;
        fullMessage = full;
    }
    public string GetMessage() 
	{
		return Message;
	}

    public string GetFullMessage() 
    {
        return fullMessage;
    }

    public void SetFullMessage(string v) 
    {
        fullMessage = v;
    }

    public string GetErrorCode() 
    {
        return errorCode;
    }

    public string GetErrorMessage() { return Message; }
    public string GetCode() { return errorCode; }


}
}
