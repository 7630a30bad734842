using System;

namespace DataAccess
{
    internal sealed partial class ChannelSession4 : ChannelBase2
   {
      private static long sequenceNumber;

      private object cachedState;
      private object SyncLock;

      private CryptoKeyStore session;

      private int retryCount;

      private BinaryBuffer outputBuffer;

      private bool IsClosed;
      private int Flags;
      private string Host;
      private BinaryBuffer outputBuffer2;
      private string Key;
      private bool IsDirty;
      private bool IsEnabled;
      private string Label;
      private string Alias;
      private bool IsPending;
      private bool IsReady;
      private string Description;
      private string Token;
      private long StartTicks;
      private string Query;
      protected internal ProtocolException LastError;
      private IStreamBuffer Channel;
      private string Suffix;
      private MelmeTro.core.OAuthTokenEncryptor.CipherContext context;

      public ChannelSession4(bool isOpen, int offset)
      {
         this.context = new MelmeTro.core.OAuthTokenEncryptor.CipherContext();
         this.context.IsOpen = true;
         this.cachedState = new Object();
         this.SyncLock = new Object();

         this.context.Buffer = null;
         this.session = null;
         this.context.Transform = null;
         this.retryCount = 0;
         this.outputBuffer = null;
         this.context.HasPadding = false;
         this.context.Options = null;
         this.context.Mode = null;
         this.context.IsReady = true;
         this.context.IsClosed = false;
         this.IsClosed = false;
         this.context.Header = null;
         // All flag bits start set, so every HasFlag check returns true until SetFlags changes
         // them.
         this.Flags = 0xffff;
         this.Host = null;
         this.outputBuffer2 = null;
         this.Key = "SYNCHRONOUS";
         this.context.Salt = null;
         this.context.Iv = null;
         this.context.State = null;
         this.IsDirty = false;
         this.context.Offset = 0;
         this.IsEnabled = true;
         this.context.Label = "";
         this.Label = "X-MelmeTro-Client";
         this.Alias = "System";
         this.context.HasValue = false;
         this.context.Length = 1024;
         this.IsPending = false;
         this.IsReady = false;
         this.context.FirstList = new MelmeTro.core.j2cs.JavaVector();
         this.context.SecondList = new MelmeTro.core.j2cs.JavaVector();
         this.Description = "Dbo";
         this.Token = "US-ASCII";
         this.context.ThirdList = new MelmeTro.core.j2cs.JavaVector();
         this.context.FourthList = new MelmeTro.core.j2cs.JavaVector();
         this.context.Position = 0;
         this.StartTicks = sequenceNumber;
         this.Query = "000000000";
         this.LastError = null;
         this.Channel = null;
         this.context.Kind = null;
         this.Suffix = "information_schema";

         // The constructor arguments are applied last so they override the defaults set above.
         this.context.IsOpen = isOpen;
         this.context.Offset = offset;
      }

      public void SetCompletionHandler(Certificate value) => this.context.Options = value;

      public void SetSecure(bool value) => this.context.HasPadding = value;

      public object GetOwner() => this.context.Mode;

      public void SetOwner(object value)
      {
         if (value is CacheEntry2)
            this.context.Mode = (CacheEntry2)value;
      }

      public void SetProgressHandler(EntryCache2 value) => this.context.Header = value;

      public void SetFlags(int value) => this.Flags = value;

      public void SetDomain(String value) => this.context.Label = value;

      public void SetDescription(String value) => this.Description = value;

      public void SetToken(String value) => this.Token = value;

      public void SetLabel(String value) => this.Label = value;

      public String GetAlias() => this.Alias;

      public void SetHasValue(bool value) => this.context.HasValue = value;

      public void SetLength(int value) => this.context.Length = value;

      public void SetQuery(String value) => this.Query = value;

      /// <summary>
      /// Each check tests a two-bit field of Flags and is true when either bit is set.
      /// </summary>
      public bool HasFlagA() => ((Flags & 0x30) != 0);

      public bool HasFlagB() => ((Flags & 0xC0) != 0);

      public bool HasFlagC() => ((Flags & 0x300) != 0);

      public bool HasFlagD() => ((Flags & 0xC00) != 0);

      public bool HasFlagE() => ((Flags & 0x3000) != 0);

      public void SetHost(String value) => this.Host = value;

      public void SetKey(String value)
      {
         // Null or empty keys fall back to a fixed value; the key is always kept in upper case.
         if ((value == null) || (value.Length == 0))
            value = ResponseParser.GetString2(6, 851956686, 'Ó');

         this.Key = value.ToUpper();
      }

