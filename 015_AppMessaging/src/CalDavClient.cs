/*
 * Implements a CalDAV client on top of the DAV base class. It holds one calendar component (an
 * event, to-do, journal or free/busy entry) as flat fields plus alarm, free/busy, extra-property,
 * time-zone and recurrence objects. Outbound, it turns these into iCalendar text for PUT, or into
 * XML bodies for MKCALENDAR and REPORT. Inbound, ConvertToXml rewrites iCalendar text line by line
 * into XML, XmlMarkupParser parses it, and ParseComponent reads it back into the same fields. A
 * raw-text snapshot taken after GET or import is resent unchanged until a setter or a changed
 * object invalidates it.
 */
#region

using System;
using static App.Messaging.StringUtil2;

#endregion

namespace App.Messaging {
    /// <summary>
    /// Holds the state of one component at a time. Each parse overwrites the fields, so after a
    /// multi-component parse they describe the last component seen.
    /// </summary>
    internal sealed class CalDavClient : DavClient {
        public const string CalDavVersion = "2.0";
        private const string DefaultProductId = "Example Vendor CALDAV/S Component - www.vendor.example";
        /// <summary>
        /// Values of ParseCalendar's mode argument, which the code passes as the literals 0 and 1.
        /// Mode 0 parses only the first component found; mode 1 walks every component and raises
        /// one result event per component.
        /// </summary>
        private const int ParseSingle = 0;
        private const int ParseMultiple = 1;
        /// <summary>
        /// Component kinds stored in eventType and in the report filter. SetEventType accepts only
        /// 0 through 3, so EventTypeAny has an effect only on the report filter, where it drops the
        /// inner comp-filter from a calendar-query.
        /// </summary>
        public const int EventTypeEvent = 0;
        public const int EventTypeTodo = 1;
        public const int EventTypeJournal = 2;
        public const int EventTypeFreeBusy = 3;
        public const int EventTypeAny = 4;
        public const int RequestModeCalendar = 5;
        /// <summary>
        /// Codes carried by CodedException and OnStatus in this class. 222 rejects an argument, 700
        /// marks a REPORT reply without multistatus, 701 an empty reply body, and 704 missing
        /// filter data or a calendar that cannot be exported.
        /// </summary>
        public const int ErrorInvalidArgument = 222;
        public const int ErrorUnrecognizedResponse = 700;
        public const int ErrorCalendarEmpty = 701;
        public const int ErrorRequestFailed = 702;
        public const int ErrorNotSupported = 703;
        public const int ErrorInvalidCalendar = 704;
        /// <summary>
        /// Default XML prefixes. GetDavPrefix and GetCalDavPrefix return them with a colon unless
        /// Namespaces maps the same URI to another non-empty name.
        /// </summary>
        private const string DavNamespacePrefix = "D";
        private const string CalDavNamespacePrefix = "C";
        private const string CalDavNamespace = "urn:ietf:params:xml:ns:caldav";

        /// <summary>
        /// Receives every forwarded notification. It stays null when the constructor's first
        /// argument does not implement IClientEvents; the Raise, On and Notify methods then only
        /// run their base calls, where they have any.
        /// </summary>
        private IClientEvents events;
        /// <summary>
        /// Filled from /VCALENDAR/PRODID by ParseCalendar and emptied by ClearResponse and
        /// ClearEvent. GetContentText reads or writes it under the name ServerProductId.
        /// </summary>
        private string serverProductId;
        private string serverVersion;
        private string productId;
        private string calendarName;
        /// <summary>
        /// Language for the xml:lang attribute of calendar-description in MKCALENDAR; an empty
        /// value yields en.
        /// </summary>
        private string descriptionLanguage;
        /// <summary>
        /// Written as max-date-time and min-date-time in MKCALENDAR only when non-empty; Reset
        /// empties both.
        /// </summary>
        private string maxDateTime;
        private string minDateTime;
        private string supportedContentType;
        /// <summary>
        /// VERSION written into built calendars and into the supported-calendar-data attributes.
        /// ParseCalendar replaces it with the server's VERSION, or with 2.0 when that is empty.
        /// </summary>
        private string version;
        /// <summary>
        /// Last calendar text handled: a GET or free/busy reply body, the calendar-data of the
        /// current multistatus response, imported text, or ExportCalendar's built output.
        /// </summary>
        private string calendarData;
        /// <summary>
        /// Written as max-instances, max-attendees-per-instance and max-resource-size only when
        /// above zero; Reset sets all three to zero.
        /// </summary>
        private int maxInstances;
        private int maxAttendeesPerInstance;
        private int maxResourceSize;
        /// <summary>
        /// Selects an expand element instead of limit-recurrence-set when a calendar-query carries
        /// a recurrence range.
        /// </summary>
        private bool expandRecurringEvents;
        /// <summary>
        /// Comma-separated ATTENDEE values. ParseComponent joins them with commas, and WriteEvent
        /// splits on commas to emit one ATTENDEE line per value.
        /// </summary>
        private string attendees;
        private string categories;
        private string classification;
        private string completed;
        private string created;
        private string description;
        private string dtEnd;
        private string lastModified;
        private string location;
        private string organizer;
        private string responseStatus;
        /// <summary>
        /// During a query this holds the multistatus href; ParseComponent then replaces it with the
        /// component's URL property. WriteEvent writes it back as URL.
        /// </summary>
        private string href;
        private string etag;
        private string dtStart;
        private string status;
        private string summary;
        private string dtStamp;
        private string transp;
        private string uid;
        private string duration;
        private string due;
        private int eventType;
        private int sequence;
        private int priority;
        /// <summary>
        /// When true, ParseCalendar passes the converted XML to OnChunk, and each mode-1 result
        /// event carries the component's open-tag text instead of the whole calendar data.
        /// </summary>
        internal bool debugTrace;
        private PropertyHolder componentHost = new PropertyHolder();
        /// <summary>
        /// Supplies the ranges, component kind, UID match text and property filters for
        /// calendar-query and free-busy-query bodies.
        /// </summary>
        private EventRecord reportFilter = new EventRecord();
        /// <summary>
        /// The current time zone and its saved copy. SaveSnapshot fills the copy, ClearSnapshot
        /// nulls it, and IsSnapshotValid compares the two.
        /// </summary>
        private VTimeZoneData timeZone = new VTimeZoneData();
        private VTimeZoneData savedTimeZone = new VTimeZoneData();
        private ObjectList alarms = new ObjectList();
        private ObjectList freeBusy = new ObjectList();
        private ObjectList extraProperties = new ObjectList();
        /// <summary>
        /// Saved counterparts of alarms, freeBusy and extraProperties, filled by SaveSnapshot.
        /// IsSnapshotValid treats a null list on either side as empty.
        /// </summary>
        private ObjectList savedAlarms = new ObjectList();
        private ObjectList savedFreeBusy = new ObjectList();
        private ObjectList savedExtraProperties = new ObjectList();
        /// <summary>
        /// Calendar text exactly as received or imported. PutCalendar and ExportCalendar resend it
        /// verbatim while it is non-empty and IsSnapshotValid still passes; every setter of
        /// serialized data empties it.
        /// </summary>
        private string rawCalendar = "";
        /// <summary>
        /// Accumulates one calendar across the StartCalendar, BuildEvent and EndCalendar entries of
        /// GetContentText.
        /// </summary>
        private ByteBuffer2 calendarBuilder = new ByteBuffer2();
        /// <summary>
        /// Recurrence data kept in address-shaped slots, as WriteEvent and ParseComponent map them.
        /// Line1 holds RDATE, Line2 the comma-joined EXDATE values, Country their parameters, City
        /// EXRULE, Region RECURRENCE-ID and PostalCode RRULE.
        /// </summary>
        private AddressParts recurrence = new AddressParts();
        private AddressParts savedRecurrence = new AddressParts();

        /// <summary>
        /// The first argument goes to the base and is also kept as the event sink when it
        /// implements IClientEvents. A CodedException thrown by Reset is swallowed, so construction
        /// succeeds with whatever state Reset reached.
        /// </summary>
        public CalDavClient(object ae, object ag) : base(ae, ag) {
            if (ae is IClientEvents) {
                events = (IClientEvents)ae;
            }

            try {
                Reset();
            } catch ( CodedException ) {
            }
        }

        /// <summary>
        /// Each forwarding method in this group calls the sink only when one was supplied;
        /// otherwise the notification is dropped.
        /// </summary>
        public void RaiseHeaderEvent(string ae, string ag) {
            if (events != null) {
                events.IV(ae, ag);
            }
        }

        public void RaiseResultEvent(string ae, string ag, string ak, string al) {
            if (events != null) {
                events.b(ae, ag, ak, al);
            }
        }

        public override void OnStatus(int ae, string ag) {
            if (events != null) {
                events.If(ae, ag);
            }
        }

