/*
 * A SocketSession fixed to open mode 514, the value ScpTransfer uses for ProtocolWrite. It
 * forwards session events to an ScpSourceHandler when one was supplied. Its other public methods
 * pass through to base members, and SendLine3 also fills in the GetTimeout2 value when that is
 * empty.
 */
using System;
namespace App.Messaging {
internal sealed class ScpSourceChannel : SocketSession
{
    internal const int OpenModeWrite = 514;

    private ScpSourceHandler handler;

    public ScpSourceChannel(Object events, Object settings) : base(settings)
    {
        if (events is ScpSourceHandler)
        {
            this.handler = (ScpSourceHandler) events;
        }
        this.ApplyOpenMode();
    }

    public override void Reinitialize()
    {
        this.ApplyOpenMode();
    }

    /// <summary>
    /// Errors from SetOpenMode are swallowed, so neither construction nor Reinitialize fails
    /// because of the mode.
    /// </summary>
    private void ApplyOpenMode()
    {
        try
        {
            this.SetOpenMode(OpenModeWrite);
        }
        catch (CodedException)
        {
        }
    }

    public String ReadLine()
    {
        return this.GetPassword();
    }

    /// <summary>
    /// While GetResponseText (GetTimeout2) is still empty, the same value is first passed to
    /// ExtractHeader through SendCommandLine. SetPassword then gets the value in every case.
    /// </summary>
    public void SendLine3(String value)
    {
        if (this.GetResponseText().Length == 0)
        {
            this.SendCommandLine(value);
        }
        this.SetPassword(value);
    }

    public String GetResponseText()
    {
        return this.GetTimeout2();
    }

    public void SendCommandLine(String value)
    {
        this.ExtractHeader(value);
    }

    public override void OnBound(int code, String text)
    {
        if (this.handler != null)
        {
            this.handler.OnBound(code, text);
        }
    }

    /// <summary>
    /// Only the first three arguments are passed on.
    /// </summary>
    public override void OnDeliverSm(String source, int status, String message, String extra)
    {
        if (this.handler != null)
        {
            this.handler.OnDeliverSm(source, status, message);
        }
    }

    public override void OnDisconnected(int code, String text)
    {
        if (this.handler != null)
        {
            this.handler.OnDisconnected(code, text);
        }
    }

    public override void OnData(byte[] data, bool last)
    {
        if (this.handler != null)
        {
            this.handler.OnData(data, last);
        }
    }

    public override void OnStdErrData(byte[] data, bool last)
    {
        if (this.handler != null)
        {
            this.handler.OnStdErrData(data, last);
        }
        // Stderr bytes reach both the handler and the base implementation.
        base.OnStdErrData(data, last);
    }

    public override void OnStatus(int code, String text)
    {
        if (this.handler != null)
        {
            this.handler.OnStatus(code, text);
        }
    }
}
}
