/*
 * Supplies an abstract base whose virtual message callbacks all have empty bodies. A subclass
 * overrides only the callbacks it reacts to, and the rest silently do nothing.
 */
using App.Messaging;

namespace App.Messaging
{
  /// <summary>
  /// Declares no fields, so each override can keep whatever state it needs in the subclass.
  /// </summary>
  internal abstract class MessageHandlerBase : MessageSinkBase
  {
    public virtual void SendTextMessage(string name, int sqlType, string typeName)
    {
    }

    public virtual void SetPriority(int row)
    {
    }

    public virtual void SetLabel(int index, string value)
    {
    }

    public virtual void RecordEntry(string name, string value)
    {
    }

    public virtual void ScheduleDelivery(int index, string value, int scale)
    {
    }

    public virtual void ReportFailure(int index, string asBase64)
    {
    }

    public virtual void SendPayload(
      byte[] asBinary,
      string encoding,
      string name,
      string contentType,
      bool[] isNull)
    {
    }

    public virtual void MarkRead(string name)
    {
    }

    public virtual void SetRetryCount(int index)
    {
    }

    /// <summary>
    /// By default the chunk is ignored, including its null flag and binary value, so a subclass
    /// that needs chunks must override this.
    /// </summary>
    public virtual void ReceiveChunk(
      int index,
      long value,
      int scale,
      byte[] uncompressedBinaryValue,
      bool isNull)
    {
    }
  }
}