        /// <summary>
        /// Forwards the chunk to the sink together with the value progressTrackers[ae].j(ag)
        /// yields. The base handler then always receives the chunk, whether or not a sink exists.
        /// </summary>
        public override void OnChunk(int ae, long ag, byte[] ak) {
            if (events != null) {
                events.S(ae, ag, progressTrackers[ae].j(ag), ak);
            }

            base.OnChunk(ae, ag, ak);
        }

        public override void OnDeliverSm(string ae, int ag, string ak, string al) {
            if (events != null) {
                events.RS(ae, ag, ak);
            }
        }

        public override void OnBound(int ae, string ag) {
            if (events != null) {
                events.IT(ae, ag);
            }
        }

        /// <summary>
        /// Besides needing a sink, forwarding is suppressed while the o field of the CryptoBase
        /// view of this object is non-null. NotifyCookie applies the same condition.
        /// </summary>
        public override void NotifyHeader(string ae, string ag) {
            if (events != null && ((CryptoBase)this).o == null) {
                events.Ia(ae, ag);
            }
        }

        public override void NotifyRedirect(string ae, bool[] ag) {
            if (events != null) {
                events.Il(ae, ag);
            }
        }

        public override void NotifyResponseStatus(string ae, int ag, string ak) {
            if (events != null) {
                events.Rz(ae, ag, ak);
            }
        }

        public override void OnProgressStep(int ae) {
            if (events != null) {
                events.CJ(ae);
            }
        }

        public override void OnFinished(int ae) {
            if (events != null) {
                events.CX(ae);
            }
        }

        public override void NotifyCookie(string ae, string ag, string ak, string al, string an, bool ao) {
            if (events != null && ((CryptoBase)this).o == null) {
                events.V(ae, ag, ak, al, an, ao);
            }
        }

        /// <summary>
        /// The base handler runs first; the sink is notified after it returns.
        /// </summary>
        public override void OnDisconnected(int ae, string ag) {
            base.OnDisconnected(ae, ag);
            if (events != null) {
                events.Iq(ae, ag);
            }
        }

        public override void NotifyDebug(int ae, string ag, string ak) {
            if (events != null) {
                events.RW(ae, ag, ak);
            }
        }

        /// <summary>
        /// Creates a holder if SetComponentHost left it null. It binds the holder to this client
        /// only when GetTarget does not already return this instance, so repeated calls do not
        /// rebind. Every request method calls it first.
        /// </summary>
        private void BindComponentHost() {
            if (componentHost == null) {
                componentHost = new PropertyHolder();
            }

            if ((object)componentHost.GetTarget() != (object)this) {
                componentHost.Bind(this);
            }
        }

        public PropertyHolder GetLevel() {
            return componentHost;
        }

        public EventRecord GetText() {
            return reportFilter;
        }

        public AddressParts GetDepth() {
            return recurrence;
        }

        public VTimeZoneData GetParseFlags() {
            return timeZone;
        }

        /// <summary>
        /// The list getters hand out the live lists, so callers can change alarms, extra properties
        /// or free/busy entries without any setter. IsSnapshotValid catches such changes by
        /// comparing against the saved copies.
        /// </summary>
        public ObjectList GetEncryptionAlgorithmName() {
            return alarms;
        }

        public ObjectList GetDestinationStream() {
            return extraProperties;
        }

        public ObjectList GetTimeout2() {
            return freeBusy;
        }

        /// <summary>
        /// A null holder stored here is replaced by a new one in BindComponentHost at the next
        /// request.
        /// </summary>
        public void SetComponentHost(PropertyHolder ae) {
            componentHost = ae;
        }

        /// <summary>
        /// A null filter is replaced by BuildCalendarQueryBody, but FreeBusyReport throws 704 on
        /// it.
        /// </summary>
        public void SetReportFilter(EventRecord ae) {
            reportFilter = ae;
        }

        /// <summary>
        /// Replacing recurrence, time zone, alarms or extra properties does not empty rawCalendar.
        /// IsSnapshotValid detects the change by comparing against the saved copies.
        /// </summary>
        public void SetRecurrence(AddressParts ae) {
            recurrence = ae;
        }

        public void SetTimeZone(VTimeZoneData ae) {
            timeZone = ae;
        }

        public void SetAlarms(ObjectList ae) {
            alarms = ae;
        }

        public void SetExtraProperties(ObjectList ae) {
            extraProperties = ae;
        }

        public string GetPostDataAfterNegotiate() {
            return calendarName;
        }

        public string IsOaepEnabled() {
            return productId;
        }

        public void SetCalendarName(string ae) {
            calendarName = ae;
        }

        public void SetProductId(string ae) {
            productId = ae;
        }

        /// <summary>
        /// Accepts 0 through 3 only, so EventTypeAny (4) throws 222. Like the other setters, it
        /// empties rawCalendar because the kind changes the serialized BEGIN/END names.
        /// </summary>
        public void SetEventType(int ae) {
            if (ae < 0 || ae >= 4) {
                throw new CodedException(222, "Invalid value for EventType.");
            }

            rawCalendar = "";
            eventType = ae;
        }

        /// <summary>
        /// Each scalar setter empties rawCalendar. The next PutCalendar or ExportCalendar then
        /// rebuilds the text from the fields instead of resending the now-stale snapshot.
        /// </summary>
        public void SetPriority(int ae) {
            rawCalendar = "";
            priority = ae;
        }

        public void SetSequence(int ae) {
            rawCalendar = "";
            sequence = ae;
        }

        public void SetAttendees(string ae) {
            rawCalendar = "";
            attendees = ae;
        }

        public void SetCategories(string ae) {
            rawCalendar = "";
            categories = ae;
        }

        public void SetCallName(string ae) {
            rawCalendar = "";
            classification = ae;
        }

        public void SetCompleted(string ae) {
            rawCalendar = "";
            completed = ae;
        }

        public void SetCreated(string ae) {
            rawCalendar = "";
            created = ae;
        }

        public void SetDescription(string ae) {
            rawCalendar = "";
            description = ae;
        }

        public void SetDuration(string ae) {
            rawCalendar = "";
            duration = ae;
        }

        public void SetDue(string ae) {
            rawCalendar = "";
            due = ae;
        }

        public void SetDtEnd(string ae) {
            rawCalendar = "";
            dtEnd = ae;
        }

        public void SetLastModified(string ae) {
            rawCalendar = "";
            lastModified = ae;
        }

        public void SetLocation(string ae) {
            rawCalendar = "";
            location = ae;
        }

        public void SetOrganizer(string ae) {
            rawCalendar = "";
            organizer = ae;
        }

        public void SetDtStart(string ae) {
            rawCalendar = "";
            dtStart = ae;
        }

        public void SetStatus(string ae) {
            rawCalendar = "";
            status = ae;
        }

        public void SetSummary(string ae) {
            rawCalendar = "";
            summary = ae;
        }

        public void SetDtStamp(string ae) {
            rawCalendar = "";
            dtStamp = ae;
        }

        public void SetTransp(string ae) {
            rawCalendar = "";
            transp = ae;
        }

        public void SetUid(string ae) {
            rawCalendar = "";
            uid = ae;
        }

        /// <summary>
        /// Clears the snapshot because href is serialized as the URL property.
        /// </summary>
        public void SetHref(string ae) {
            rawCalendar = "";
            href = ae;
        }

        /// <summary>
        /// Leaves rawCalendar alone because the ETag is never written into calendar text.
        /// </summary>
        public void SetEtag(string ae) {
            etag = ae;
        }

        private void SetResponseStatus(string ae) {
            responseStatus = ae;
        }

        /// <summary>
        /// Returns the component kind held in eventType, 0 to 3.
        /// </summary>
        public int GetContentKeyAlias() {
            return eventType;
        }

        public int GetPagerId() {
            return priority;
        }

        public int GetResponse() {
            return sequence;
        }

        public string GetTargetFilePath() {
            return href;
        }

        public string GetResponseStatus() {
            return responseStatus;
        }

        /// <summary>
        /// Returns the comma-separated attendee list that WriteEvent splits into ATTENDEE lines.
        /// </summary>
        public string IsFinished() {
            return attendees;
        }

        public string GetCategories() {
            return categories;
        }

        public string GetClassification() {
            return classification;
        }

        public string GetCompleted() {
            return completed;
        }

        public string GetCreated() {
            return created;
        }

        public string GetDescription() {
            return description;
        }

        public string GetDuration() {
            return duration;
        }

        public string GetDue() {
            return due;
        }

        public string GetDtEnd() {
            return dtEnd;
        }

        public string GetLastModified() {
            return lastModified;
        }

        public string GetLocation() {
            return location;
        }

        public string GetOrganizer() {
            return organizer;
        }

        public string GetDtStart() {
            return dtStart;
        }

