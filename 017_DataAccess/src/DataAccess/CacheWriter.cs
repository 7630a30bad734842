/*
 * Keeps a set of text and byte buffers, item lists and flags, and exposes them through Get/Set and
 * Read/Write pairs that each forward to one inherited property or to a member of the shared state
 * object. The constructor allocates every buffer and list, sets the flags to their starting values
 * and calls ResetSession last. A few readers (ReadBufferedText, ReadLinkedText, ReadCompositeText)
 * return a primary buffer when it holds data and otherwise fall back to a second buffer.
 * ProcessInput stores text in the private buffer and swaps in an encoded form when the text fails
 * its checks. Each EnterState method passes its own number to ExecuteSyncSteps.
 */
using System.Data;
using System.Text;
using MelmeTro.core;


namespace DataAccess {
internal sealed partial class CacheWriter : OpenpgpComponentBase, IChunkReporter, IChunkSource {
  // fields
  private ItemList items;
  /// <summary>
  /// Returned as is by GetSecondaryHandle, so callers work on this same list.
  /// </summary>
  private ItemList deletedRecords;
  /// <summary>
  /// Holds the text stored by ProcessInput, either raw or encoded.
  /// </summary>
  private ByteBuffer6 buffer;
  /// <summary>
  /// Read and written only through GetIsVisible and SetIsVisible.
  /// </summary>
  private bool isReady;
  private bool hasNullValue;
  private ByteBuffer6 writer;
  private long totalBytes;
  private int pendingCount;
  private long bytesProcessed;
  private ByteBuffer6 auxBuffer;
  private bool isDirty;
  private bool autoFlush;
  /// <summary>
  /// Backs GetIsDirty and SetIsDirty; it is separate from the IsDirty property that the constructor
  /// also clears.
  /// </summary>
  private bool isDirty2;
  private bool isClosed;
  /// <summary>
  /// Groups the primary item list, the label, shared and stored text buffers, the callback target,
  /// the Enabled and Active flags, the level and the event forwarder.
  /// </summary>
  private CriteriaDateFilterModifier.DateRangeOptions state;


  // constructor
  public CacheWriter(object eventSource, object owner) : base (owner) {
    object listener;
    // State must exist before the following lines assign into it, or those assignments would throw
    // a NullReferenceException.
    state = new CriteriaDateFilterModifier.DateRangeOptions();
    state.PrimaryItems = new ItemList();
    items = new ItemList();
    CurrentKey = new ItemList();
    deletedRecords = new ItemList();
    state.LabelText = new ByteBuffer6();
    Passphrase = new ByteBuffer6();
    state.SharedText = new ByteBuffer6();
    UserId = new ByteBuffer6();
    Comment = new ByteBuffer6();
    Recipient = new ByteBuffer6();
    state.StoredText = new ByteBuffer6();
    Filename = new ByteBuffer6();
    IsEncrypted = false;
    IsSigned = false;
    Certificate = null;
    state.CallbackTarget = null;
    state.Enabled = true;
    state.Active = true;
    buffer = new ByteBuffer6();
    writer = new ByteBuffer6();
    Header = new ByteBuffer6();
    Output = new ByteBuffer6();
    Input = new ByteBuffer6();
    Subject = new ByteBuffer6();
    auxBuffer = new ByteBuffer6();
    Issuer = new ByteBuffer6();
    listener = null;
    // Listener is eventSource only when it implements IOpenpgpEvents and is null otherwise, so the
    // cast on the next line cannot fail and Events stays null for other sources.
    listener = ((eventSource is nsoftware.core.IOpenpgpEvents) ? eventSource : null);
    Events = ((nsoftware.core.IOpenpgpEvents)listener);
    // The forwarder gets eventSource whether or not it implements IOpenpgpEvents.
    state.Forwarder = new SinkForwarder(eventSource, owner);
    hasNullValue = false;
    isDirty2 = false;
    IsDirty = false;
    IsBinary = false;
    isReady = false;
    HashAlgorithm = 0;
    Iterations = 0;
    pendingCount = 0;
    bytesProcessed = 0;
    // ResetSession runs only after every buffer, list and flag above has been set.
    ResetSession();
  }


  // methods
  // GetIsPaused
  public bool GetIsPaused() {
    bool result;
    // Returns the IsAscii flag.
    result = this.IsAscii;
    return result;
  }


