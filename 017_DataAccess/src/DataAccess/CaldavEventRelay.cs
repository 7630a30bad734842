/*
 * Relays a WebDAV client's transport callbacks (connection, status, headers, cookies, redirects,
 * transfers, TLS log, errors) to an ICaldavEvents sink, and holds the CalDAV request's settings
 * behind get/set pairs. The sink is set only in the constructor, and only when the parent
 * implements ICaldavEvents; otherwise every Fire call is skipped. Each setting lives in a field of
 * this class, a field of the shared sessionState context, or a field not declared here, so a
 * getter often has a different name from the setter that fills it. RunSession first binds the
 * query context to this instance, then initializes fields, then sends the request.
 */
using System.Data.Common;
using MelmeTro.core;
using DataAccess;

namespace DataAccess
{
  internal sealed partial class CaldavEventRelay : WebdavClient
  {
    /// <summary>
    /// Event sink for all forwarded callbacks; stays null when the parent is not an ICaldavEvents,
    /// which turns every forwarder below into a no-op.
    /// </summary>
    nsoftware.core.ICaldavEvents caldavEvents = null;
    ConnectionSettings5 Store;
      
    ItemList Cache;
    ItemList inputStore;

    private string tableName;

    private string Title2;
    private string ctagValue;
    private string tableName2; 

    private string keyName;
    private string Reason;
    
    private string Payload4;

    private string folderPath;
    private int pageSize = 0;
    private string lastModified2;
    private string contentType;
    private string resourceName;
    
    private string serverAddress;
    private int retryCount = 0;
   
    private ByteBuffer6 Stream2;
    private CustomerRecord Tokens;
    private CustomerRecord otherKey;

    internal bool Enabled = false;
    /// <summary>
    /// Shared per-session context; several setters and getters store their values here instead of
    /// in fields of this class.
    /// </summary>
    private RecordReader2.ReaderContext sessionState;

    #region Constructors

    /// <summary>
    /// Gives every container field its own fresh instance, so getters return non-null objects until
    /// a setter replaces them. Store and sessionState.Parts are two separate ConnectionSettings5
    /// objects, and Cache, inputStore and the Header, Body, Footer and Trailer lists are six
    /// distinct ItemLists.
    /// </summary>
    public CaldavEventRelay(object parent, object context) : base (parent, context)
    {
        sessionState = new RecordReader2.ReaderContext();
        
        caldavEvents = null;

        #region Constructors body
      
        object inputContext = new QueryContext2();
        sessionState.Input = (QueryContext2)inputContext;
        sessionState.Output = new ResultSession();
        Store = new ConnectionSettings5();
        object partsSettings = new ConnectionSettings5();
        sessionState.Parts = (ConnectionSettings5)partsSettings;
        Cache = new ItemList();
        sessionState.Header = (ItemList)new ItemList();
        inputStore = new ItemList();
        sessionState.Body = new ItemList() as ItemList;
        sessionState.Footer = new ItemList() as ItemList;
        sessionState.Trailer = new ItemList() as ItemList;
        pageSize = 0;
        sessionState.Count = 0;
        sessionState.Offset = 0;
        retryCount = 0;
        sessionState.Line = 0;
        sessionState.Column = 0;
        lockScope = ResponseParser.DecodeStringAlternate(8, 333513050, '\u0090');
        Stream2 = new ByteBuffer6();
        Tokens = new CustomerRecord();
        otherKey = new CustomerRecord();
        Enabled = false;

        if (parent is nsoftware.core.ICaldavEvents)
        {
            caldavEvents = (nsoftware.core.ICaldavEvents)parent;
        }

        // An AppException from ResetState3 is swallowed, so construction still succeeds. Any other
        // exception type propagates to the caller.
        try
        {
            ResetState3();
        }
        catch (AppException)
        {
        }
        
        #endregion
    }
      
    #endregion

    /// <summary>
    /// Forwards a free/busy result to the sink as FireFreeBusy; the two strings are passed through
    /// unchanged.
    /// </summary>
    public void AddItem(string busyType, string busyRange)
    {
      if (caldavEvents != null)
      {
        caldavEvents.FireFreeBusy(busyType, busyRange);
      }
    }

    public void RaiseEventDetails(string resourceUri, string responseStatus, string etag, string calendarData)
    {
      if (caldavEvents != null)
      {
        caldavEvents.FireEventDetails(resourceUri, responseStatus, etag, calendarData);
      }
    }