        public string GetStatus() {
            return status;
        }

        public string GetSummary() {
            return summary;
        }

        public string GetDtStamp() {
            return dtStamp;
        }

        public string GetTransp() {
            return transp;
        }

        public string GetUid() {
            return uid;
        }

        public string GetEtag() {
            return etag;
        }

        /// <summary>
        /// Clears only response fields, not component fields. The calendar name, description, time
        /// zone and limits set beforehand therefore reach the MKCALENDAR body.
        /// </summary>
        public void MakeCalendar(string ae) {
            BindComponentHost();
            ClearResponse();
            SendRequest(ae, "MKCALENDAR", BuildMkCalendarBody());
        }

        /// <summary>
        /// Uploads the component as text/calendar. The snapshot text is used when it still matches
        /// the current objects; otherwise the text is rebuilt from fields without a METHOD line.
        /// The ETag from the reply is read afterwards.
        /// </summary>
        public void PutCalendar(string ae) {
            BindComponentHost();
            ClearResponse();
            PrepareRequest();
            SetContentType("text/calendar");
            SetRequestBody(CreateRequest().ToString());
            // When IsSnapshotValid returns false, it has already cleared the snapshot as a side
            // effect.
            if (IsSnapshotValid()) {
                SetPostData(GetUtf8Bytes(rawCalendar));
            } else {
                SetPostData(GetUtf8Bytes(BuildCalendarText()));
            }

            SetUrl(ae);
            Perform(5);
            UpdateEtag();
        }

        /// <summary>
        /// ClearEvent runs first, so fields from an earlier component do not survive. The snapshot
        /// is saved after parsing because ParseComponent goes through setters that empty
        /// rawCalendar; saving first would leave no snapshot.
        /// </summary>
        public void GetCalendar(string ae) {
            BindComponentHost();
            ClearEvent();
            Get2(ae);
            calendarData = DecodeUtf8(GetResponseBody());
            ParseCalendar(calendarData, 1);
            SaveSnapshot(DecodeUtf8(GetResponseBody()));
        }

        /// <summary>
        /// The override method is reset in finally, so a failing OPTIONS request does not leave
        /// later requests sent as OPTIONS.
        /// </summary>
        public void RequestOptions(string ae) {
            BindComponentHost();
            ClearEvent();
            PrepareRequest();
            SetUrl(ae);
            SetOverrideMethod("OPTIONS");
            SetRequestBody(CreateRequest().ToString());
            try {
                ExecuteAction2(1);
            } finally {
                SetOverrideMethod("");
            }
        }

        /// <summary>
        /// Sends a calendar-query REPORT built from reportFilter, then parses the multistatus reply
        /// into one result event per response or component.
        /// </summary>
        public void QueryCalendar(string ae) {
            BindComponentHost();
            ClearEvent();
            SendRequest(ae, "REPORT", BuildCalendarQueryBody());
            ParseQueryResponse();
        }

        /// <summary>
        /// Needs a report filter whose GetOrganizer value is non-empty, because that value becomes
        /// the start attribute of the time-range. The reply is parsed in mode 0, so only its first
        /// component fills the fields, and a single result event reports the whole body.
        /// </summary>
        public void FreeBusyReport(string ae) {
            BindComponentHost();
            ClearEvent();
            if (reportFilter == null || reportFilter.GetOrganizer().Length == 0) {
                throw new CodedException(704, "You must set a ReportFilter.StartDate before requesting a Free/Busy report.");
            }

            SendRequest(ae, "REPORT", BuildFreeBusyQueryBody());
            calendarData = DecodeUtf8(GetResponseBody());
            ParseFreeBusyResponse(calendarData);
            UpdateEtag();
            RaiseResultEvent(GetUrl(), GetStatusLine(), GetEtag(), calendarData);
        }

        /// <summary>
        /// Binds the holder, then delegates to the base Copy with both arguments unchanged.
        /// </summary>
        public void RequestWithHeader(string ae, string ag) {
            BindComponentHost();
            Copy(ae, ag);
        }

        /// <summary>
        /// Binds the holder, then delegates to the base Move with both arguments unchanged.
        /// </summary>
        public void RequestWithParams(string ae, string ag) {
            BindComponentHost();
            Move(ae, ag);
        }

        /// <summary>
        /// Sets the XML content type before binding and calling the base Unlock.
        /// </summary>
        public void PostXmlRequest(string ae) {
            SetContentType("text/xml; charset=\"utf-8\"");
            BindComponentHost();
            Unlock(ae);
        }

        /// <summary>
        /// Sets the XML content type before binding and calling the base Lock.
        /// </summary>
        public void SendXmlBody(string ae) {
            SetContentType("text/xml; charset=\"utf-8\"");
            BindComponentHost();
            Lock(ae);
        }

        /// <summary>
        /// Calls the base Delete2, then reads any ETag so GetEtag reflects the reply.
        /// </summary>
        public void SendRawData(string ae) {
            BindComponentHost();
            Delete2(ae);
            UpdateEtag();
        }

        /// <summary>
        /// With a valid snapshot that lacks METHOD:, this inserts METHOD:REQUEST right after
        /// BEGIN:VCALENDAR. For example, BEGIN:VCALENDAR\r\nVERSION:2.0 becomes
        /// BEGIN:VCALENDAR\r\nMETHOD:REQUEST\r\nVERSION:2.0. The edited text is saved as the new
        /// snapshot, so a second export finds METHOD: and returns it unchanged.
        /// </summary>
        public string ExportCalendar() {
            if (IsSnapshotValid()) {
                // The search matches METHOD: anywhere in the text, not only as a calendar-level
                // line.
                if (rawCalendar.IndexOf("METHOD:") == -1) {
                    string ae = "BEGIN:VCALENDAR";
                    int ag = rawCalendar.IndexOf(ae);
                    if (ag == -1) {
                        throw new CodedException(704, "Unable to export this calendar. Missing BEGIN:VCALENDAR.");
                    }

                    var ak = StringUtil2.Substring(rawCalendar, 0, ag + ae.Length);
                    ak += "\r\nMETHOD:REQUEST";
                    ak += Substring(rawCalendar, ag + ae.Length);
                    SaveSnapshot(ak);
                }

                return rawCalendar;
            }

            // Without a snapshot, the calendar is built from fields with METHOD:REQUEST, and the
            // result is also stored in calendarData.
            calendarData = BuildCalendar(true);
            return calendarData;
        }

        /// <summary>
        /// Parses in mode 1, raising one result event per component, then snapshots the text; as in
        /// GetCalendar, the snapshot must follow the parse. Unlike GetCalendar, component fields
        /// are not cleared first, so properties missing from the text keep whatever the parse
        /// leaves in them.
        /// </summary>
        public void ImportCalendar(string ae) {
            calendarData = ae;
            ParseCalendar(ae, 1);
            SaveSnapshot(ae);
        }

        /// <summary>
        /// Empties rawCalendar and appends a name/value pair. WriteEvent emits it after the
        /// standard properties, with any parameters the stored property carries.
        /// </summary>
        public void AddExtraProperty(string ae, string ag) {
            rawCalendar = "";
            if (extraProperties == null) {
                extraProperties = new ObjectList();
            }

            extraProperties.Add(new IcalProperty(ae, ag));
        }

        /// <summary>
        /// Restores defaults after reinitializing the base. It clears response and component data,
        /// installs a fresh report filter, declares the D and C namespaces, sets the text/calendar
        /// and 2.0 defaults and resets the incremental builder. ClearEvent does not touch
        /// calendarName, productId or extraProperties; Reset restores the first two.
        /// </summary>
        public void Reset() {
            Reinitialize();
            EnableTransferLog(true);
            ClearResponse();
            ClearEvent();
            reportFilter = new EventRecord();
            // These declarations are what GetDavPrefix and GetCalDavPrefix fall back to when no
            // other name maps the URIs.
            AddNamespaceDeclaration("D", DavNamespace);
            AddNamespaceDeclaration("C", "urn:ietf:params:xml:ns:caldav");
            maxInstances = 0;
            maxAttendeesPerInstance = 0;
            maxResourceSize = 0;
            calendarName = "";
            descriptionLanguage = "";
            maxDateTime = "";
            minDateTime = "";
            supportedContentType = "text/calendar";
            version = "2.0";
            productId = DefaultProductId;
            expandRecurringEvents = false;
            if (calendarBuilder == null) {
                calendarBuilder = new ByteBuffer2();
            }

            calendarBuilder.Reset();
            SetTransferLimit(0L);
        }

        /// <summary>
        /// Empties only per-response data. freeBusy is replaced rather than emptied, so a list
        /// obtained earlier from GetTimeout2 no longer reflects the client.
        /// </summary>
        private void ClearResponse() {
            etag = calendarData = href = responseStatus = "";
            freeBusy = new ObjectList();
            serverProductId = "";
            serverVersion = "";
        }

