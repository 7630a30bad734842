/*
 * Wraps an HTTP requester so that a list of name/value variables can be collected and submitted as
 * a form. Submit and SubmitTo run DoAction with action 1, which sends the variables according to
 * encodingMode: as a POST body of name=value pairs, as a multipart POST built through the
 * MultipartMessage, or as a query string appended to the URL for a GET. DoAction lets one action
 * run at a time, tracked by currentAction under the SyncRoot lock. Reinitialize clears the
 * variables and resets the mode. The remaining overrides forward transport callbacks to the owner
 * when the owner implements IFormRequestEvents.
 */
namespace App.Messaging
{
  internal sealed class FormRequest : HttpRequester2
  {
    protected const int FormTypeUrlEncoded = 0;
    protected internal const int FormTypeMultipart = 1;
    protected const int FormTypeRaw = 2;
    internal const int BodyUrlEncoded = 0;
    internal const int BodyMultipart = 1;
    internal const int BodyRaw = 2;
    /// <summary>
    /// Non-zero while an action runs; DoAction sets it under the SyncRoot lock and clears it to 0
    /// in its finally block, so an overlapping call fails with code 143.
    /// </summary>
    private int currentAction;
    /// <summary>
    /// Chooses how DoAction sends the variables: 0 for a form-urlencoded POST, 1 for a multipart
    /// POST, 2 for a query-string GET; any other value makes Submit send nothing.
    /// </summary>
    private int encodingMode;
    private MultipartMessage multipart;
    private IFormRequestEvents events;
    private ObjectList variables = new ObjectList();
    public FormRequest(object owner, object settings): base(owner, settings){
      // The owner gets events only if it implements IFormRequestEvents; otherwise events stays
      // null and every callback below does nothing.
      if (owner is IFormRequestEvents) {
        events = (IFormRequestEvents)owner;
      }
      multipart = new MultipartMessage(null, settings);
      multipart.SetMaxParts(-1);
    }

    public override void Dispose(bool disposing){
      if (multipart != null) {
        multipart.Dispose();
      }
      base.Dispose(disposing);
    }

    public void AddVariable(string name, string value){
      variables.Add(new FormVariable(name, value));
    }

    /// <summary>
    /// Action 0 only closes the socket and returns before the busy check, so it can run while
    /// another action is in progress.
    /// </summary>
    public void GetPagerId(){
      this.Perform2(0);
    }

    public override void Reinitialize(){
      this.Perform2(2);
    }

    public void Submit(){
      this.Perform2(1);
    }

    public void SubmitTo(string url){
      SetUrl(url);
      this.Perform2(1);
    }

    /// <summary>
    /// Joins every variable as name=value, separated by '&amp;', passing names and values through
    /// StringUtil2.Encode mode 3; e.g. variables (a, 1) and (b, 2) give "a=1&amp;b=2", and an empty
    /// list gives an empty string.
    /// </summary>
    private string BuildQueryString(){
      TextBuffer2 text = new TextBuffer2();
      for (int index = 0; index < IsFinished(); index++) {
        FormVariable variable = GetVariable(index);
        text.Append(StringUtil2.Encode(3, variable.GetName()));
        text.Append('=');
        text.Append(StringUtil2.Encode(3, variable.GetValue()));
        if (index < IsFinished() - 1) {
          text.Append('&');
        }
      }
      return text.GetText();
    }

    public void Perform2(int action){
      DoAction(action);
    }

    protected internal override string GetContentText(ConfigRequest request){
      if (request.IsProperty("usePlatformURLEncoder")) {
        if (request.IsGet()) {
          return "false";
        }
      } else {
        return base.GetContentText(request);
      }
      return "";
    }

    public override void Get(string url){
      SetUrl(url);
      Perform(1);
    }

    public override void Head(string url){
      SetUrl(url);
      Perform(3);
    }

    public override void Post(string url){
      SetUrl(url);
      Perform(2);
    }

    public override void Delete(string url){
      SetUrl(url);
      Perform(6);
    }