    public override void FireError(int errorCode, string description)
    {
      if (caldavEvents != null)
      {
        caldavEvents.FireError(errorCode, description);
      }
    }

    /// <summary>
    /// Direction selects an entry in Slots, so it must be a valid index there. The sink receives an
    /// extra value computed from that slot and the byte count. The base handler runs whether or not
    /// a sink exists.
    /// </summary>
    public override void OnData(int direction, long bytesTransferred, byte[] text)
    {
      if (caldavEvents != null)
      {
        caldavEvents.FireTransfer(direction, bytesTransferred, Slots[direction].ႠႥ(bytesTransferred), text);
      }
      base.OnData(direction, bytesTransferred, text);
    }

    /// <summary>
    /// Only the event, code and description reach the sink; the detail argument is dropped.
    /// </summary>
    public override void OnConnectionStatus(string connectionEvent, int statusCode, string description, string detail)
    {
      if (caldavEvents != null)
      {
        caldavEvents.FireConnectionStatus(connectionEvent, statusCode, description);
      }
    }

    public override void OnConnected(int statusCode, string description)
    {
      if (caldavEvents != null)
      {
        caldavEvents.FireConnected(statusCode, description);
      }
    }

    /// <summary>
    /// Headers are withheld from the sink while PendingError is set, so an errored response does
    /// not surface its headers.
    /// </summary>
    public override void ForwardHeader(string field, string value)
    {
      if (caldavEvents != null && PendingError == null)
      {
        caldavEvents.FireHeader(field, value);
      }
    }

    /// <summary>
    /// The accept array is handed to the sink as the same object, so a handler can write an element
    /// and the caller sees the decision afterwards.
    /// </summary>
    public override void ForwardRedirect(string location, bool[] accept)
    {
      if (caldavEvents != null)
      {
        caldavEvents.FireRedirect(location, accept);
      }
    }

    public override void ForwardStatus(string httpVersion, int statusCode, string description)
    {
      if (caldavEvents != null)
      {
        caldavEvents.FireStatus(httpVersion, statusCode, description);
      }
    }

    public override void OnProgress(int direction)
    {
      if (caldavEvents != null)
      {
        caldavEvents.FireStartTransfer(direction);
      }
    }

    public override void OnEnd(int direction)
    {
      if (caldavEvents != null)
      {
        caldavEvents.FireEndTransfer(direction);
      }
    }

    /// <summary>
    /// Like ForwardHeader, cookies are suppressed while PendingError is non-null.
    /// </summary>
    public override void ForwardCookie(string name, string value, string expires, string domain, string path, bool secure)
    {
      if (caldavEvents != null && PendingError == null)
      {
        caldavEvents.FireSetCookie(name, value, expires, domain, path, secure);
      }
    }

    /// <summary>
    /// The base handler runs first, so its disconnect handling is done before the sink is notified.
    /// </summary>
    public override void OnDisconnected(int statusCode, string description)
    {
      base.OnDisconnected(statusCode, description);
      if (caldavEvents != null)
      {
        caldavEvents.FireDisconnected(statusCode, description);
      }
    }

    public override void OnSslStatus(int logLevel, string message, string logType)
    {
      if (caldavEvents != null)
      {
        caldavEvents.FireLog(logLevel, message, logType);
      }
    }
      
    /// <summary>
    /// Recreates sessionState.Input if SetSessionState left it null, then binds it to this relay
    /// only when it targets another object. Repeated calls are harmless.
    /// </summary>
    private void EnsureQueryContext()
    {
        if (sessionState.Input == null)
        {
            sessionState.Input = new QueryContext2();
        }
        
        if (sessionState.Input.GetTarget() != this)
        {
            this.sessionState.Input.BindTarget(this);
        }
    }

      
    /// <summary>
    /// Returns the current query context, which may be one supplied through SetSessionState rather
    /// than the one the constructor made.
    /// </summary>
    public QueryContext2 PumpWorker()
    {
      return sessionState.Input;
    }

    public ResultSession GetStatusDetail()
    {
      return sessionState.Output as ResultSession;
    }

    public CustomerRecord GetActive()
    {
      return Tokens;
    }

    public ConnectionSettings5 GetKeepAlive()
    {
      return Store;
    }
      
    public ItemList GetStopRequested()
    {
      return Cache;
    }

    public ItemList GetStatusText()
    {
      return inputStore;
    }

    public ItemList GetWorkerThread()
    {
      return sessionState.Header as ItemList;
    }
    