        /// <summary>
        /// Resets every component field, the time zone, recurrence, alarms and the snapshot text,
        /// then calls ClearResponse. extraProperties, calendarName, productId, descriptionLanguage
        /// and reportFilter are left as they are.
        /// </summary>
        private void ClearEvent() {
            serverProductId = "";
            serverVersion = "";
            rawCalendar = "";
            freeBusy = new ObjectList();
            alarms = new ObjectList();
            timeZone = new VTimeZoneData();
            version = "2.0";
            serverProductId = "";
            attendees = "";
            categories = "";
            classification = "";
            completed = "";
            created = "";
            description = "";
            due = "";
            dtEnd = "";
            lastModified = "";
            location = "";
            organizer = "";
            recurrence = new AddressParts();
            dtStart = "";
            status = "";
            summary = "";
            dtStamp = "";
            transp = "";
            uid = "";
            duration = "";
            eventType = 0;
            sequence = 0;
            priority = 0;
            ClearResponse();
        }

        /// <summary>
        /// Builds the MKCALENDAR body as a set/prop block. Each property element is written only
        /// when its value is set, with the prefixes resolved once at the start.
        /// </summary>
        private string BuildMkCalendarBody() {
            ByteBuffer2 ae = new ByteBuffer2();
            var ag = GetDavPrefix();
            var ak = GetCalDavPrefix();
            ae.AppendString(XmlDeclaration);
            // base is required here because this class declares its own GetContentKeyAlias, which
            // returns the event kind. The base value is inserted right after the element name,
            // inside the start tag.
            ae.AppendString("\r\n<" + ak + "mkcalendar" + base.GetContentKeyAlias() + ">\r\n");
            ae.AppendString("<" + ag + "set>\r\n<" + ag + "prop>\r\n");
            if (GetPostDataAfterNegotiate().Length > 0) {
                WriteTextElement(ae, ag, "displayname", GetPostDataAfterNegotiate());
            }

            if (GetDescription().Length > 0) {
                // For example, an empty descriptionLanguage yields xml:lang="en" on
                // calendar-description.
                var al = "xml:lang=\"" + (descriptionLanguage.Length == 0 ? "en" : descriptionLanguage) + "\"";
                WriteElementWithAttrs(ae, ak, "calendar-description", GetDescription(), al);
            }

            // Wraps a minimal VCALENDAR with PRODID, VERSION and the serialized time zone inside
            // the calendar-timezone element.
            if (timeZone.HasData()) {
                ae.AppendString("<" + ak + "calendar-timezone><![EVDEFEN[");
                WriteValueProperty(ae, "BEGIN", "VCALENDAR");
                WriteValueProperty(ae, "PRODID", IsOaepEnabled());
                WriteValueProperty(ae, "VERSION", version);
                ae.AppendString(timeZone.Serialize());
                WriteValueProperty(ae, "END", "VCALENDAR");
                ae.AppendString("]]></" + ak + "calendar-timezone>\r\n");
            }

            // With the Reset defaults, this writes an empty calendar-data element carrying
            // version="2.0" content-type="text/calendar".
            if (supportedContentType.Length > 0) {
                var an = "version=\"" + version + "\" content-type=\"" + supportedContentType + "\"";
                ae.AppendString("<" + ak + "supported-calendar-data>\r\n");
                WriteElementWithAttrs(ae, ak, "calendar-data", "", an);
                ae.AppendString("</" + ak + "supported-calendar-data>\r\n");
            }

            if (maxInstances > 0) {
                WriteIntElement(ae, ak, "max-instances", maxInstances);
            }

            if (maxResourceSize > 0) {
                WriteIntElement(ae, ak, "max-resource-size", maxResourceSize);
            }

            if (maxAttendeesPerInstance > 0) {
                WriteIntElement(ae, ak, "max-attendees-per-instance", maxAttendeesPerInstance);
            }

            if (maxDateTime.Length > 0) {
                WriteTextElement(ae, ak, "max-date-time", maxDateTime);
            }

            if (minDateTime.Length > 0) {
                WriteTextElement(ae, ak, "min-date-time", minDateTime);
            }

            ae.AppendString("</" + ag + "prop>\r\n</" + ag + "set>\r\n</" + ak + "mkcalendar>\r\n");
            return ae.GetText();
        }

        /// <summary>
        /// Builds a calendar-query REPORT body. A prop section chooses what the server returns; a
        /// filter section nests a VCALENDAR comp-filter, an optional component comp-filter,
        /// time-ranges and property filters.
        /// </summary>
        private string BuildCalendarQueryBody() {
            ByteBuffer2 ae = new ByteBuffer2();
            var ag = GetDavPrefix();
            var ak = GetCalDavPrefix();
            // Unlike the MKCALENDAR and free-busy-query bodies, this one writes its XML
            // declaration as a literal string.
            ae.AppendString("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<" + ak + "calendar-query" + base.GetContentKeyAlias() + ">\r\n");
            WriteOpenTag(ae, ag, "prop");
            if (reportFilter == null) {
                reportFilter = new EventRecord();
            }

            // These six filter values are used as start/end pairs. GetOrganizer with GetStartTime
            // bound the component time-range, GetDescription with GetLocation the recurrence
            // range, and GetUid with GetSummary the VALARM range.
            var al = reportFilter.GetOrganizer();
            var an = reportFilter.GetStartTime();
            var ao = reportFilter.GetDescription();
            var ap = reportFilter.GetLocation();
            var au = reportFilter.GetUid();
            var aw = reportFilter.GetSummary();
            // Free/busy case: only when the kind is 3, calendar data is requested and either bound
            // is set. The range is then sent as limit-freebusy-set inside calendar-data.
            if (reportFilter.GetEventType() == 3 && reportFilter.IsEnabled() && (al.Length > 0 || an.Length > 0)) {
                WriteOpenTag(ae, ak, "calendar-data");
                WriteTimeRange(ae, ak, "limit-freebusy-set", al, an);
                WriteCloseTag(ae, ak, "calendar-data");
            } else if (ao.Length > 0 || ap.Length > 0) {
                if (!reportFilter.IsEnabled()) {
                    throw new CodedException(704, "The ReturnCalendarData field must be true when filtering by Recurrence dates.");
                }

                WriteOpenTag(ae, ak, "calendar-data");
                WriteTimeRange(ae, ak, expandRecurringEvents ? "expand" : "limit-recurrence-set", ao, ap);
                WriteCloseTag(ae, ak, "calendar-data");
            } else {
                // Default case: always asks for getetag, and adds an empty calendar-data element
                // when the filter requests data.
                WriteTextElement(ae, ag, "getetag", "");
                if (reportFilter.IsEnabled()) {
                    WriteTextElement(ae, ak, "calendar-data", "");
                }
            }

            WriteCloseTag(ae, ag, "prop");
            WriteOpenTag(ae, ak, "filter");
            WriteOpenTagWithAttrs(ae, ak, "comp-filter", "name=\"VCALENDAR\"");
            // Kind 4 skips the inner comp-filter, so every component type under VCALENDAR matches.
            // The closing check further down mirrors this condition, keeping the tags balanced.
            if (reportFilter.GetEventType() != 4) {
                ae.AppendString("<" + ak + "comp-filter name=\"");
                switch (reportFilter.GetEventType()) {
                    case 0:
                        ae.AppendString("VEVENT");
                        break;
                    case 1:
                        ae.AppendString("VTODO");
                        break;
                    case 3:
                        ae.AppendString("VFREEBUSY");
                        break;
                    case 2:
                        ae.AppendString("VJOURNAL");
                        break;
                }

                ae.AppendString("\">\r\n");
            }

            // WriteTimeRange writes nothing when both bounds are empty, so an unbounded query has
            // no time-range.
            WriteTimeRange(ae, ak, "time-range", al, an);
            if (au.Length > 0 || aw.Length > 0) {
                WriteOpenTagWithAttrs(ae, ak, "comp-filter", "name=\"VALARM\"");
                WriteTimeRange(ae, ak, "time-range", au, aw);
                WriteCloseTag(ae, ak, "comp-filter");
            }

            // The GetUrl value is used as the text-match of a UID prop-filter.
            if (reportFilter.GetUrl().Length > 0) {
                WriteOpenTagWithAttrs(ae, ak, "prop-filter", "name=\"UID\"");
                WriteTextElement(ae, ak, "text-match", reportFilter.GetUrl());
                WriteCloseTag(ae, ak, "prop-filter");
            }

            // ParseAttributes fills Names and Values in parallel. A name with an empty value
            // becomes a self-closing prop-filter; otherwise a prop-filter with a text-match is
            // written. For example, name SUMMARY with value x yields <C:prop-filter
            // name="SUMMARY"> containing <C:text-match>x</C:text-match>.
            if (reportFilter.GetAttributes().Length > 0) {
                reportFilter.ParseAttributes();
                {
                    string ax;
                    int bg = 0;
                    for (; bg < reportFilter.Names.F(); bg++) {
                        ax = "name=\"" + (string)reportFilter.Names.i(bg) + "\"";
                        var bk = (string)reportFilter.Values.i(bg);
                        if (bk.Length > 0) {
                            WriteOpenTagWithAttrs(ae, ak, "prop-filter", ax);
                            WriteTextElement(ae, ak, "text-match", bk);
                            WriteCloseTag(ae, ak, "prop-filter");
                        } else {
                            WriteElementWithAttrs(ae, ak, "prop-filter", "", ax);
                        }
                    }
                }
            }

            if (reportFilter.GetEventType() != 4) {
                WriteCloseTag(ae, ak, "comp-filter");
            }

            WriteCloseTag(ae, ak, "comp-filter");
            WriteCloseTag(ae, ak, "filter");
            // The GetTimezoneId text is appended as is, after the filter and before the closing
            // calendar-query tag.
            ae.AppendString(reportFilter.GetTimezoneId());
            WriteCloseTag(ae, ak, "calendar-query");
            return ae.GetText();
        }

