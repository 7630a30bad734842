/*
 * A SocketSession fixed to open mode 512, the value ScpTransfer uses for ProtocolRead. It forwards
 * session events to an ScpSinkHandler when one was supplied, and its other public methods pass
 * straight through to base members.
 */
using System;
namespace App.Messaging {
internal sealed class ScpSinkChannel : SocketSession
{
    public const int OpenModeRead = 512;

    private ScpSinkHandler handler;

    public ScpSinkChannel(Object events, Object settings) : base(settings)
    {
        if (events is ScpSinkHandler)
        {
            this.handler = (ScpSinkHandler) events;
        }
        // The mode is set at construction and again by Reinitialize; a CodedException from
        // SetOpenMode is swallowed.
        this.ApplyOpenMode();
    }

    public override void Reinitialize()
    {
        this.ApplyOpenMode();
    }

    private void ApplyOpenMode()
    {
        try
        {
            this.SetOpenMode(OpenModeRead);
        }
        catch (CodedException)
        {
        }
    }

    public String GetParseFlags()
    {
        return this.GetTimeout2();
    }

    public void SendLine4(String value)
    {
        this.ExtractHeader(value);
    }

    public String GetState()
    {
        return this.GetPassword();
    }

    public void SendCommand3(String value)
    {
        this.SetPassword(value);
    }

    /// <summary>
    /// Each event method does nothing when no ScpSinkHandler was supplied.
    /// </summary>
    public override void OnBound(int code, String text)
    {
        if (this.handler != null)
        {
            this.handler.OnBound(code, text);
        }
    }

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
        // command is cleared only after the handler has been notified.
        this.command = "";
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
        // Stderr data goes to the handler first and then to the base implementation as well.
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