    public void SetSessionState(QueryContext2 value)
    {
      sessionState.Input = value;
    }

    public void SetSessionCache(ResultSession value)
    {
      this.sessionState.Output = value as ResultSession;
    }

    public void SetSessionOptions(CustomerRecord value)
    {
      
      Tokens = value;
    }

    public void SetTransferState(ConnectionSettings5 value)
    {

      Store = value;
    }

    public string StopThreads()
    {
      return ctagValue as string;
    }

    public string GetCounter()
    {
        return sessionState.Name;
    }

    public void FindEntryIndex(string value)
    {
        ctagValue = value;
    }

    /// <summary>
    /// Accepts only 0 to 3. For example, 4 or -1 throws AppException 222 before lockScope or
    /// retryCount change; 2 is stored and read back by GetCount3.
    /// </summary>
    public void SetCount(int value)
    {
      if (value < 0 || value >= 4)
      {
        throw new AppException(222, ResponseParser.DecodeStringFromTable(5, 851930814, '\u0003'));
      }

      // Like most setters below, this overwrites lockScope with a decoded string before storing
      // the value, so the last setter called determines lockScope.
      lockScope = ResponseParser.DecodeStringAlternate(4, 333513046, '~');
      retryCount = value;
    }

    /// <summary>
    /// Stored as sessionState.Column and read back by GetOffset2.
    /// </summary>
    public void SetOffset2(int value)
    {
        lockScope = ResponseParser.DecodeStringAlternate(6, 333513044, '&');
        this.sessionState.Column = value;
    }

    /// <summary>
    /// Stored as sessionState.Line and read back by GetLimit3.
    /// </summary>
    public void FillEntries(int value)
    {
        lockScope = ResponseParser.DecodeStringAlternate(5, 333513047, '\u009C');
        this.sessionState.Line = value;
    }

    /// <summary>
    /// Read back by GetPassword.
    /// </summary>
    public void SetStatusDetail(string value)
    {
        lockScope = ResponseParser.DecodeStringAlternate(6, 333513044, 'Ì');
        lastModified2 = value;
    }

    /// <summary>
    /// Read back by GetHost.
    /// </summary>
    public void SetStatusText(string value)
    {
      lockScope = ResponseParser.DecodeStringAlternate(2, 333513040, '\u0008');
      authToken = value;
    }

    /// <summary>
    /// Read back by GetPort.
    /// </summary>
    public void SetPassword(string value)
    {
        lockScope = ResponseParser.DecodeStringAlternate(8, 333513050, '7');
        realm = value;
    }

    /// <summary>
    /// Read back by GetTimeZone.
    /// </summary>
    public void SetHost(string value)
    {
      lockScope = ResponseParser.DecodeStringAlternate(5, 333513047, 'á');
      cookieHeader = value;
    }

    /// <summary>
    /// Read back by GetLocation.
    /// </summary>
    public void SetPort(string value)
    {
      lockScope = ResponseParser.DecodeStringAlternate(0, 333513042, 'ç');
      contentType = value;
    }

    /// <summary>
    /// Stored as sessionState.Subject and read back by GetCalendarName.
    /// </summary>
    public void FindHeaderValue(string value)
    {
      lockScope = ResponseParser.DecodeStringAlternate(0, 333513042, 'â');
      sessionState.Subject = value as string;
    }

    public void SetLocation(string value)
    {
        lockScope = ResponseParser.DecodeStringAlternate(0, 333513042, 'R');
        this.sessionState.ContentType = value as string;
    }

    /// <summary>
    /// Read back by GetAccept.
    /// </summary>
    public void SetCalendarName(string value)
    {
        lockScope = ResponseParser.DecodeStringAlternate(3, 333513041, 'Æ');
        serverAddress = value;
    }

    /// <summary>
    /// Read back by GetEtag.
    /// </summary>
    public void ExecuteMkcol(string value)
    {
      lockScope = ResponseParser.DecodeStringAlternate(1, 333513043, '\r');
      referer = value;
    }

    /// <summary>
    /// Stored as sessionState.Sender and read back by GetUid.
    /// </summary>
    public void SetAccept(string value)
    {
      lockScope = ResponseParser.DecodeStringAlternate(4, 333513046, '1');
      sessionState.Sender = value as string;
    }

    /// <summary>
    /// Read back by GetSummary.
    /// </summary>
    public void ExecuteOptions(string value)
    {
      lockScope = ResponseParser.DecodeStringAlternate(3, 333513041, '\u0004');
      userAgent = value;
    }