        /// <summary>
        /// Every matching entry overwrites the result, so the last non-C name mapped to the CalDAV
        /// URI wins. For example, a declaration named cal for that URI makes this return cal:.
        /// </summary>
        private string GetCalDavPrefix() {
            var ae = "C:";
            for (var ag = 0; ag < Namespaces.Size(); ag++) {
                XmlAttribute ak = (XmlAttribute)Namespaces.Get(ag);
                if (ak.GetValue().Equals("urn:ietf:params:xml:ns:caldav") && ak.GetName().Length > 0 &&
                    !ak.GetName().Equals("C")) {
                    ae = ((XmlAttribute)Namespaces.Get(ag)).GetName() + ":";
                }
            }

            return ae;
        }

        /// <summary>
        /// Same scan as GetCalDavPrefix, for the DAV URI and the default D:.
        /// </summary>
        protected internal override string GetDavPrefix() {
            var ae = "D:";
            for (var ag = 0; ag < Namespaces.Size(); ag++) {
                XmlAttribute ak = (XmlAttribute)Namespaces.Get(ag);
                if (ak.GetValue().Equals(DavNamespace) && ak.GetName().Length > 0 && !ak.GetName().Equals("D")) {
                    ae = ((XmlAttribute)Namespaces.Get(ag)).GetName() + ":";
                }
            }

            return ae;
        }

        /// <summary>
        /// Writes an empty element only when a bound is present. For example, start S alone gives
        /// start="S", while end E alone gives " end="E"". The leading space keeps
        /// WriteElementWithAttrs from adding another.
        /// </summary>
        private void WriteTimeRange(ByteBuffer2 ae, string ag, string ak, string al, string an) {
            if (al.Length == 0 && an.Length == 0) {
                return;
            }

            string ao = "";
            if (al.Length > 0) {
                ao = "start=\"" + al + "\"";
            }

            if (an.Length > 0) {
                ao = ao + " end=\"" + an + "\"";
            }

            WriteElementWithAttrs(ae, ag, ak, "", ao);
        }

        /// <summary>
        /// Builds a free-busy-query whose only child is a time-range from the report filter's
        /// GetOrganizer and GetStartTime values.
        /// </summary>
        private string BuildFreeBusyQueryBody() {
            ByteBuffer2 ae = new ByteBuffer2();
            var ag = GetCalDavPrefix();
            ae.AppendString(XmlDeclaration);
            ae.AppendString("\r\n<" + ag + "free-busy-query" + base.GetContentKeyAlias() + ">\r\n");
            WriteTimeRange(ae, ag, "time-range", reportFilter.GetOrganizer(), reportFilter.GetStartTime());
            WriteCloseTag(ae, ag, "free-busy-query");
            return ae.GetText();
        }

        /// <summary>
        /// Adds a D declaration for the DAV URI and a C declaration for the CalDAV URI only when no
        /// existing entry already carries that URI, under any name.
        /// </summary>
        protected internal override void EnsureDavNamespace() {
            var ae = false;
            var ag = false;
            for (var ak = 0; ak < Namespaces.Size(); ak++) {
                XmlAttribute al = (XmlAttribute)Namespaces.Get(ak);
                if (DavNamespace.Equals(al.GetValue())) {
                    ae = true;
                }

                if ("urn:ietf:params:xml:ns:caldav".Equals(al.GetValue())) {
                    ag = true;
                }
            }

            if (!ae) {
                Namespaces.Add(new XmlAttribute(DavNamespace, "D"));
            }

            if (!ag) {
                Namespaces.Add(new XmlAttribute("urn:ietf:params:xml:ns:caldav", "C"));
            }
        }

        private string BuildCalendarText() {
            return BuildCalendar(false);
        }

        /// <summary>
        /// The flag adds METHOD:REQUEST. ExportCalendar passes true; PutCalendar, through
        /// BuildCalendarText, passes false.
        /// </summary>
        private string BuildCalendar(bool ae) {
            ByteBuffer2 ag = new ByteBuffer2();
            WriteCalendarStart(ag, ae);
            WriteEvent(ag);
            WriteCalendarEnd(ag);
            return ag.GetText();
        }

        /// <summary>
        /// Also sets the request content type to text/calendar as a side effect. A null recurrence
        /// is replaced here because WriteEvent reads it without checking.
        /// </summary>
        private void WriteCalendarStart(ByteBuffer2 ae, bool ag) {
            if (recurrence == null) {
                recurrence = new AddressParts();
            }

            SetContentType("text/calendar");
            WriteValueProperty(ae, "BEGIN", "VCALENDAR");
            WriteValueProperty(ae, "PRODID", IsOaepEnabled());
            WriteValueProperty(ae, "VERSION", version);
            if (ag) {
                WriteValueProperty(ae, "METHOD", "REQUEST");
            }

            if (timeZone != null) {
                ae.AppendString(timeZone.Serialize());
            }
        }

        /// <summary>
        /// Writes the BEGIN/END block for the current kind. Kind 3 throws 222 before anything of
        /// this component is appended, although the calendar header may already sit in the buffer.
        /// </summary>
        private void WriteEvent(ByteBuffer2 ae) {
            var ag = "VEVENT";
            var ak = GetContentKeyAlias();
            switch (ak) {
                case 0:
                    ag = "VEVENT";
                    break;
                case 2:
                    ag = "VJOURNAL";
                    break;
                case 1:
                    ag = "VTODO";
                    break;
                case 3:
                    throw new CodedException(222, "You cannot Put VFREEBUSY events.");
            }

            // WritePropertyWithParams skips empty string values. PRIORITY and SEQUENCE always
            // appear because an int never formats as empty; for example, priority 0 yields
            // PRIORITY:0.
            WriteValueProperty(ae, "BEGIN", ag);
            WriteValueProperty(ae, "UID", GetUid());
            WriteValueProperty(ae, "DTSTAMP", GetDtStamp());
            WriteValueProperty(ae, "DTSTART", GetDtStart());
            WriteMultiValueProperty(ae, "ATTENDEE", IsFinished());
            WriteValueProperty(ae, "CATEGORIES", GetCategories());
            WriteValueProperty(ae, "CLASS", GetClassification());
            WriteValueProperty(ae, "COMPLETED", GetCompleted());
            WriteValueProperty(ae, "CREATED", GetCreated());
            WriteValueProperty(ae, "DESCRIPTION", GetDescription());
            WriteValueProperty(ae, "DURATION", GetDuration());
            WriteValueProperty(ae, "DUE", GetDue());
            WriteValueProperty(ae, "DTEND", GetDtEnd());
            WriteValueProperty(ae, "LAST-MODIFIED", GetLastModified());
            WriteValueProperty(ae, "LOCATION", GetLocation());
            WriteValueProperty(ae, "ORGANIZER", GetOrganizer());
            WriteIntProperty(ae, "PRIORITY", GetPagerId());
            WriteValueProperty(ae, "RDATE", recurrence.GetLine1());
            // EXDATE values and their parameters are paired by comma position, so each value can
            // carry its own parameter text.
            WriteMultiValuePropertyWithParams(ae, "EXDATE", recurrence.GetLine2(), recurrence.GetCountry());
            WriteValueProperty(ae, "EXRULE", recurrence.GetCity());
            WriteValueProperty(ae, "RECURRENCE-ID", recurrence.GetRegion());
            WriteValueProperty(ae, "RRULE", recurrence.GetPostalCode());
            WriteIntProperty(ae, "SEQUENCE", GetResponse());
            WriteValueProperty(ae, "STATUS", GetStatus());
            WriteValueProperty(ae, "SUMMARY", GetSummary());
            WriteValueProperty(ae, "TRANSP", GetTransp());
            WriteValueProperty(ae, "URL", href);
            if (alarms == null) {
                alarms = new ObjectList();
            }

            if (extraProperties == null) {
                extraProperties = new ObjectList();
            }

            // Alarms and extra properties follow the standard properties in list order. Alarms are
            // serialized whole; extra properties go through WritePropertyWithParams, so one with
            // an empty value is dropped.
            for (var al = 0; al < alarms.Size(); al++) {
                Alarm an = (Alarm)alarms.Get(al);
                ae.AppendString(an.Serialize());
            }

            for (var ao = 0; ao < extraProperties.Size(); ao++) {
                IcalProperty ap = (IcalProperty)extraProperties.Get(ao);
                WritePropertyWithParams(ae, ap.GetName(), ap.GetValue(), ap.GetParameters());
            }

            WriteValueProperty(ae, "END", ag);
        }

