/*
 * Runs a producer on a background thread and hands what it produces to consumers through a bounded
 * queue. Create picks one of three sources (a command string, an MIRORELOperation or an
 * XmlEventHandler) and clones the owner's FeedContext with this object as its event sink. The
 * first consumer call that finds the queue empty starts ThreadProc; the producer's events then
 * arrive in OnEvent and are queued by Enqueue, while consumers pull them with TakeEntries or
 * PeekEntry. Errors travel through the same queue as entries, so a consumer meets them in order.
 * Shared fields are read and written around waits and pulses on state.Payload, and state.Attempts
 * holds the status: 0 before start, 1 running, 2 stop requested, 3 finished.
 */
using System.Collections;
using System.Threading;

using MelmeTro;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    /// <summary>
    /// Implements IEventSink because CloneContext passes this object to the cloned context, which
    /// then reports each produced entry to OnEvent.
    /// </summary>
    internal sealed class BatchWorker : IEventSink
    {
        /// <summary>
        /// Created lazily by WaitForData on the first empty read, and set back to null when
        /// HandleError gives up waiting and aborts it.
        /// </summary>
        private Thread workerThread;
        /// <summary>
        /// Set by HandleError; OnEvent rethrows it to unwind the producer, and ThreadProc checks
        /// against it so that this error is not queued a second time.
        /// </summary>
        private MIRORELException lastError;
        private FeedContext context;
        private MIRORELOperation operation;
        /// <summary>
        /// Selects the source: 0 runs state.Label as a command, 1 runs operation, 2 attaches
        /// state.Source; ThreadProc and CreateItem branch on it.
        /// </summary>
        private int sourceKind;
        /// <summary>
        /// Queue size at which Enqueue stops adding entries freely; it must stay above zero, which
        /// SetCapacity enforces.
        /// </summary>
        private int capacity;
        /// <summary>
        /// Policy when the queue is full: 0 leaves the new entry out, 1 makes the producer wait for
        /// room. SetConcurrency only accepts these two values.
        /// </summary>
        private int concurrency;
        /// <summary>
        /// Allowed idle time in milliseconds between consumer reads; zero or less turns the check
        /// in CheckTimeout off.
        /// </summary>
        private int timeoutMillis;
        /// <summary>
        /// Holds the queue (Pending), the object every wait and pulse uses (Payload), the status
        /// (Attempts), the time of the last consumer read (Timestamp), the source, the input item,
        /// the extra sink (Filter) and the status observer (Log).
        /// </summary>
        private DirectoryListingReader.RequestState state;

        private BatchWorker(FeedContext2 owner, string command, MIRORELItem input)
        {
            this.state = new DirectoryListingReader.RequestState();
            // The initial queue size of 5000 matches the default capacity set below.
            this.state.Pending = new Queue(5000);
            this.workerThread = null;
            this.state.Payload = new object();
            this.state.Attempts = 0;
            this.lastError = null;
            this.state.Timestamp = 0L;
            this.context = null;
            this.state.Label = null;
            this.operation = null;
            this.state.Source = null;
            this.state.Item = null;
            this.sourceKind = 0;
            this.capacity = 5000;
            this.concurrency = 1;
            this.timeoutMillis = 120000;
            this.state.Filter = null;
            this.state.Log = null;
            // Passing this as the sink is what routes the producer's output back into OnEvent; the
            // clone keeps the worker's run apart from the owner's own context.
            this.context = CloneContext(owner.GetConnection(), this);
            this.sourceKind = 0;
            this.state.Label = command;
            this.state.Item = input;
        }

        private BatchWorker(FeedContext2 owner, MIRORELOperation source, MIRORELItem input)
        {
            this.state = new DirectoryListingReader.RequestState();
            this.state.Pending = new Queue(5000);
            this.workerThread = null;
            this.state.Payload = new object();
            this.state.Attempts = 0;
            this.lastError = null;
            this.state.Timestamp = 0L;
            this.context = null;
            this.state.Label = null;
            this.operation = null;
            this.state.Source = null;
            this.state.Item = null;
            this.sourceKind = 0;
            this.capacity = 5000;
            this.concurrency = 1;
            this.timeoutMillis = 120000;
            this.state.Filter = null;
            this.state.Log = null;
            this.context = CloneContext(owner.GetConnection(), this);
            // Kind 1 makes ThreadProc call RunOperation with the stored operation.
            this.sourceKind = 1;
            this.operation = source;
            this.state.Item = input;
        }

        private BatchWorker(FeedContext2 owner, XmlEventHandler source, MIRORELItem input)
        {
            this.state = new DirectoryListingReader.RequestState();
            this.state.Pending = new Queue(5000);
            this.workerThread = null;
            this.state.Payload = new object();
            this.state.Attempts = 0;
            this.lastError = null;
            this.state.Timestamp = 0L;
            this.context = null;
            this.state.Label = null;
            this.operation = null;
            this.state.Source = null;
            this.state.Item = null;
            this.sourceKind = 0;
            this.capacity = 5000;
            this.concurrency = 1;
            this.timeoutMillis = 120000;
            this.state.Filter = null;
            this.state.Log = null;
            this.context = CloneContext(owner.GetConnection(), this);
            // Kind 2 makes ThreadProc attach the handler to the cloned context rather than run a
            // command.
            this.sourceKind = 2;
            this.state.Source = source;
            this.state.Item = input;
        }

        private void ApplyProperties(JavaHashtable properties)
        {
            // Copies the given settings onto the cloned context, so they affect only this worker's
            // run and not the owner's.
            if (properties != null)
                ConnectionSession.FillFromDictionary(this.context, properties);
        }

        private void SetEventSink(IEventSink sink)
        {
            // This sink sees every event before it is queued; see OnEvent.
            this.state.Filter = sink;
        }

        public int GetCapacity()
        {
            int result;
            object lockObject;
            // Each accessor brackets its read or write with calls on state.Payload, the same
            // object the worker thread and the consumer use to wait and pulse.
            QueryParser3.Release<object>(lockObject = this.state.Payload, 1010, 982);
            try
            {
                result = this.capacity;
            }
            finally
            {
                QueryParser3.Release<object>(lockObject, 871, 834);
            }
            return result;
        }

        public void SetCapacity(int size)
        {
            if (size <= 0)
                throw new MIRORELException(ResponseParser.DecodeStringFromTable(4, 851936053, 'G'), MelmeTro.core.ConnectionOption.DecodeString(15, 1116044240, 5));
            if (this.capacity == size)
                return;
            object lockObject;
            QueryParser3.Release<object>(lockObject = this.state.Payload, 859, 895);
            try
            {
                this.capacity = size;
                // Waking waiters lets a producer that is blocked in Enqueue on a full queue
                // recheck against the new limit at once.
                NetworkHelper.PulseAll(this.state.Payload);
            }
            finally
            {
                QueryParser3.Release<object>(lockObject, 456, 493);
            }
        }

        public int GetConcurrency()
        {
            int result;
            object lockObject;
            QueryParser3.Release<object>(lockObject = this.state.Payload, 187, 159);
            try
            {
                result = this.concurrency;
            }
            finally
            {
                QueryParser3.Release<object>(lockObject, 444, 409);
            }
            return result;
        }

        public void SetConcurrency(int mode)
        {
            // Only 0 (skip the entry when full) and 1 (wait for room) are accepted, which keeps
            // the default branch in Enqueue from being reached through this setter.
            if (mode != 0 && mode != 1)
                throw new MIRORELException(ResponseParser.DecodeStringFromTable(2, 851936051, '\u0019'), TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.ThreadPoolJobExecutor.ThreadHelpers), 0, 1094186464));
            if (this.concurrency == mode)
                return;
            object lockObject;
            QueryParser3.Release<object>(lockObject = this.state.Payload, 241, 213);
            try
            {
                this.concurrency = mode;
                NetworkHelper.PulseAll(this.state.Payload);
            }
            finally
            {
                QueryParser3.Release<object>(lockObject, 550, 515);
            }
        }

        public int GetTimeoutSeconds()
        {
            int result;
            object lockObject;
            QueryParser3.Release<object>(lockObject = this.state.Payload, 743, 707);
            try
            {
                // Integer division truncates, so 120000 ms reads as 120 and a value of 1500 ms
                // would read as 1.
                result = this.timeoutMillis / 1000;
            }
            finally
            {
                QueryParser3.Release<object>(lockObject, 951, 914);
            }
            return result;
        }

        public void SetTimeoutSeconds(int seconds)
        {
            // No range check: zero or a negative value turns the idle timeout off, because
            // CheckTimeout and TouchTimestamp only act while timeoutMillis is above zero.
            if (this.timeoutMillis == seconds * 1000)
                return;
            object lockObject;
            QueryParser3.Release<object>(lockObject = this.state.Payload, 985, 1021);
            try
            {
                this.timeoutMillis = seconds * 1000;
            }
            finally
            {
                QueryParser3.Release<object>(lockObject, 815, 778);
            }
        }

        public bool IsQueueEmpty()
        {
            // True only when the producer has finished (status 3) and every queued item has been
            // consumed; a running producer with an empty queue gives false.
            if (this.state.Attempts != 3)
                return false;
            return NestedJoinNormalizer2.CountItems<Queue>(this.state.Pending, 953, 928) <= 0;
        }

        public void SetObserver(IPositionSetter observer)
        {
            // The observer is told each new status through SetPosition inside SetStatus.
            this.state.Log = observer;
        }

        public MIRORELItem CreateItem()
        {
            ConfigNode entry = this.context.CreateEntry();
            // Builds a status entry: the current status, two flags (status 1 and exhausted),
            // timeout, concurrency, capacity, last read time and queue length, then a field that
            // describes the source.
            entry.AppendValue(MelmeTro.core.ConnectionOption.DecodeString(3, 1116044232, 7), SubExpressionWrapper.ToText<object>(this.state.Attempts, 'ʜ', 735));
            entry.AppendValue(MelmeTro.core.ConnectionOption.DecodeString(14, 1116044276, 3), this.state.Attempts == 1 ? nsoftware.IPWorks.ECertMgr.Ⴍ(6, 7, 675263337) : MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'ç', 278968234));
            entry.AppendValue(ReturnValueCommand.DecodeTableEntry(1079498087, 0, 7, 6L), this.IsQueueEmpty() ? nsoftware.IPWorks.ECertMgr.Ⴍ(9, 6, 675263336) : MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'è', 278968236));
            entry.AppendValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(MySQL.Core.MySqlPacket), 6, 1094167097), SubExpressionWrapper.ToText<object>(this.timeoutMillis, '©', 234));
            entry.AppendValue(ResponseParser.DecodeStringAlternate(2, 333537664, '\u007F'), SubExpressionWrapper.ToText<object>(this.concurrency, '=', 126));
            entry.AppendValue(DaemonDataSourceFactory.ResolveName('\u0099', 4, 1485113903, typeof(MelmeTro.core.ProviderCheckCache)), SubExpressionWrapper.ToText<object>(this.capacity, 'ĕ', 342));
            entry.AppendValue(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 6, 675269251), SubExpressionWrapper.ToText<object>(this.state.Timestamp, 'ʛ', 728));
            entry.AppendValue(nsoftware.IPWorks.ECertMgr.Ⴍ(7, 4, 675269296), SubExpressionWrapper.ToText<object>(NestedJoinNormalizer2.CountItems<Queue>(this.state.Pending, 326, 351), '\'', 100));
            if (this.sourceKind == 0)
                entry.AppendValue(ReturnValueCommand.DecodeTableEntry(1079499685, 19, 0, 15L), this.state.Label);
            else if (this.sourceKind == 1)
                entry.AppendValue(ReturnValueCommand.DecodeTableEntry(1079499685, 27, 0, 11L), ObjectHelper.ToText<object>(this.operation, 313, 'Ď'));
            else if (this.sourceKind == 2)
                entry.AppendValue(ReturnValueCommand.DecodeTableEntry(1079499687, 16, 2, 6L), ResponseParser.DecodeStringAlternate(3, 333537712, 'Ä'));
            else
                entry.AppendValue(ReturnValueCommand.DecodeTableEntry(1079499681, 11, 4, 0L), string.Concat((object)MelmeTro.core.ConnectionOption.DecodeString(1, 1116044285, 6), (object)this.sourceKind));
            return new VectorMirorelItem(entry);
        }

        public bool HasPending(int timeout)
        {
            // Runs the idle check first, so a consumer that returns after the timeout gets an
            // exception here and not a false result.
            this.CheckTimeout();
            // A positive timeout waits up to that many milliseconds, 0 only starts the producer if
            // needed, and a negative value waits until data arrives or the producer finishes.
            this.WaitForData(timeout);
            return NestedJoinNormalizer2.CountItems<Queue>(this.state.Pending, 547, 570) > 0;
        }

        public MIRORELItem CreateWrapper()
        {
            ConfigNode[] entries = new ConfigNode[1];
            // Removes exactly one entry; if the next queued item is an error, TakeEntries throws
            // it instead.
            this.TakeEntries(entries, 0, 1);
            VectorMirorelItem item = new VectorMirorelItem(entries[0]);
            item.SetDirty(true);
            return item;
        }

        public MIRORELItem Run()
        {
            // PeekEntry reads the head of the queue without removing it, unlike CreateWrapper,
            // which takes the entry out.
            VectorMirorelItem item = new VectorMirorelItem(this.PeekEntry());
            item.SetDirty(true);
            return item;
        }

        public void Run(MIRORELContext feed)
        {
            this.Execute(feed, 1);
        }

        /// <summary>
        /// Moves up to count queued entries into the feed's connection and returns how many were
        /// applied; a negative count means everything queued at the time of the call.
        /// </summary>
        public int Execute(MIRORELContext feed, int count)
        {
            if (count == 0)
                return 0;
            if (feed == null)
                throw new MIRORELException(ResponseParser.DecodeStringFromTable(5, 851936052, ','), nsoftware.IPWorks.ECertMgr.Ⴍ(count, 3, 675269284));
            // Blocks until at least one item is queued or the producer finishes, so the count
            // taken below reflects real data.
            this.WaitForData(-1);
            FeedContext target = ((FeedContext2)(object)feed).GetConnection();
            count = count < 0 ? NestedJoinNormalizer2.CountItems<Queue>(this.state.Pending, 315, 290) : count;
            // Example: count -1 with 7 items queued gives an array of 7; with the producer
            // finished and the queue empty, the queued count is 0, this line turns it into 1, and
            // TakeEntries then throws because nothing is queued.
            count = count <= 0 ? 1 : count;
            ConfigNode[] entries = new ConfigNode[count];
            int taken = this.TakeEntries(entries, 0, entries.Length);
            // With this known code each entry is copied into a node taken from the target's
            // PopOperation before it is applied; otherwise the queued node itself is applied.
            if (SessionHelper.IsKnownCode(41))
            {
                for (int index = 0; index < taken; index++)
                {
                    ConfigNode settings = target.PopOperation();
                    settings.CopyFrom(entries[index], false);
                    target.ApplySettings(settings);
                }
            }
            else
            {
                for (int index = 0; index < taken; index++)
                    target.ApplySettings(entries[index]);
            }
            return taken;
        }

        /// <summary>
        /// Only acts while the producer is running (status 1); at any other status the error is
        /// ignored.
        /// </summary>
        public void HandleError(MIRORELException error)
        {
            if (this.state.Attempts != 1)
                return;
            this.SetError(error);
            // Status 2 makes OnEvent throw lastError at the producer's next event and lets a
            // producer that is waiting in Enqueue add its item and return.
            this.SetStatus(2);
            object lockObject;
            QueryParser3.Release<object>(lockObject = this.state.Payload, 492, 456);
            try
            {
                long started = TimeHelper.GetUnixTimeMilliseconds();
                // Waits in 20 ms slices for ThreadProc to reach status 3. After 2000 ms the thread
                // is aborted and the status is forced to 3 so that consumers stop waiting.
                while (this.state.Attempts != 3)
                {
                    NetworkHelper.Wait(this.state.Payload, 20);
                    if (TimeHelper.GetUnixTimeMilliseconds() - started > 2000L)
                    {
                        ExpressionParser.AbortThread<Thread>(this.workerThread, 839, 894);
                        this.workerThread = null;
                        this.SetStatus(3);
                        break;
                    }
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// Called by the cloned context for each produced entry; the entry is passed to the extra
        /// sink first, then queued.
        /// </summary>
        public void OnEvent(FeedContext feed, ConfigNode entry)
        {
            if (this.state.Filter != null)
                this.state.Filter.OnEvent(feed, entry);
            object item;
            // Without a read-only result state the entry gets a deep copy, so later changes by the
            // producer cannot reach queued data.
            if (feed.ResultState == null || !feed.ResultState.ReadOnly)
            {
                item = ConfigNode.DeepCopy(entry, false);
            }
            else if (SessionHelper.IsKnownCode(40))
            {
                // With known code 40 a shallow copy is queued and the named values are then
                // cleared from the original entry.
                item = ConfigNode.ShallowCopy(entry, false);
                entry.ClearValues(ResponseParser.DecodeStringFromTable(5, 851956685, '\u0088'));
            }
            else
            {
                // Otherwise the producer's own node is queued with no copy.
                item = entry;
            }
            this.Enqueue(item);
            // When a stop has been requested, throwing here ends the producer's run right after
            // this entry; if HandleError stored no error, a new RetryException is used.
            if (this.state.Attempts == 2)
            {
                if (this.lastError == null)
                    this.lastError = new RetryException(null);
                throw this.lastError;
            }
        }

        private void TouchTimestamp()
        {
            object lockObject;
            QueryParser3.Release<object>(lockObject = this.state.Payload, 932, 896);
            try
            {
                // Storing 0 when the timeout is off makes CheckTimeout skip the comparison,
                // because it requires a positive timestamp.
                this.state.Timestamp = this.timeoutMillis > 0 ? TimeHelper.GetUnixTimeMilliseconds() : 0L;
            }
            finally
            {
                QueryParser3.Release<object>(lockObject, 704, 741);
            }
        }

        private void CheckTimeout()
        {
            // Example: with timeoutMillis 120000 and the last read at T ms, a call at T+120001
            // throws. Enqueue also calls this check, so a consumer that stops reading also ends
            // the producer.
            if (this.state.Timestamp > 0L && this.timeoutMillis > 0 && TimeHelper.GetUnixTimeMilliseconds() - this.state.Timestamp > this.timeoutMillis)
                throw new MIRORELException(ResponseParser.DecodeStringFromTable(0, 851936049, 'ç'), TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.prod), 3, 1094166361));
        }

        /// <summary>
        /// Copies queued entries into entries from offset and returns how many it copied; a queued
        /// error stops the copy and is thrown after the lock is left.
        /// </summary>
        private int TakeEntries(ConfigNode[] entries, int offset, int count)
        {
            if (entries == null || entries.Length <= 0 || count <= 0)
                return 0;
            // Clamps count to the room left in the array: length 10, offset 8 and count 5 give
            // count 2.
            if (offset + count > entries.Length)
                count = entries.Length - offset;
            if (count <= 0)
                return 0;
            this.CheckTimeout();
            this.WaitForData(-1);
            int taken = 0;
            MIRORELException error = null;
            object lockObject;
            QueryParser3.Release<object>(lockObject = this.state.Payload, 335, 363);
            try
            {
                // Reached after WaitForData(-1) only when the producer finished with nothing
                // queued; that case is reported as an exception, not as zero.
                if (NestedJoinNormalizer2.CountItems<Queue>(this.state.Pending, 719, 726) <= 0)
                    throw new MIRORELException(ResponseParser.DecodeStringFromTable(5, 851936052, '\u0097'), ResponseParser.DecodeStringAlternate(4, 333537721, '\u0097'));
                while (true)
                {
                    object next = MelmeTro.Formatters.mathround.PeekQueueItem<Queue>(this.state.Pending, 849, 825);
                    // A non-entry item found after entries have been taken ends the loop before it
                    // reaches DrainQueue, so the entries are returned now and the error is met on
                    // the next call.
                    if (!(next is ConfigNode) && taken != 0)
                        break;
                    if (next is ConfigNode)
                        entries[offset + taken++] = (ConfigNode)next;
                    else if (next is MIRORELException)
                        error = (MIRORELException)next;
                    else
                        error = new MIRORELException(ResponseParser.DecodeStringFromTable(4, 851936053, 'I'), MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(StringResolver.DecodeString(15L, null, 994172663, 3), next, 'Χ', 1013));
                    PacketChannel.DrainQueue<Queue>(this.state.Pending, 521, 612);
                    // The loop ends when the queue runs out, when count entries have been taken,
                    // or when an error was recorded.
                    if (NestedJoinNormalizer2.CountItems<Queue>(this.state.Pending, 512, 537) <= 0 || count <= taken || error != null)
                        break;
                }
                // Each successful read resets the idle timer and wakes a producer that may be
                // waiting for room in the queue.
                this.TouchTimestamp();
                NetworkHelper.PulseAll(this.state.Payload);
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            if (error != null)
                throw error;
            return taken;
        }

        private ConfigNode PeekEntry()
        {
            this.CheckTimeout();
            this.WaitForData(-1);
            object next = null;
            object lockObject;
            QueryParser3.Release<object>(lockObject = this.state.Payload, 406, 434);
            try
            {
                if (NestedJoinNormalizer2.CountItems<Queue>(this.state.Pending, 512, 537) <= 0)
                    throw new MIRORELException(ResponseParser.DecodeStringFromTable(7, 851936054, '5'), ResponseParser.DecodeStringAlternate(3, 333537726, 'Â'));
                next = MelmeTro.Formatters.mathround.PeekQueueItem<Queue>(this.state.Pending, 895, 791);
                this.TouchTimestamp();
                NetworkHelper.PulseAll(this.state.Payload);
            }
            finally
            {
                QueryParser3.Release<object>(lockObject, 567, 530);
            }
            // A null head cannot pass as an entry, so it raises its own exception.
            if (next == null)
                throw new MIRORELException(ResponseParser.DecodeStringFromTable(1, 851936048, '«'), MelmeTro.Formatters.toitalic.Ⴃ(991536085, 'g', 8));
            // A queued error is thrown to the consumer here; because it is only peeked, it stays
            // at the head of the queue.
            if (next is MIRORELException)
                throw (MIRORELException)next;
            return (ConfigNode)next;
        }

        private void Enqueue(object item)
        {
            try
            {
                this.CheckTimeout();
                object lockObject;
                QueryParser3.Release<object>(lockObject = this.state.Payload, 307, 279);
                try
                {
                    // Errors bypass the capacity limit so that the producer's failure always
                    // reaches the consumer, even when the queue is full.
                    if (NestedJoinNormalizer2.CountItems<Queue>(this.state.Pending, 336, 329) < this.capacity || item is MIRORELException)
                    {
                        XmlParserComponent.EnqueueItem<Queue, object>(this.state.Pending, item, 616, 589);
                        NetworkHelper.PulseAll(this.state.Payload);
                    }
                    else
                    {
                        switch (this.concurrency)
                        {
                            case 0:
                                // Mode 0 leaves the item out of the queue when the queue is full.
                                break;
                            case 1:
                                do
                                {
                                    NetworkHelper.Wait(this.state.Payload, 20);
                                    this.CheckTimeout();
                                }
                                while (NestedJoinNormalizer2.CountItems<Queue>(this.state.Pending, 385, 408) >= this.capacity && this.state.Attempts != 2);
                                XmlParserComponent.EnqueueItem<Queue, object>(this.state.Pending, item, 535, 562);
                                NetworkHelper.PulseAll(this.state.Payload);
                                break;
                            default:
                                // Only reached if concurrency holds a value other than 0 or 1;
                                // SetConcurrency never stores one.
                                throw new MIRORELException(ResponseParser.DecodeStringFromTable(3, 851936050, '7'), TDS.Core.TDS_Token.DecodeCachedString(typeof(prirolor.PostgreSQLDataAccess), 8, 1094186472));
                        }
                    }
                }
                finally
                {
                    QueryParser3.Release<object>(lockObject, 762, 735);
                }
            }
            catch (MIRORELException ex)
            {
                // A timeout or other MIRORELException raised while queuing goes to HandleError
                // rather than back to the producer.
                this.HandleError(ex);
            }
        }

        private void WaitForData(int timeout)
        {
            // Returns without touching the lock when data is already queued, the common case
            // during steady reads.
            if (NestedJoinNormalizer2.CountItems<Queue>(this.state.Pending, 357, 380) > 0)
                return;
            object lockObject;
            QueryParser3.Release<object>(lockObject = this.state.Payload, 605, 633);
            try
            {
                // The producer starts on the first empty read, or from Create when start is true;
                // status 1 and a fresh timestamp are set before the thread runs, so the idle check
                // does not fire at once.
                if (this.workerThread == null)
                {
                    this.workerThread = new Thread(new ThreadStart(this.ThreadProc));
                    // As a background thread it does not keep the process alive on its own.
                    MetadataNameFormula.SetIsBackground<Thread>(this.workerThread, true, 923, 961);
                    this.SetStatus(1);
                    this.TouchTimestamp();
                    FrameCodec.StartThread<Thread>(this.workerThread, 177, 'Ã');
                }
                if (timeout == 0)
                    return;
                // A deadline of 0 means no limit; the loop then ends only when data arrives or the
                // producer reaches status 3.
                long deadline = timeout > 0 ? TimeHelper.GetUnixTimeMilliseconds() + timeout : 0L;
                while (NestedJoinNormalizer2.CountItems<Queue>(this.state.Pending, 337, 328) <= 0
                    && this.state.Attempts != 3
                    && (deadline == 0L || deadline > TimeHelper.GetUnixTimeMilliseconds()))
                {
                    // The idle check runs on every 20 ms slice, so a long wait for data can still
                    // end with a timeout exception.
                    this.CheckTimeout();
                    NetworkHelper.Wait(this.state.Payload, 20);
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        private void SetError(MIRORELException error)
        {
            object lockObject;
            QueryParser3.Release<object>(lockObject = this.state.Payload, 414, 442);
            try
            {
                this.lastError = error;
            }
            finally
            {
                QueryParser3.Release<object>(lockObject, 480, 453);
            }
        }

        private void SetStatus(int status)
        {
            object lockObject;
            QueryParser3.Release<object>(lockObject = this.state.Payload, 882, 854);
            try
            {
                this.state.Attempts = status;
                // Every status change wakes all waiters, because the loops in WaitForData, Enqueue
                // and HandleError test the status as well as the queue.
                NetworkHelper.PulseAll(this.state.Payload);
                if (this.state.Log != null)
                    this.state.Log.SetPosition(this.state.Attempts);
            }
            finally
            {
                QueryParser3.Release<object>(lockObject, 937, 908);
            }
        }

        /// <summary>
        /// Body of the worker thread: it runs the chosen source against the cloned context, whose
        /// events arrive in OnEvent; it queues any other error, and always ends by setting status
        /// 3.
        /// </summary>
        private void ThreadProc()
        {
            try
            {
                try
                {
                    ConnectionStringParser3.SetThreadName<Thread, string>(NetworkHelper.GetThread(), MelmeTro.core.ConnectionOption.DecodeString(7, 1116043322, 8), 494, 'Ɛ');
                    // A stop requested before the thread began (status 2) ends it without running
                    // the source; the check is repeated after the input is unwrapped.
                    if (this.state.Attempts == 2)
                        return;
                    object input = null;
                    // The input item is cast to VectorMirorelItem; its inner value is passed on
                    // only when it is a ConfigNode, and null is passed otherwise.
                    if (this.state.Item != null)
                        input = ((VectorMirorelItem)this.state.Item).GetVectorItem();
                    if (this.state.Attempts == 2)
                        return;
                    if (this.sourceKind == 0)
                    {
                        this.context.RunCommand(this.state.Label, input as ConfigNode, null, null, null);
                    }
                    else if (this.sourceKind == 1)
                    {
                        this.context.RunOperation(this.operation, input as ConfigNode, null, null, null);
                    }
                    else if (this.sourceKind == 2)
                    {
                        try
                        {
                            // The input is handed to the context only for the attach; the matching
                            // TryPopEntry in the finally block removes it even if Attach throws.
                            if (input is ConfigNode)
                                this.context.ReturnEntry((ConfigNode)input);
                            this.state.Source.Attach(this.context);
                        }
                        finally
                        {
                            if (input is ConfigNode)
                                this.context.TryPopEntry();
                        }
                    }
                    else
                    {
                        throw new MIRORELException(ResponseParser.DecodeStringFromTable(7, 851936054, '{'), SqlExpression2.JoinStrings<object, object, object>(ResponseParser.DecodeStringFromTable(5, 851950763, '\u0093'), this.sourceKind, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.LTRIM), 5, 1094158635), 647, 656));
                    }
                }
                catch (MIRORELException ex)
                {
                    // An error unless it matches lastError is queued for the consumer; the error
                    // OnEvent rethrows after a stop is not queued again.
                    if (!CbcCipher.ObjectsEqual<object, object>(ex, this.lastError, 51, 25))
                        this.Enqueue(ex);
                }
            }
            finally
            {
                // Setting status 3 here on every exit is what lets IsQueueEmpty become true and
                // ends the waits in WaitForData and HandleError.
                this.SetStatus(3);
            }
        }

        private static FeedContext CloneContext(FeedContext source, IEventSink sink)
        {
            // A null source yields a null context.
            if (source == null)
                return null;
            // The child keeps the source's input and output streams but reports events to the
            // given sink.
            FeedContext clone = source.CreateChild(sink, source.InputStream, source.OutputStream, null);
            clone.ResultState = ConnectionSettings3.Duplicate(source.ResultState);
            clone.IsComplete = source.IsComplete;
            // Copies registry values only for the names listed in the result state's items, and
            // only those that are not null in the source registry.
            for (int index = 0; index < clone.ResultState.Items.Size(); index++)
            {
                string key = (string)source.ResultState.Items.Get(index);
                if (source.Registry.Get(key) != null)
                    clone.Registry.Put(key, source.Registry.Get(key));
            }
            return clone;
        }

        /// <summary>
        /// The owner is required. The source must be a string command, an MIRORELOperation or an
        /// XmlEventHandler. When start is true the producer thread is launched at once, without
        /// waiting for data.
        /// </summary>
        public static BatchWorker Create(FeedContext2 owner, object source, MIRORELItem input, JavaHashtable properties, IEventSink sink, bool start)
        {
            if (owner == null)
                throw new MIRORELException(ResponseParser.DecodeStringFromTable(8, 851936057, '\u008C'), ResponseParser.DecodeStringFromTable(5, 851950684, '\u0015'));
            BatchWorker worker;
            // The source's runtime type picks the constructor; any other type, including null, is
            // rejected below.
            if (source is string)
                worker = new BatchWorker(owner, (string)source, input);
            else if (source is MIRORELOperation)
                worker = new BatchWorker(owner, (MIRORELOperation)source, input);
            else if (source is XmlEventHandler)
                worker = new BatchWorker(owner, (XmlEventHandler)source, input);
            else
                throw new MIRORELException(ResponseParser.DecodeStringFromTable(6, 851936055, 'Þ'), MelmeTro.core.MIMEPart.Ⴃ(null, 1, '¯', 278980010));
            if (properties != null)
                worker.ApplyProperties(properties);
            if (sink != null)
                worker.SetEventSink(sink);
            // WaitForData(0) starts the producer and returns at once, since a timeout of 0 skips
            // the wait loop.
            if (start)
                worker.WaitForData(0);
            return worker;
        }

        /// <summary>
        /// Runs once before the type is first used, so the resolver is registered before any worker
        /// is created.
        /// </summary>
        static BatchWorker()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal sealed class ThreadState
        {
            internal ArchiveReader2 lockObject;
            internal nsoftware.IPWorks.IENetCodeEvents networkEvents;

            internal ThreadState()
            {
            }
        }
    }
}