      public void SetIsReady(bool value) => this.context.IsReady = value;

      public bool GetIsClosed() => this.context.IsClosed;

      public void SetIsClosed(bool value) => this.context.IsClosed = value;

      public void SetEnabled(bool value) => this.IsEnabled = value;

      public bool IsEnabledState() => this.IsEnabled;

      /// <summary>
      /// Ten and twenty are the retry counts that end activity here; Send keeps flushing until the
      /// count reaches one of them.
      /// </summary>
      public bool IsInActiveState() => ((retryCount != 10) && (retryCount != 20));

      public object ResetValue() => null;

      public void Open(IStreamBuffer channel)
      {
         this.Channel = channel;
         try
         {
            this.context.Transform = null;
            this.session = null;
            this.Alias = "System";
            // Pending data is processed during open only when the session was built with isOpen
            // true.
            if (this.context.IsOpen)
               this.ProcessPendingData();

            // Two is set only when opening succeeds; a failure leaves the earlier count in place.
            this.retryCount = 2;
         }
         catch (Exception ex)
         {
            ReportException(ex);
            throw new ProtocolException(ex);
         }
      }

      public void CloseChannel()
      {
         // Twenty marks the channel as already closed, so a second close only detaches the stream
         // and sends nothing.
         if (retryCount == 20)
         {
            this.Channel = null;
            return;
         }

         // The closing pair is sent on a best-effort basis; a failure here is swallowed so the
         // count is still set to twenty.
         try
         {
            SendIntPair(1, 0);
         }
         catch (Exception)
         {
         }

         this.retryCount = 20;
      }

      public bool HasStream() => this.context.Salt != null;

      public int ReadInto(byte[] buffer, int offset, int count)
      {
         // Clamp the copy to the room left in the caller's buffer and to the bytes held, so a
         // large count never overreads either array; a count of zero copies nothing and leaves the
         // held bytes unchanged.
         count = Math.Min((buffer.Length - offset), count);
         count = Math.Min(this.context.Salt.Length, count);
         TimeHelper.CopyBlock(this.context.Salt, 0, buffer, offset, count);

         // Once every held byte is handed out the store is cleared, so HasStream turns false;
         // otherwise only the unread tail is kept, e.g. 10 held and 4 read leaves bytes 4..9.
         if (count >= this.context.Salt.Length)
         {
            this.context.Salt = null;
         }
         else
         {
            this.context.Salt = (byte[])ByteConverter.SliceBytes(this.context.Salt, count, this.context.Salt.Length - count);
         }

         return count;
      }

      public void Write(byte[] data, int offset, int count)
      {
         // A zero count returns at once, with no buffer built and no output processed.
         if (count == 0)
            return;

         Exception error = null;
         BinaryBuffer buffer;

         // The pending bytes and the new data are merged under the lock into one fresh buffer
         // sized for both; processing happens outside the lock.
         lock (this.SyncLock)
         {
            int length;
            if (this.context.Buffer != null)
               length = this.context.Buffer.Length;
            else
               length = 0;

            buffer = new BinaryBuffer(length + count);

            if (length > 0)
               buffer.WriteAll(this.context.Buffer);

            buffer.WriteRange(data, offset, count);
         }

         try
         {
            ProcessOutput(buffer);
         }
         catch (Exception ex)
         {
            error = ex;
         }

         // Failures are reported once, then rethrown as a ProtocolException, reusing the original
         // when it already is one.
         if (error != null)
         {
            ReportException(error);

            if (error is ProtocolException)
               throw (ProtocolException)error;

            throw new ProtocolException(error);
         }

         // After processing moves the session to twenty, the attached stream is told to switch its
         // buffer flag on.
         if ((this.retryCount == 20) && (Channel != null))
            this.Channel.SetBufferFlag(true);
      }

      public void Send(byte[] data, int offset, int count, int flags)
      {
           lock (cachedState)
         {
            // With the count at twenty and a stream attached, writes bypass this session and go
            // straight to that stream.
            if ((retryCount == 20) && (Channel != null))
            {
               Channel.WriteRange(data, offset, count, flags, count);
               return;
            }

            // Flush at least once, then repeat until the session leaves the active state, so
            // queued output goes out before the new chunk is written.
            do
            {
               FlushChannel();
            }
            while (IsInActiveState());

            try
            {
               WriteChunk(data, offset, count, flags);
            }
            catch (Exception ex)
            {
               ReportException(ex);

               if (ex is ProtocolException)
                  throw;

               throw new ProtocolException(ex);
            }
         }
      }

      public void SetStream(IMessageSender value) => this.context.Kind = value;
   }
}