        private void WriteCalendarEnd(ByteBuffer2 ae) {
            WriteValueProperty(ae, "END", "VCALENDAR");
        }

        private void WriteMultiValueProperty(ByteBuffer2 ae, string ag, string ak) {
            WriteMultiValuePropertyWithParams(ae, ag, ak, "");
        }

        /// <summary>
        /// Splits values on commas and pairs each with the next comma-separated parameter entry.
        /// For example, values a,b with parameters p1 give NAME;p1:a and then NAME:b, because the
        /// parameters run out. A trailing comma produces an empty last value, which
        /// WritePropertyWithParams skips.
        /// </summary>
        private void WriteMultiValuePropertyWithParams(ByteBuffer2 ae, string ag, string ak, string al) {
            if (ak == null || ak.Length <= 0) {
                return;
            }

            var an = "";
            var ao = "";
            var ap = 0;
            var au = 0;
            do {
                ap = ak.IndexOf(",");
                // The test is > 0, not >= 0, so a value string that begins with a comma is written
                // whole as a single value.
                if (ap > 0) {
                    an = StringUtil2.Substring(ak, 0, ap);
                    ak = Substring(ak, ap + 1);
                    au = al.IndexOf(",");
                    if (au >= 0) {
                        ao = StringUtil2.Substring(al, 0, au);
                        al = Substring(al, au + 1);
                    } else {
                        ao = al;
                        al = "";
                    }
                } else {
                    an = ak;
                    ak = "";
                    ao = al;
                    al = "";
                }

                WritePropertyWithParams(ae, ag, an, ao);
            } while (ap > 0);
        }

        /// <summary>
        /// Parses a multistatus reply. An empty body only reports 701 through OnStatus; a non-empty
        /// one must have a root containing multistatus or 700 is thrown.
        /// </summary>
        private void ParseQueryResponse() {
            if (GetResponseBody().Length == 0) {
                OnStatus(ErrorCalendarEmpty, "Calendar is empty.");
                return;
            }

            XPathHelper ae = new XPathHelper();
            XmlMarkupParser ag = new XmlMarkupParser(events, new object());
            ag.SetBuildDom(true);
            ag.SetCacheContent(true);
            ag.WriteText(DecodeUtf8(GetResponseBody()));
            ag.ValidateXPath("/");
            if (ag.GetNodePrefix().IndexOf("multistatus") == -1) {
                throw new CodedException(ErrorUnrecognizedResponse, "Unrecognized response.");
            }

            // Responses are addressed 0-based through the [%i] placeholder, unlike the 1-based
            // child paths used in ParseComponent and ParseCalendar.
            for (var ak = ag.GetNodeIndex(), al = 0; al < ak; al++) {
                // Clearing per response stops fields of one response from leaking into the next.
                // The href, status, ETag and data are read after clearing because ClearEvent also
                // empties them.
                ClearEvent();
                href = ae.E(ag, "/multistatus/[%i]/href", al);
                responseStatus = ae.E(ag, "/multistatus/[%i]/propstat/status", al);
                SetEtag(ae.E(ag, "/multistatus/[%i]/propstat/prop/getetag", al));
                calendarData = ae.E(ag, "/multistatus/[%i]/propstat/prop/calendar-data", al);
                // When propstat has no status, the response-level status is used instead.
                if (responseStatus.Length == 0) {
                    responseStatus = ae.E(ag, "/multistatus/[%i]/status", al);
                }

                // With calendar data, ParseCalendar raises one result per component; without it, a
                // single result carries only the href, status and ETag.
                if (calendarData.Length > 0) {
                    ParseCalendar(calendarData, 1);
                } else {
                    RaiseResultEvent(GetTargetFilePath(), GetResponseStatus(), GetEtag(), calendarData);
                }

                Tc();
            }
        }

        /// <summary>
        /// Reads one component at path ag into the fields. Recurrence, alarms and attendees are
        /// reset first, but freeBusy is only created when null, so FREEBUSY entries accumulate
        /// across components until ClearEvent or ClearResponse.
        /// </summary>
        private void ParseComponent(XmlMarkupParser ae, string ag) {
            XPathHelper ak = new XPathHelper();
            recurrence = new AddressParts();
            alarms = new ObjectList();
            SetAttendees("");
            if (freeBusy == null) {
                freeBusy = new ObjectList();
            }

            // The kind is set to 0 before the name is checked. An unrecognised element returns
            // early, leaving kind 0 and the reset lists.
            SetEventType(0);
            ae.ValidateXPath(ag);
            string al = ae.GetNodePrefix();
            if (EqualsIgnoreCase(al, "VEVENT")) {
                SetEventType(0);
            } else {
                if (EqualsIgnoreCase(al, "VTODO")) {
                    SetEventType(1);
                } else {
                    if (EqualsIgnoreCase(al, "VJOURNAL")) {
                        SetEventType(2);
                    } else {
                        if (EqualsIgnoreCase(al, "VFREEBUSY")) {
                            SetEventType(3);
                        } else {
                            return;
                        }
                    }
                }
            }

            SetPriority(ak.k(ak.A(ae, ag, "/PRIORITY")));
            SetSequence(ak.k(ak.A(ae, ag, "/SEQUENCE")));
            SetCategories(ak.A(ae, ag, "/CATEGORIES"));
            SetCallName(ak.A(ae, ag, "/CLASS"));
            SetCompleted(ak.A(ae, ag, "/COMPLETED"));
            SetCreated(ak.A(ae, ag, "/CREATED"));
            SetDescription(ak.A(ae, ag, "/DESCRIPTION"));
            SetDuration(ak.A(ae, ag, "/DURATION"));
            SetDue(ak.A(ae, ag, "/DUE"));
            SetDtEnd(ak.A(ae, ag, "/DTEND"));
            SetLastModified(ak.A(ae, ag, "/LAST-MODIFIED"));
            SetLocation(ak.A(ae, ag, "/LOCATION"));
            SetOrganizer(ak.A(ae, ag, "/ORGANIZER"));
            recurrence.SetLine1(ak.A(ae, ag, "/RDATE"));
            recurrence.SetCity(ak.A(ae, ag, "/EXRULE"));
            recurrence.SetRegion(ak.A(ae, ag, "/RECURRENCE-ID"));
            recurrence.SetPostalCode(ak.A(ae, ag, "/RRULE"));
            SetDtStart(ak.A(ae, ag, "/DTSTART"));
            SetStatus(ak.A(ae, ag, "/STATUS"));
            SetSummary(ak.A(ae, ag, "/SUMMARY"));
            SetDtStamp(ak.A(ae, ag, "/DTSTAMP"));
            SetTransp(ak.A(ae, ag, "/TRANSP"));
            SetUid(ak.A(ae, ag, "/UID"));
            href = ak.A(ae, ag, "/URL");
            // Child paths here are 1-based, so the loop runs from 1 to the child count inclusive.
            ae.ValidateXPath(ag);
            for (var an = ae.GetNodeIndex(), ao = 1; ao <= an; ao++) {
                ae.ValidateXPath(ag + "/[" + ao + "]");
                if (ae.GetNodePrefix().Equals("VALARM")) {
                    Alarm ap = new Alarm();
                    ap.ReadFrom(ae, ag + "/[" + ao + "]");
                    alarms.Put(ap);
                } else {
                    // Each FREEBUSY child is stored as its FBTYPE attribute paired with its node
                    // text, and is also reported through RaiseHeaderEvent.
                    if (ae.GetNodePrefix().Equals("FREEBUSY")) {
                        var au = ae.GetCurrentNodeName();
                        var aw = ae.GetAttributeValueByName("FBTYPE");
                        freeBusy.Put(new NameValuePair4(aw, au));
                        RaiseHeaderEvent(aw, au);
                        Tc();
                    } else {
                        // Attendees are joined with commas; for example, a followed by b gives
                        // a,b, the format WriteEvent splits again.
                        if (ae.GetNodePrefix().Equals("ATTENDEE") && ae.GetCurrentNodeName().Length > 0) {
                            if (attendees.Length > 0) {
                                attendees += ",";
                            }

                            attendees += ae.GetCurrentNodeName();
                        } else {
                            // EXDATE children are joined with commas into Line2 in the same way.
                            if (ae.GetNodePrefix().Equals("EXDATE") && ae.GetCurrentNodeName().Length > 0) {
                                var ax = recurrence.GetLine2();
                                if (ax != null && ax.Length > 0) {
                                    ax += ",";
                                }

                                ax += ae.GetCurrentNodeName();
                                recurrence.SetLine2(ax);
                            }
                        }
                    }
                }
            }
        }