  // SetIsPaused
  public void SetIsPaused(bool value) {
    this.IsAscii = value;
  }


  // GetIsReady
  public bool GetIsReady() {
    bool result;
    // Returns the IsDetached flag.
    result = this.IsDetached;
    return result;
  }


  // SetIsReady
  public void SetIsReady(bool value) {
    this.IsDetached = value;
  }


  // ReadBufferedText
  public string ReadBufferedText() {
    string result;
    // Subject is used only when it holds data; when it is empty the result falls back to UserId
    // through ReadPlainText.
    if (this.Subject.GetLength() > 0) {
      result = this.Subject.GetText();
    } else {
      result = this.ReadPlainText();
    }
    return result;
  }


  // ReadPlainText
  public string ReadPlainText() {
    string result;
    result = this.UserId.GetText();
    return result;
  }


  // WritePlainText
  public void WritePlainText(string value) {
    UserId.SetText(value);
  }


  // GetIsOpen
  public bool GetIsOpen() {
    bool result;
    result = this.IsArmored;
    return result;
  }


  // SetIsOpen
  public void SetIsOpen(bool value) {
    this.IsArmored = value;
  }


  // ReadCloneText
  public string ReadCloneText() {
    string result;
    // Returns the text held in the Passphrase buffer.
    result = ((string)(this.Passphrase.GetText()));
    return result;
  }


  // WriteCloneText
  public void WriteCloneText(string value) {
    this.Passphrase.SetText(value);
  }


  // ReadLinkedText
  public string ReadLinkedText() {
    string result;
    // Input is used only when it holds data; when it is empty the result comes from the shared
    // text buffer.
    if (this.Input.GetLength() > 0) {
      result = this.Input.GetText();
    } else {
      result = ReadSharedText();
    }
    return result;
  }


  // ReadSharedText
  public string ReadSharedText() {
    string result;
    result = this.state.SharedText.GetText();
    return result;
  }


  // WriteSharedText
  public void WriteSharedText(string value) {
    this.state.SharedText.SetText(value);
  }


  // GetIsBusy
  public bool GetIsBusy() {
    bool result;
    result = this.IsCompressed;
    return result;
  }


  // SetIsBusy
  public void SetIsBusy(bool value) {
    this.IsCompressed = value;
  }


  // ApplyLevel
  public void ApplyLevel(int value) {
    // The level is stored before SetFlags runs, so GetLevel returns the same value that was passed
    // to SetFlags.
    state.Level = value;
    this.SetFlags(this.state.Level);
  }


  // GetLevel
  public int GetLevel() {
    int result;
    result = this.state.Level;
    return result;
  }


  // GetIsDirty
  public bool GetIsDirty() {
    bool result;
    result = this.isDirty2;
    return result;
  }


  // SetIsDirty
  public void SetIsDirty(bool value) {
    this.isDirty2 = value;
  }


  // GetIsLocked
  public bool GetIsLocked() {
    bool result;
    result = this.IsBinary;
    return result;
  }


  // SetIsLocked
  public void SetIsLocked(bool value) {
    this.IsBinary = value;
  }


  // GetIsVisible
  public bool GetIsVisible() {
    bool result;
    result = isReady;
    return result;
  }


  // SetIsVisible
  public void SetIsVisible(bool value) {
    this.isReady = value;
  }


  // GetIndex
  public int GetIndex() {
    int result;
    result = this.HashAlgorithm;
    return result;
  }


  // SetIndex
  public void SetIndex(int value) {
    this.HashAlgorithm = value;
  }


  // GetPrimaryHandle
  public ItemList GetPrimaryHandle() {
    ItemList result;
    // Returns the list object itself, not a copy, so changes made by the caller show up in state.
    result = ((ItemList)(this.state.PrimaryItems));
    return result;
  }


  // GetSecondaryHandle
  public ItemList GetSecondaryHandle() {
    ItemList result;
    result = ((ItemList)(this.deletedRecords));
    return result;
  }


  // GetTertiaryHandle
  public ItemList GetTertiaryHandle() {
    ItemList result;
    result = ((ItemList)(this.items));
    return result;
  }


  // GetQuaternaryHandle
  public ItemList GetQuaternaryHandle() {
    ItemList result;
    result = ((ItemList)(this.CurrentKey));
    return result;
  }