    /// <summary>
    /// Read back by GetDescription.
    /// </summary>
    public void ExecutePropFind(string value)
    {
      lockScope = ResponseParser.DecodeStringAlternate(0, 333513042, '¸');
      contentLanguage = value;
    }

    /// <summary>
    /// Read back by GetStart.
    /// </summary>
    public void ExecuteCopyTo(string value)
    {
        lockScope = ResponseParser.DecodeStringAlternate(3, 333513041, '¤');
        resourceName = value; 
    }

    /// <summary>
    /// Stored as sessionState.Charset and read back by GetEnd.
    /// </summary>
    public void ExecuteUpload(string value)
    {
      lockScope = ResponseParser.DecodeStringAlternate(5, 333513047, 'Å');
      sessionState.Charset = value as string;
    }

    /// <summary>
    /// Read back by GetRecurrence.
    /// </summary>
    public void ExecuteList(string value)
    {
      lockScope = ResponseParser.DecodeStringAlternate(3, 333513041, '\u008B');
      destinationUrl = value;
    }

    /// <summary>
    /// Read back by GetAlarm.
    /// </summary>
    public void SetEnd(string value)
    {
        lockScope = ResponseParser.DecodeStringAlternate(3, 333513041, 'Þ');
        overwriteFlag = value;
    }

    /// <summary>
    /// Stored as sessionState.Boundary and read back by GetTimeZoneName.
    /// </summary>
    public void SetRecurrence(string value)
    {
        lockScope = ResponseParser.DecodeStringAlternate(0, 333513042, '\u0091');
        sessionState.Boundary = value as string;
    }

    /// <summary>
    /// Read back by GetRawDataSource.
    /// </summary>
    public void SetAlarm(string value)
    {
      lockScope = ResponseParser.DecodeStringAlternate(5, 333513047, '\u0087');
      depthValue = value;
    }

    /// <summary>
    /// Unlike the other string setters, this one leaves lockScope unchanged; the value is read back
    /// by GetRawData.
    /// </summary>
    public void SetRawData(string value)
    {

      lastModified = value as string;
    }

    public int GetCount3()
    {
        int result = retryCount;
        return result;
    }

    public int GetOffset2()
    {
      return sessionState.Column;
    }

    public int GetLimit3()
    {
        return sessionState.Line;
    }

    /// <summary>
    /// Reads sessionState.Recipient, which no method in this class assigns.
    /// </summary>
    public string GetFilter()
    {
      return sessionState.Recipient;
    }

    public string GetUserName4()
    {
      return etag;
    }

    public string GetPassword()
    {
      return lastModified2;
    }

    public string GetHost()
    {
      return authToken;
    }

    public string GetPort()
    {
      return realm as string;
    }
      
    public string GetTimeZone()
    {
      return cookieHeader;
    }

    public string GetLocation()
    {
      return contentType;
    }

    public string GetCalendarName()
    {
        return sessionState.Subject;
    }

    public string GetContentType()
    {
      return sessionState.ContentType;
    }

    public string GetAccept()
    {
      return serverAddress as string;
    }

    public string GetEtag()
    {
      return referer as string;
    }

    public string GetUid()
    {
      return sessionState.Sender;
    }

    public string GetSummary()
    {
      return userAgent as string;
    }

    public string GetDescription()
    {
      return contentLanguage as string;
    }

    public string GetStart()
    {
      return resourceName;
    }

    public string GetEnd()
    {
      return sessionState.Charset as string;
    }

    public string GetRecurrence()
    {
      return destinationUrl;
    }

    public string GetAlarm()
    {
      return overwriteFlag as string;
    }

    public string GetTimeZoneName()
    {
        return sessionState.Boundary;
    }

    public string GetRawDataSource()
    {
      return depthValue as string;
    }

    public string GetRawData()
    {
        string ret;

      ret = lastModified as string;

      return ret;
    }

    /// <summary>
    /// Order matters: the query context must exist and target this relay before InitializeFields
    /// runs and before BuildQuery produces the request body, which is sent to url together with the
    /// headers.
    /// </summary>
    public void RunSession(string url)
    {
      EnsureQueryContext();
      InitializeFields();
      SendRequestWithHeaders(url, MelmeTro.Formatters.toitalic.Ⴃ(991499221, '¿', 2), BuildQuery());
    }
  }
}