        private void ParseFreeBusyResponse(string ae) {
            ParseCalendar(ae, 0);
        }

        /// <summary>
        /// Converts the text to XML, parses it with a DOM, reads the time zone, PRODID and VERSION,
        /// then dispatches on the mode. VERSION falls back to 2.0 when empty.
        /// </summary>
        private void ParseCalendar(string ae, int ag) {
            var ak = ConvertToXml(ae);
            if (debugTrace) {
                OnChunk(0, 0L, GetUtf8Bytes(ak));
            }

            XmlMarkupParser al = new XmlMarkupParser(events, new object());
            al.SetCacheContent(true);
            al.SetBuildDom(true);
            al.WriteText(ak);
            timeZone.Parse(al);
            XPathHelper an = new XPathHelper();
            serverProductId = an.c(al, "/VCALENDAR/PRODID");
            version = an.c(al, "/VCALENDAR/VERSION");
            if (version.Length == 0) {
                version = "2.0";
            }

            // Mode 0 picks the first of VEVENT, VTODO, VJOURNAL or VFREEBUSY present, in that
            // order. If none is present, only the header data is read.
            if (ag == 0) {
                SetEventType(0);
                var ao = "";
                if (al.HasXPathMatch("/VCALENDAR/VEVENT")) {
                    ao = "/VCALENDAR/VEVENT";
                } else {
                    if (al.HasXPathMatch("/VCALENDAR/VTODO")) {
                        ao = "/VCALENDAR/VTODO";
                    } else {
                        if (al.HasXPathMatch("/VCALENDAR/VJOURNAL")) {
                            ao = "/VCALENDAR/VJOURNAL";
                        } else {
                            if (al.HasXPathMatch("/VCALENDAR/VFREEBUSY")) {
                                ao = "/VCALENDAR/VFREEBUSY";
                            } else {
                                return;
                            }
                        }
                    }
                }

                ParseComponent(al, ao);
            } else {
                // Mode 1 fixes the status, ETag, data and URL before the loop. UpdateEtag empties
                // etag when the headers carry none, so the earlier value is kept as a fallback.
                // For example, a multistatus getetag of x with no ETag header still reports x.
                if (ag == 1) {
                    var ap = GetEtag();
                    UpdateEtag();
                    var au = GetResponseStatus().Length > 0 ? GetResponseStatus() : GetStatusLine();
                    var aw = GetEtag().Length > 0 ? GetEtag() : ap;
                    var ax = calendarData;
                    // The URL is captured before the loop because ParseComponent overwrites href
                    // with each component's URL property. A component without one falls back to
                    // this value.
                    var be = href.Length > 0 ? href : GetUrl();
                    al.ValidateXPath("/VCALENDAR");
                    for (int bg = al.GetNodeIndex(), bk = 1; bk <= bg; bk++) {
                        var bl = "/VCALENDAR/[" + bk + "]";
                        al.ValidateXPath(bl);
                        var bn = al.GetNodePrefix();
                        if (EqualsIgnoreCase(bn, "VEVENT") || EqualsIgnoreCase(bn, "VTODO") || EqualsIgnoreCase(bn, "VJOURNAL") || EqualsIgnoreCase(bn, "VFREEBUSY")) {
                            if (debugTrace) {
                                ax = al.GetOpenTagText();
                            }

                            ParseComponent(al, bl);
                            RaiseResultEvent(href.Length > 0 ? href : be, au, aw, ax);
                            Tc();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns iCalendar text into XML. Line endings are first normalised to CRLF; then each
        /// BEGIN field opens an element, each END field closes one, and every other field becomes
        /// an element whose name and parameters come from the text split on semicolons.
        /// </summary>
        private string ConvertToXml(string ae) {
            ByteBuffer2 ag = new ByteBuffer2();
            ObjectList ak = new ObjectList();
            TextBuilder al = new TextBuilder();
            for (var an = 0; an < ae.Length; an++) {
                // A lone LF gets a CR before it and a lone CR gets an LF after it. For example,
                // A\nB becomes A\r\nB. An LF at index 0 is left as it is.
                if (an > 0 && ae[an] == '\n' && ae[an - 1] != '\r') {
                    al.Append('\r');
                }

                al.Append(ae[an]);
                if (ae[an] == '\r') {
                    if (an == ae.Length - 1 || ae[an + 1] != '\n') {
                        al.Append('\n');
                    }
                }
            }

            HeaderParser.ParseInto(ak, al.ToString());
            for (var ao = 0; ao < ak.Size(); ao++) {
                HeaderField ap = (HeaderField)ak.Get(ao);
                if (ap.g("BEGIN")) {
                    ag.AppendString("<" + ap.y() + ">\r\n");
                } else {
                    if (ap.g("END")) {
                        ag.AppendString("</" + ap.y() + ">\r\n");
                    } else {
                        // The first semicolon token becomes the element name and the rest follow
                        // as space-separated attribute text inside the start tag.
                        var au = new DelimitedTokenizer(ap.H(), ";");
                        var aw = au.F();
                        var ax = "";
                        while (au.j()) {
                            ax = ax + " " + au.F();
                        }

                        ag.AppendString("<" + aw + ax + ">");
                        // Folded continuation lines are joined by removing CRLF followed by a
                        // space, then the value is XML-escaped. For example, ab\r\n cd becomes
                        // abcd.
                        ag.AppendString(EscapeXml(ap.y().Replace("\r\n ", "")));
                        ag.AppendString("</" + aw + ">\r\n");
                    }
                }
            }

            return ag.GetText();
        }

        /// <summary>
        /// Looks up an ETag entry in requestHeaders. When there is none, etag is emptied rather
        /// than left at its previous value.
        /// </summary>
        private void UpdateEtag() {
            HeaderField ae = HeaderParser.FindHeader(requestHeaders, "ETag");
            if (ae == null) {
                SetEtag("");
                return;
            }

            SetEtag(ae.y());
        }

        /// <summary>
        /// Stores the text and the current lists and objects as returned by the CopyOf and
        /// FromObject helpers. Empty or null text clears the snapshot instead.
        /// </summary>
        private void SaveSnapshot(string ae) {
            if (ae == null || ae.Length == 0) {
                ClearSnapshot();
                return;
            }

            rawCalendar = ae;
            savedAlarms = new ObjectList();
            savedFreeBusy = new ObjectList();
            savedExtraProperties = new ObjectList();
            for (var ag = 0; alarms != null && ag < alarms.Size(); ag++) {
                savedAlarms.Put(Alarm.CopyOf(alarms.Get(ag)));
            }

            for (var ak = 0; freeBusy != null && ak < freeBusy.Size(); ak++) {
                savedFreeBusy.Put(NameValuePair4.FromObject(freeBusy.Get(ak)));
            }

            for (var al = 0; extraProperties != null && al < extraProperties.Size(); al++) {
                savedExtraProperties.Put(IcalProperty.CopyOf(extraProperties.Get(al)));
            }

            savedTimeZone = VTimeZoneData.FromObject(timeZone);
            savedRecurrence = AddressParts.FromObject(recurrence);
        }

        private void ClearSnapshot() {
            rawCalendar = "";
            savedAlarms = null;
            savedFreeBusy = null;
            savedExtraProperties = null;
            savedTimeZone = null;
            savedRecurrence = null;
        }

        /// <summary>
        /// The snapshot counts as valid only when rawCalendar is non-empty and alarms, free/busy
        /// entries, extra properties, time zone and recurrence all still equal their saved
        /// versions, compared in order. Any mismatch, or an empty snapshot, clears everything
        /// before returning false.
        /// </summary>
        private bool IsSnapshotValid() {
            if (rawCalendar != null && rawCalendar.Length > 0) {
                ObjectList ae = alarms;
                ObjectList ag = savedAlarms;
                if (ae == null) {
                    ae = new ObjectList();
                }

                if (ag == null) {
                    ag = new ObjectList();
                }

                if (ae.Size() != ag.Size()) {
                    ClearSnapshot();
                    return false;
                }

                for (var ak = 0; ak < ae.Size(); ak++) {
                    if (!Alarm.AreEqual(ae.Get(ak), ag.Get(ak))) {
                        ClearSnapshot();
                        return false;
                    }
                }

                ae = freeBusy;
                ag = savedFreeBusy;
                if (ae == null) {
                    ae = new ObjectList();
                }

                if (ag == null) {
                    ag = new ObjectList();
                }

                if (ae.Size() != ag.Size()) {
                    ClearSnapshot();
                    return false;
                }

                for (var al = 0; al < ae.Size(); al++) {
                    if (!NameValuePair4.AreEqual(ae.Get(al), ag.Get(al))) {
                        ClearSnapshot();
                        return false;
                    }
                }

                ae = extraProperties;
                ag = savedExtraProperties;
                if (ae == null) {
                    ae = new ObjectList();
                }

                if (ag == null) {
                    ag = new ObjectList();
                }

                if (ae.Size() != ag.Size()) {
                    ClearSnapshot();
                    return false;
                }

                for (var an = 0; an < ae.Size(); an++) {
                    if (!IcalProperty.AreEqual(ae.Get(an), ag.Get(an))) {
                        ClearSnapshot();
                        return false;
                    }
                }

                if (!VTimeZoneData.AreEqual(timeZone, savedTimeZone)) {
                    ClearSnapshot();
                    return false;
                }

                if (!AddressParts.AreEqual(recurrence, savedRecurrence)) {
                    ClearSnapshot();
                    return false;
                }

                return true;
            }

            ClearSnapshot();
            return false;
        }

        /// <summary>
        /// Replaces the five XML-special characters with entities; for example, a&lt;b&amp;c
        /// becomes a&amp;lt;b&amp;amp;c.
        /// </summary>
        private string EscapeXml(string ae) {
            TextBuilder ag = new TextBuilder();
            {
                char ak;
                int al = 0;
                for (; al < ae.Length; al++) {
                    ak = ae[al];
                    switch (ak) {
                        case '<':
                            ag.Append("&lt;");
                            continue;
                        case '>':
                            ag.Append("&gt;");
                            continue;
                        case '\'':
                            ag.Append("&apos;");
                            continue;
                        case '"':
                            ag.Append("&quot;");
                            continue;
                        case '&':
                            ag.Append("&amp;");
                            continue;
                    }

                    ag.Append(ak);
                }
            }
            return ag.ToString();
        }

        internal static void WriteOpenTag(ByteBuffer2 ae, string ag, string ak) {
            WriteOpenTagWithAttrs(ae, ag, ak, "");
        }

        /// <summary>
        /// Attribute text that does not start with a space gets one inserted, so callers may pass
        /// either form.
        /// </summary>
        internal static void WriteOpenTagWithAttrs(ByteBuffer2 ae, string ag, string ak, string al) {
            ae.AppendString("<" + ag + ak);
            if (al.Length > 0) {
                if (al[0] != ' ') {
                    ae.AppendChar(' ');
                }

                ae.AppendString(al);
            }

            ae.AppendString(">\r\n");
        }

        internal static void WriteCloseTag(ByteBuffer2 ae, string ag, string ak) {
            ae.AppendString("</" + ag + ak + ">\r\n");
        }

        internal static void WriteIntElement(ByteBuffer2 ae, string ag, string ak, int al) {
            WriteIntElementWithAttrs(ae, ag, ak, al, "");
        }

        internal static void WriteIntElementWithAttrs(ByteBuffer2 ae, string ag, string ak, int al, string an) {
            WriteElementWithAttrs(ae, ag, ak, al + "", an);
        }

        internal static void WriteTextElement(ByteBuffer2 ae, string ag, string ak, string al) {
            WriteElementWithAttrs(ae, ag, ak, al, "");
        }

        /// <summary>
        /// The prefix ag must include its colon. Empty content yields a self-closing tag; for
        /// example, ("C:", "max-instances", "5", "") gives
        /// &lt;C:max-instances&gt;5&lt;/C:max-instances&gt;, while empty content gives
        /// &lt;C:max-instances/&gt;.
        /// </summary>
        internal static void WriteElementWithAttrs(ByteBuffer2 ae, string ag, string ak, string al, string an) {
            ae.AppendString("<" + ag + ak);
            if (an.Length > 0) {
                if (an[0] != ' ') {
                    ae.AppendChar(' ');
                }

                ae.AppendString(an);
            }

            if (al == null || al.Length == 0) {
                ae.AppendString("/>\r\n");
                return;
            }

            ae.AppendString(">" + al + "</" + ag + ak + ">\r\n");
        }

        internal static void WriteIntProperty(ByteBuffer2 ae, string ag, int ak) {
            WriteIntPropertyWithParams(ae, ag, ak, "");
        }

        internal static void WriteValueProperty(ByteBuffer2 ae, string ag, string ak) {
            WritePropertyWithParams(ae, ag, ak, "");
        }

        internal static void WriteIntPropertyWithParams(ByteBuffer2 ae, string ag, int ak, string al) {
            WritePropertyWithParams(ae, ag, ak + "", al);
        }

        /// <summary>
        /// Writes NAME[;PARAMS]:VALUE followed by CRLF, and nothing when the value is null or
        /// empty. For example, ("DTSTART", "V", "TZID=Z") gives DTSTART;TZID=Z:V. The parameter
        /// text must not be null.
        /// </summary>
        internal static void WritePropertyWithParams(ByteBuffer2 ae, string ag, string ak, string al) {
            if (ak != null && ak.Length > 0) {
                ae.AppendString(ag);
                if (al.Length > 0) {
                    ae.AppendString(";" + al);
                }

                ae.AppendString(":" + ak + "\r\n");
            }
        }

        /// <summary>
        /// Handles named configuration entries. When N() holds, most entries return the current
        /// value; otherwise they assign the field from O() or y() and return an empty string.
        /// Unknown names go to the base.
        /// </summary>
        protected internal override string GetContentText(ConfigReader ae) {
            if (ae.Xz("FullRequest")) {
                // Concatenates the decoded request bytes with the decoded output of
                // transferLog.F().
                return DecodeUtf8(base.requestBytes) + DecodeUtf8(base.transferLog.F());
            }

            if (ae.Xz("FullResponse")) {
                return GetStatusLine() + "\r\n" + GetResponseHeaders() + "\r\n" + DecodeUtf8(GetResponseBody());
            }

            if (ae.Xz("Version")) {
                if (ae.N()) {
                    return version;
                }

                version = ae.O();
                return "";
            }

            if (ae.Xz("ServerVersion")) {
                if (ae.N()) {
                    return serverVersion;
                }

                serverVersion = ae.O();
                return "";
            }

            if (ae.Xz("ProductId")) {
                if (ae.N()) {
                    return productId;
                }

                productId = ae.O();
                return "";
            }

            if (ae.Xz("ServerProductId")) {
                if (ae.N()) {
                    return serverProductId;
                }

                serverProductId = ae.O();
                return "";
            }

            if (ae.Xz("DebugTrace")) {
                if (ae.N()) {
                    return !debugTrace ? "False" : "True";
                }

                debugTrace = ae.y();
                return "";
            }

            if (ae.Xz("AuthScheme")) {
                if (ae.N()) {
                    return "" + GetAuthScheme();
                }

                SetAuthScheme(ae.t());
                return "";
            }

            if (ae.Xz("ExpandRecurringEvents")) {
                if (ae.N()) {
                    return !expandRecurringEvents ? "False" : "True";
                }

                expandRecurringEvents = ae.y();
                return "";
            }

            // StartCalendar, BuildEvent and EndCalendar must run in that order. StartCalendar
            // resets the builder and writes the header, each BuildEvent appends the current fields
            // as one component, and EndCalendar closes the calendar and returns the whole text.
            if (ae.Xz("StartCalendar")) {
                if (ae.N()) {
                    calendarBuilder.Reset();
                    WriteCalendarStart(calendarBuilder, false);
                }

                return "";
            }

            if (ae.Xz("BuildEvent")) {
                if (ae.N()) {
                    WriteEvent(calendarBuilder);
                }

                return "";
            }

            // EndCalendar skips this branch. RecurrenceExceptionDatesAttrs reads or writes the
            // EXDATE parameter string, and every other name goes to the base.
            if (!ae.Xz("EndCalendar")) {
                if (ae.Xz("RecurrenceExceptionDatesAttrs")) {
                    if (ae.N()) {
                        return recurrence.GetCountry();
                    }

                    recurrence.SetCountry(ae.O());
                    return "";
                }

                return base.GetContentText(ae);
            }

            // The builder is not reset here; only StartCalendar and Reset reset it.
            if (!ae.N()) {
                return "";
            }

            WriteCalendarEnd(calendarBuilder);
            return calendarBuilder.GetText();
        }
    }
}