  // ReadBytes
  public byte[] ReadBytes() {
    byte[] result;
    object data;
    // Returns the contents of the Comment buffer as a byte array.
    data = this.Comment.GetBytes();
    result = ((byte[])data);
    return result;
  }


  // WriteBytes
  public void WriteBytes(byte[] value) {
    this.Comment.SetBytes(value);
  }


  // ReadRawBytes
  public byte[] ReadRawBytes() {
    byte[] result;
    object data;
    // Returns the contents of the Recipient buffer as a byte array.
    data = this.Recipient.GetBytes();
    result = ((byte[])(data));
    return result;
  }


  // WriteRawBytes
  public void WriteRawBytes(byte[] value) {
    this.Recipient.SetBytes(value);
  }


  // ReadStoredText
  public string ReadStoredText() {
    string result;
    object data;
    data = this.state.StoredText.GetText();
    result = ((string)(data));
    return result;
  }


  // WriteStoredText
  public void WriteStoredText(string value) {
    this.state.StoredText.SetText(value);
  }


  // ReadExtraText
  public string ReadExtraText() {
    string result;
    result = ((string)(this.Filename.GetText()));
    return result;
  }


  // WriteExtraText
  public void WriteExtraText(string value) {
    this.Filename.SetText(value);
  }


  // ReadLabelText
  public string ReadLabelText() {
    string result;
    result = this.state.LabelText.GetText();
    return result;
  }


  // WriteLabelText
  public void WriteLabelText(string value) {
    this.state.LabelText.SetText(value);
  }


  // ReadCompositeText
  public string ReadCompositeText() {
    string result;
    // Output is used only when it holds data; when it is empty the result falls back to the label
    // text.
    if (this.Output.GetLength() > 0) {
      result = this.Output.GetText();
    } else {
      result = this.ReadLabelText();
    }
    return result;
  }


  // ProcessInput
  public void ProcessInput(string value) {
    bool encode;
    // The raw value is stored first because the checks below read characters from the buffer, not
    // from the string.
    this.buffer.SetText(value);
    // A value shorter than two characters is always encoded. This also keeps the CharAt(1) check
    // below within range, and covers null or empty input as far as SetText yields a zero length.
    if (this.buffer.GetLength() < 2) {
      encode = true;
    } else if (!CryptoHelpers2.IsIdentifierChar(this.buffer.CharAt(0))) {
      encode = true;
    } else if (!CryptoHelpers2.IsIdentifierChar(this.buffer.CharAt(1))) {
      encode = true;
    } else {
      // Only when both leading characters pass does the whole text decide, through
      // IsStrictlyValid.
      encode = !CryptoHelpers2.IsStrictlyValid(this.buffer.GetText());
    }
    if (encode) {
      // Clearing discards the raw text stored above, and the encoded form is then built from the
      // original value string.
      this.buffer.Clear();
      CryptoHelpers2.WriteEncodedString(value, this.buffer);
    }
  }


  // EnterState5
  public void EnterState5() {
    // The EnterState methods each pass their own number to ExecuteSyncSteps, and together they
    // cover 1 through 8, each once.
    this.ExecuteSyncSteps(5);
  }


  // EnterState7
  public void EnterState7() {
    this.ExecuteSyncSteps(7);
  }


  // EnterState2
  public void EnterState2() {
    this.ExecuteSyncSteps(2);
  }


  // EnterState8
  public void EnterState8() {
    this.ExecuteSyncSteps(8);
  }


  // EnterState1
  public void EnterState1() {
    this.ExecuteSyncSteps(1);
  }


  // SetEventSink
  public void SetEventSink(ByteStream value) {
    // Stores the stream in Certificate, which the constructor starts as null.
    Certificate = value;
  }


  // SetCallbackTarget
  public void SetCallbackTarget(ByteStream value) {
    // Stores the stream as the callback target in state, which the constructor starts as null.
    this.state.CallbackTarget = value;
  }


  // EnterState3
  public void EnterState3() {
    this.ExecuteSyncSteps(3);
  }


  // EnterState4
  public void EnterState4() {
    this.ExecuteSyncSteps(4);
  }


  // EnterState6
  public void EnterState6() {
    this.ExecuteSyncSteps(6);
  }
}
}
