/*
 * Keeps a queue of SecureConnection items and turns them into parts of a MimeSession when an open
 * cycle runs, forwarding progress and errors to the owner as events. Connect and Enqueue fill the
 * queue, Configure sets part 0, and ReadValue reads or writes queue items and two flags by setting
 * name. Open locks Payload, marks state 1, prepares the message once, dispatches, then in a
 * finally clears prepared, deletes any temp file and returns state to 0. Raise methods forward
 * only when the owner implemented IFilemailerEvents.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace DataAccess {

  internal sealed class FilemailerEventsAdapter : XmlParserBase {

    #region privateFields

    /// <summary>
    /// True from the end of PrepareMessage until SetState's finally; while set, Connect, Configure
    /// and PrepareMessage throw error 166.
    /// </summary>
    private bool prepared;
    /// <summary>
    /// Created only by the toFile branch of PrepareMessage and deleted, then nulled, when the open
    /// cycle ends.
    /// </summary>
    private FileLocator tempFile;
    /// <summary>
    /// Starts at 1; Configure passes it to SetPartLength for part 0 unless the charset comparison
    /// matches, which forces 0.
    /// </summary>
    private int partLength;
    private bool transferring;
    /// <summary>
    /// 0 is idle and 1 is open; SetState changes it only while holding the Payload lock.
    /// </summary>
    private int state;
    private string statusText;
    private ItemList queue;
    private MimeSession mimeSession;

    #endregion // privateFields

    #region Construction and Destruction

    static FilemailerEventsAdapter() {
      QueryNormalizer2.RegisterResourceResolver();
    }

    /// <summary>
    /// The owner becomes the event sink only if it implements IFilemailerEvents; otherwise every
    /// Raise method here does nothing.
    /// </summary>
    public FilemailerEventsAdapter(object owner, object host) : base(owner, host) {
      state = 0;
      statusText = ResponseParser.DecodeStringAlternate(0, 333513042, 'F');
      prepared = false;
      tempFile = null;
      queue = new ItemList();
      partLength = 1;
      transferring = false;
      if (owner is nsoftware.core.IFilemailerEvents) {
        base.Ⴍ = (nsoftware.core.IFilemailerEvents)owner;
      }
      Initialize();
    }

    /// <summary>
    /// Builds a fresh session on Payload with a ConnectionBase as its first part; an AppException
    /// from adding that part is swallowed, so the session can start without it. Runs at
    /// construction and on ResetState.
    /// </summary>
    private void Initialize() {
      state = 0;
      statusText = ResponseParser.DecodeStringAlternate(1, 333513043, '¡');
      prepared = false;
      tempFile = null;
      queue = new ItemList();
      partLength = 1;
      transferring = false;
      mimeSession = new MimeSession(null, Payload);
      mimeSession.ႠႣ(1000);
      try {
        mimeSession.GetPartsHolder().Add(new ConnectionBase());
      } catch (AppException) {
      }
    }

    public override void ResetState() {
      Initialize();
    }

    /// <summary>
    /// The session is disposed before the base class releases its own resources.
    /// </summary>
    public override void ReleaseResources(bool disposing) {
      if (mimeSession != null) {
        mimeSession.Dispose();
      }
      base.ReleaseResources(disposing);
    }

    #endregion // Construction and Destruction

    #region config settings

    /// <summary>
    /// Four settings are tested in order; for each, no separator means a read that returns the
    /// current value, otherwise the value is written and the fixed string at the end is returned.
    /// Indexed settings cast the queue item at GetIndex to SecureConnection. Unmatched settings go
    /// to the base class.
    /// </summary>
    protected internal override string ReadValue(QueryParser setting) {
      int index;
      object value;
      if (setting.ContainsValue(ResponseParser.DecodeStringAlternate(3, 333557920, 'ã'))) {
        if (setting.HasNoSeparator()) {
          return partLength.ToString();
        }
        partLength = setting.GetCharCount();
      } else if (setting.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(3, 1116068737, 5))) {
        if (setting.HasNoSeparator()) {
          return IsTransferring().ToString();
        }
        SetTransferring(setting.ValidateTokens());
      } else if (setting.ContainsValue(ResponseParser.DecodeStringFromTable(4, 851906674, 'ä'))) {
        index = setting.GetIndex();
        if (setting.HasNoSeparator()) {
          value = ((SecureConnection)queue.GetValueAt(index)).ႠႠ();
          return value as string;
        }
        ((SecureConnection)queue.GetValueAt(index)).ႳႥႥ(setting.GetSourceText());
      } else if (setting.ContainsValue(MelmeTro.Formatters.toitalic.Ⴃ(991499996, 'Ñ', 5))) {
        index = setting.GetIndex();
        if (setting.HasNoSeparator()) {
          return ((SecureConnection)queue.GetValueAt(index)).ႠႨ().ToString();
        }
        ((SecureConnection)queue.GetValueAt(index)).ႠႨ(setting.GetCharCount());
      } else {
        return base.ReadValue(setting);
      }
      return ResponseParser.DecodeStringAlternate(8, 333513050, 'p');
    }

    #endregion config settings

    #region Methods

    /// <summary>
    /// Fails with 166 once the message is prepared, since queued items are copied into the session
    /// only once per open cycle.
    /// </summary>
    public void Connect(string fileName) {
      if (prepared) {
        throw new AppException(166, DaemonDataSourceFactory.ResolveName('#', 2, 1485165944, typeof(Community.CsharpSqlite.Sqlite3._u)));
      }
      this.Enqueue(new SecureConnection(fileName, ResponseParser.DecodeStringAlternate(4, 333513046, 'À'), (ByteStream)null, ResponseParser.DecodeStringAlternate(2, 333513040, '\u0019')));
    }

    public override void Open() {
      this.SetState(1);
    }

    /// <summary>
    /// Passes 0, which only flushes pending data and leaves state unchanged.
    /// </summary>
    public void Close() {
      this.SetState(0);
    }

    public bool IsClosed() {
      return state == 0;
    }

    protected internal override void Shutdown() {
      if (queue != null) {
        queue.Clear();
      }
      base.Shutdown();
    }

    /// <summary>
    /// Returns true, so Refresh sends PrepareMessage down the temp-file branch.
    /// </summary>
    protected internal bool CanProceed() {
      return true;
    }

    protected internal void Refresh() {
      if (!prepared) {
        this.PrepareMessage(this.CanProceed());
      }
    }

    /// <summary>
    /// Advances the session, appends each queued item to its parts, then picks a result: an empty
    /// queue reports ReadText and sets a fixed server address; toFile writes to a new temp file,
    /// dispatches with 3 and uses its directory as server address; otherwise the session is closed.
    /// With two queued items and transferring off, the parts holder ends with the initial
    /// ConnectionBase plus those two.
    /// </summary>
    private void PrepareMessage(bool toFile) {
      if (prepared) {
        throw new AppException(166, DaemonDataSourceFactory.ResolveName('ì', 5, 1485165951, typeof(Dimensions)));
      }
      mimeSession.AdvanceIndex(1);
      ArrayList parts = mimeSession.GetPartsHolder();
      // The cast holds because Enqueue accepts only SecureConnection.
      for (int i = 0; i < GetCount(); i++) {
        ConnectionBase item = (SecureConnection)queue.GetValueAt(i);
        // Each item is given its own ႭႣႣ value through ႣႭႭ before it becomes a part.
        if (transferring) {
          ((SecureConnection)item).ႣႭႭ(((SecureConnection)item).ႭႣႣ());
        }
        parts.Add(item);
      }
      if (GetCount() <= 0) {
        statusText = ResponseParser.DecodeStringAlternate(1, 333513043, '\u0007');
        this.ႭႳႭ(this.ReadText());
        SetServerAddress(ResponseParser.DecodeStringAlternate(7, 333513045, 'Ç'));
      } else if (toFile) {
        tempFile = FileLocator.OpenDefault(MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\n', 278951889), MelmeTro.Formatters.toitalic.Ⴃ(991500004, '¶', 8));
        mimeSession.SetBody(StringDecoder.GetBytes(tempFile.GetDirectory()));
        mimeSession.Dispatch(3);
        statusText = mimeSession.GetPartText();
        this.ႭႳႭ(DaemonDataSourceFactory.ResolveName('\u0098', 0, 1485165599, typeof(MelmeTro.core.CSVDbContext)));
        SetServerAddress(tempFile.GetDirectory());
      } else {
        mimeSession.Close();
        statusText = mimeSession.GetPartText();
        this.ႭႳႭ(DaemonDataSourceFactory.ResolveName('\u0096', 6, 1485165593, typeof(EncodedValue)) + StringDecoder.DecodeWithCharset(mimeSession.ႤႳႠ(), StringUtil.ႠႣ()));
      }
      prepared = true;
    }

    /// <summary>
    /// Values other than 0 and 1 are ignored. For 1, the idle check and state change happen under
    /// the lock, but Refresh runs outside it, so a second Open during that time sees state 1 and
    /// throws 166.
    /// </summary>
    private void SetState(int newState) {
      if (newState == 0) {
        this.FlushPending();
        return;
      }
      if (newState != 1) {
        return;
      }
      lock (Payload) {
        if (state != 0) {
          throw new AppException(166, DaemonDataSourceFactory.ResolveName('\u0099', 1, 1485165947, typeof(ႭႰႨႷ)));
        }
        ႨႠႰ();
        state = newState;
      }
      try {
        this.Refresh();
        this.ႭႨႠ(3);
      } finally {
        // Cleared even on failure so the next Open can prepare again.
        prepared = false;
        if (tempFile != null) {
          try {
            // A delete failure is reported through AssignError with code 304 instead of being
            // thrown, so the state reset below still runs.
            tempFile.TryDelete();
          } catch (Exception) {
            this.AssignError(new AppException(304, nsoftware.IPWorks.ECertMgr.Ⴍ(newState, 0, 675247799) + tempFile.GetPath() + TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.DAYOFYEAR), 0, 1094186477)));
          }
          tempFile = null;
        }
        lock (Payload) {
          state = 0;
        }
      }
    }

    /// <summary>
    /// Appends the status text left by the last PrepareMessage or initialization.
    /// </summary>
    public override string GetDescription() {
      return base.GetDescription() + statusText;
    }

    public ItemList GetPending() {
      return queue;
    }

    public int GetCount() {
      return queue.CountItems();
    }

    public bool IsTransferring() {
      return transferring;
    }

    public void SetTransferring(bool value) {
      transferring = value;
    }

    public void Enqueue(SecureConnection connection) {
      queue.Add(connection);
    }

    /// <summary>
    /// Decodes part 0 with the charset from StringUtil.ႠႣ(); if the session throws AppException, a
    /// fixed fallback string is returned.
    /// </summary>
    public string ReadText() {
      object text;
      try {
        text = StringDecoder.DecodeWithCharset(mimeSession.GetPartData(0), StringUtil.ႠႣ());
      } catch (AppException) {
        text = ResponseParser.DecodeStringAlternate(5, 333513047, '\u001B');
      }
      return text as string;
    }

    /// <summary>
    /// When the ECertMgr value equals the charset, ignoring case, part 0 gets length 0 and a type
    /// built around the charset; otherwise the type is set only for a non-empty charset and the
    /// length comes from partLength. A null text stores empty bytes.
    /// </summary>
    public void Configure(string text) {
      if (prepared) {
        throw new AppException(166, DaemonDataSourceFactory.ResolveName('´', 5, 1485165951, typeof(CredentialPair)));
      }
      object plainType = nsoftware.IPWorks.ECertMgr.Ⴍ(2, 0, 675256872);
      if (StringDecoder.EqualsIgnoreCase(plainType as string, StringUtil.ႠႣ())) {
        mimeSession.SetPartLength(0, 0);
        mimeSession.SetPartType(0, StringResolver.DecodeString(14L, null, 994089837, 1) + StringUtil.ႠႣ() + StringResolver.DecodeString(6L, null, 994163254, 0));
      } else {
        if (StringUtil.ႠႣ().Length > 0) {
          mimeSession.SetPartType(0, StringResolver.DecodeString(6L, null, 994089839, 3) + StringUtil.ႠႣ() + StringResolver.DecodeString(5L, null, 994163249, 7));
        }
        mimeSession.SetPartLength(0, partLength);
      }
      mimeSession.SetPartName(0, ResponseParser.DecodeStringFromTable(8, 851930893, 'ë'));
      mimeSession.SetPartData(0, text == null ? DataChannelBase.EmptyBytes : StringUtil.ႠႠ(text));
    }

    #endregion // Methods

    #region Event dispatching

    /// <summary>
    /// The detail argument is not passed to the owner.
    /// </summary>
    public override void RaiseConnectionStatus(string connectionEvent, int statusCode, string description, string detail) {
      if (base.Ⴍ != null) {
        base.Ⴍ.FireConnectionStatus(connectionEvent, statusCode, description);
      }
    }

    public override void RaisePITrail(int direction, string message) {
      if (base.Ⴍ != null) {
        base.Ⴍ.FirePITrail(direction, message);
      }
    }

    public override void RaiseStartTransfer(int direction) {
      if (base.Ⴍ != null) {
        base.Ⴍ.FireStartTransfer(direction);
      }
    }

    /// <summary>
    /// The raw bytes are kept in Ⴄ, while the owner receives the value Slots[direction] builds from
    /// bytesTransferred; direction must be a valid index into Slots.
    /// </summary>
    public override void RaiseTransfer(int direction, long bytesTransferred, byte[] text) {
      Ⴄ = text;
      if (base.Ⴍ != null) {
        base.Ⴍ.FireTransfer(direction, bytesTransferred, Slots[direction].ႠႥ(bytesTransferred));
      }
    }

    public override void RaiseEndTransfer(int direction) {
      if (base.Ⴍ != null) {
        base.Ⴍ.FireEndTransfer(direction);
      }
    }

    public override void FireError(int errorCode, string description) {
      if (base.Ⴍ != null) {
        base.Ⴍ.FireError(errorCode, description);
      }
    }

    #endregion // Event dispatching

    /// <summary>
    /// Sets the form's Size; first and second do not affect it.
    /// </summary>
    internal static void ResizeForm<T0>(T0 form, Size size, char first, char second) where T0 : Form {
      form.Size = size;
    }
  }
}