    private void DoAction(int action){
      if (action == 0) {
        CloseSocketOverride();
        return;
      }
      // The busy check and the setting of currentAction happen under one lock, so two threads
      // cannot both start an action.
      lock (((AuthenticatorSettings)this).SyncRoot) {
        if (currentAction != 0) {
          throw new CodedException(143, "Busy performing other action.");
        }
        ResetTransfer();
        currentAction = action;
      }
      try {
        // Reset path: empties the variable list and the multipart message, calls Perform(4), and
        // goes back to mode 0 with its content type.
        if (action == 2) {
          variables.Clear();
          multipart.RunAction(5);
          Perform(4);
          SetEncodingMode(0);
          return;
        }
        int mode = this.encodingMode;
        switch (mode) {
        default:
          return;
        case 0:
          SetPostData(StringUtil2.GetLatin1Bytes(BuildQueryString()));
          Perform(2);
          return;
        case 1:
          // Each variable object itself becomes a part. Its content, encoding type and raw headers
          // are overwritten with the Latin-1 value and a form-data Content-Disposition, so those
          // settings remain on the variables after the submit.
          multipart.RunAction(5);
          ObjectList parts = multipart.GetParts();
          for (int index = 0; index < IsFinished(); index++) {
            FormVariable variable = GetVariable(index);
            variable.SetContent(StringUtil2.GetLatin1Bytes(variable.GetValue()));
            variable.SetEncodingType(0);
            variable.SetRawHeaders("Content-Disposition: form-data; name=\"" + variable.GetName() + "\"\r\n");
            parts.Add(variable);
          }
          multipart.RunAction(4);
          // The boundary is read only after RunAction(4) has run over the added parts, and it is
          // quoted inside the content type.
          SetContentType("multipart/form-data; boundary=\"" + multipart.GetBoundary() + "\"");
          SetPostData(multipart.GetPartBytes());
          Perform(2);
          return;
        case 2:
          string baseUrl = this.GetUrl();
          SetUrl(baseUrl + (baseUrl != null && baseUrl.IndexOf('?') >= 0 ? "&" : "?") + BuildQueryString());
          try {
            Perform(1);
          } finally {
            SetUrl(baseUrl);
          }
          return;
        }
      } finally {
        lock (((AuthenticatorSettings)this).SyncRoot) {
          currentAction = 0;
        }
      }
    }

    public int GetResponse(){
      return currentAction;
    }

    public void SetEncodingMode(int mode){
      this.encodingMode = mode;
      switch (this.encodingMode) {
      default:
        return;
      case 0:
        SetContentType("application/x-www-form-urlencoded");
        return;
      case 1:
        SetContentType("multipart/form-data");
        return;
      case 2:
        SetContentType("");
        return;
      }
    }

    public int GetIgnoreExtraChars(){
      return this.encodingMode;
    }

    /// <summary>
    /// Throws 202 for an index outside the list; a null slot is replaced with an empty FormVariable
    /// before it is returned, so callers never get null.
    /// </summary>
    public FormVariable GetVariable(int index){
      ExecuteAction(index);
      return (FormVariable)variables.GetItem(index);
    }

    internal void ExecuteAction(int index){
      if (index < 0 || index >= variables.GetCount()) {
        throw new CodedException(202, "Invalid FormVarIndex.");
      }
      if (variables.GetItem(index) == null) {
        variables.SetItem((object)new FormVariable(), index);
      }
    }

    public ObjectList ResetState(){
      return variables;
    }

    public int IsFinished(){
      return variables.GetCount();
    }

    public void SetVariableCount(int count){
      if (count < 0) {
        throw new CodedException(202, "Invalid FormVarCount.");
      }
      variables.SetCount(count);
    }

    public override void OnBound(int code, string description){
      if (events != null) {
        events.FireConnected(code, description);
      }
    }

    public override void OnDeliverSm(string connectionEvent, int statusCode, string description, string extra){
      if (events != null) {
        events.FireConnectionStatus(connectionEvent, statusCode, description);
      }
    }

    public override void NotifyRedirect(string location, bool[] accept){
      if (events != null) {
        events.FireRedirect(location, accept);
      }
    }

    public override void OnDisconnected(int code, string description){
      base.OnDisconnected(code, description);
      if (events != null) {
        events.FireDisconnected(code, description);
      }
    }

    /// <summary>
    /// Headers and cookies reach the owner only while InnerHandler is null.
    /// </summary>
    public override void NotifyHeader(string field, string value){
      if (events != null && ((AuthenticatorSettings)this).InnerHandler == null) {
        events.FireHeader(field, value);
      }
    }

    public override void NotifyCookie(string name, string value, string expires, string domain, string path, bool secure){
      if (events != null && ((AuthenticatorSettings)this).InnerHandler == null) {
        events.FireSetCookie(name, value, expires, domain, path, secure);
      }
    }

    public override void OnProgressStep(int direction){
      if (events != null) {
        events.FireStartTransfer(direction);
      }
    }

    /// <summary>
    /// The progress value comes from the tracker for that direction, given the running byte count.
    /// </summary>
    public override void OnChunk(int direction, long bytesTransferred, byte[] text){
      if (events != null) {
        events.FireTransfer(direction, bytesTransferred, progressTrackers[direction].GetProgress(bytesTransferred), text);
      }
    }

    public override void OnFinished(int direction){
      if (events != null) {
        events.FireEndTransfer(direction);
      }
    }

    public override void OnStatus(int code, string description){
      if (events != null) {
        events.FireError(code, description);
      }
    }

    public override void NotifyDebug(int level, string message, string logType){
      if (events != null) {
        events.FireLog(level, message, logType);
      }
    }

    public override void NotifyResponseStatus(string httpVersion, int statusCode, string description){
      if (events != null) {
        events.FireStatus(httpVersion, statusCode, description);
      }
    }
  }
}
