/*
 * Filters a stream of events by kind. Kind 1 opens an element, kind 2 closes it, and any other
 * kind is forwarded alone. Each opening event pushes a QueryExecutor3 frame onto the frames stack,
 * fills it from the Context entries and passes it to the QueryEngine list built by ReadValue2. The
 * first engine match stores its value in state.matchedValue, which stays set until the matching
 * frame closes. IsSuppressed then uses state.mode to decide whether each event is raised. The
 * lookup methods search the frame stack from the top down.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using static execmodel.SelectStatement.SourceList;

namespace DataAccess
{
    internal class QueryExecutor4 : FileSession
    {
        private ItemList frames;
        private ez state;

        internal int pageCount;
        internal bool isDirty;
        internal bool isReady;
        internal int cursorIndex;
        internal ObjectFormatter currentRow;
        internal ByteWriter cursor;
        internal ConnectionDescriptor options;
        internal int retryCount;
        internal ProtocolSession3 lastResult;
        internal ObjectFormatter pendingRow;
        internal ByteBuffer6 buffer3;

        static QueryExecutor4()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// ResetState is virtual and runs inside the constructor, so frames and the state members
        /// are created before it is called. Any AppException it throws is swallowed, leaving the
        /// object constructed.
        /// </summary>
        public QueryExecutor4(object a, object b)
            : base(a, b)
        {
            frames = new ItemList();
            state.engines = new ItemList();
            state.matchedValue = new ByteBuffer6();
            try
            {
                ResetState();
            }
            catch (AppException)
            {
            }
        }

        public string GetBaseText()
        {
            return state.matchedValue.GetText() as string;
        }

        /// <summary>
        /// ApplyMappedValue fills parts from the text, and each entry becomes one QueryEngine, kept
        /// in the same order. The old engines are discarded first, so calling this again replaces
        /// the filter set rather than adding to it.
        /// </summary>
        public void ReadValue2(string text)
        {
            ObjectFormatter parts = new ObjectFormatter();
            ApplyMappedValue(text, nsoftware.IPWorks.ECertMgr.Ⴍ(15, 2, 675265672), parts);
            state.engines.Clear();
            for (int i = 0; i < parts.ReadSize(); i++)
            {
                QueryEngine engine = new QueryEngine();
                engine.Execute(parts.FormatValue(i));
                state.engines.Add(engine);
            }
        }

        public void SetPosition(int mode)
        {
            state.mode = mode;
        }

        public int GetTarget()
        {
            return frames.CountItems();
        }

        /// <summary>
        /// Only the top frame is searched. With no frames, the result is the text of the freshly
        /// cleared Keys.
        /// </summary>
        public string ForwardOptionOne(string name)
        {
            Keys.Clear();
            if (frames.CountItems() > 0)
            {
                GetNameText().TryAppendColumn(name, Keys);
            }
            return Keys.GetText() as string;
        }

        /// <summary>
        /// With includeLast true the search starts at the top frame. With includeLast false it
        /// starts one frame lower, skipping the current element. For example, with 3 frames and
        /// includeLast false, it checks index 1 and then 0, and stops at the first frame whose
        /// TryMatchFirst returns true.
        /// </summary>
        public string WriteText(string name, bool includeLast)
        {
            Keys.Clear();
            for (int i = frames.CountItems() - (includeLast ? 1 : 2); i >= 0; i--)
            {
                if (((QueryExecutor3)frames.GetValueAt(i)).TryMatchFirst(name, Keys))
                {
                    break;
                }
            }
            return Keys.GetText() as string;
        }

        /// <summary>
        /// Searches down from the index given in start. A negative start skips the loop.
        /// </summary>
        public string FindValue(string name, int start)
        {
            Keys.Clear();
            for (int i = start; i >= 0; i--)
            {
                if (((QueryExecutor3)frames.GetValueAt(i)).TryMatchFirst(name, Keys))
                {
                    break;
                }
            }
            return Keys.GetText() as string;
        }

        /// <summary>
        /// Skips the top frame and writes rows from the frame below it down to the bottom one.
        /// </summary>
        public void FillRows(ObjectFormatter rows)
        {
            for (int i = frames.CountItems() - 2; i >= 0; i--)
            {
                ((QueryExecutor3)frames.GetValueAt(i)).WriteRows(rows, true);
            }
        }

        /// <summary>
        /// Returns the top of the frame stack, or null when the stack is empty.
        /// </summary>
        public QueryExecutor3 GetNameText()
        {
            QueryExecutor3 res = null;
            if (frames.CountItems() != 0)
            {
                res = (QueryExecutor3)frames.PeekLast();
            }
            return res;
        }

        /// <summary>
        /// Null is returned only when the stack is empty. Any other index is passed straight to
        /// GetValueAt.
        /// </summary>
        public QueryExecutor3 CreateNode(int index)
        {
            QueryExecutor3 res = null;
            if (frames.CountItems() != 0)
            {
                res = (QueryExecutor3)frames.GetValueAt(index);
            }
            return res;
        }

        /// <summary>
        /// ApplyPair splits path into a directory part and a file-name part. The key is the
        /// directory between two fixed strings, and the first string is added only when the
        /// directory is non-empty. The method returns false as soon as the file name fails the
        /// wildcard pattern. Otherwise the key is looked up through every frame, including the top
        /// one, and the result is compared with value.
        /// </summary>
        public bool Matches(string path, string pattern, string value)
        {
            ByteBuffer6 combined = new ByteBuffer6();
            ByteBuffer6 fileName = new ByteBuffer6();
            ByteBuffer6 directory = new ByteBuffer6();
            ApplyPair(path, directory, fileName);
            if (directory.GetLength() > 0)
            {
                combined.AppendText(ResponseParser.DecodeStringAlternate(4, 333533635, '\u0097'));
            }
            combined.AppendText(directory.GetText());
            combined.AppendText(ResponseParser.DecodeStringFromTable(8, 851946165, 'l'));
            if (!fileName.MatchesWildcard(pattern))
            {
                return false;
            }
            return MatchTextOption(WriteText(combined.GetText(), true), value);
        }

        public override void ResetState()
        {
            base.ResetState();
            state.mode = 0;
        }

        /// <summary>
        /// Fills names and values in parallel, so index i in both lists refers to the same Context
        /// entry. Each name is the prefix, a fixed separator and the local name. The separator is
        /// left out when the prefix is empty.
        /// </summary>
        private void CollectEntries(ObjectFormatter names, ObjectFormatter values)
        {
            int count = Context.CountItems();
            for (int i = 0; i < count; i++)
            {
                ByteBuffer6 name = new ByteBuffer6();
                ConnectionEntry3 entry = (ConnectionEntry3)Context.GetValueAt(i);
                string prefix = entry.GetQuoteString() as string;
                string localName = entry.GetCrLf() as string;
                string entryValue = entry.GetOsMajorVersion() as string;
                name.AppendText(prefix);
                if (name.GetLength() > 0)
                {
                    name.AppendText(ResponseParser.DecodeStringFromTable(8, 851956702, 'm'));
                }
                name.AppendText(localName);
                names.WriteName(name.GetText());
                values.WriteName(entryValue);
            }
        }

        /// <summary>
        /// Each collected name is tested with MatchFlag against a fixed string. That result decides
        /// whether the pair is stored with AddPair or AddTitledPair.
        /// </summary>
        private void PopulateFrame(QueryExecutor3 frame, string label)
        {
            ObjectFormatter names = new ObjectFormatter();
            ObjectFormatter values = new ObjectFormatter();
            frame.SetLabel(label);
            CollectEntries(names, values);
            for (int i = 0; i < names.ReadSize(); i++)
            {
                string name = names.FormatValue(i) as string;
                string entryValue = values.FormatValue(i) as string;
                if (MatchFlag(name, ResponseParser.DecodeStringFromTable(8, 851946165, '\u0003')))
                {
                    frame.AddPair(name, entryValue);
                }
                else
                {
                    frame.AddTitledPair(name, entryValue);
                }
            }
        }

        /// <summary>
        /// Every engine first rebuilds against the new frame and its parent, which is the frame
        /// second from the top, or null when the new frame is the only one. This rebuild step runs
        /// even when a match is already active. While matchedValue is non-empty, no new match is
        /// recorded, so an element nested inside a matched one cannot replace it. Otherwise only
        /// the first engine that matches stores its value, and later engines are not tried.
        /// </summary>
        private bool ApplyEngines(QueryExecutor3 frame)
        {
            for (int i = 0; i < state.engines.CountItems(); i++)
            {
                QueryExecutor3 previous = frames.CountItems() < 2
                    ? null
                    : (QueryExecutor3)frames.GetValueAt(frames.CountItems() - 2);
                ((QueryEngine)state.engines.GetValueAt(i)).Rebuild(previous, frame);
            }

            if (state.matchedValue.GetLength() > 0)
            {
                return false;
            }

            for (int i = 0; i < state.engines.CountItems(); i++)
            {
                QueryEngine engine = (QueryEngine)state.engines.GetValueAt(i);
                if (engine.TryMatch(frame))
                {
                    state.matchedValue.AppendText(engine.ReadValue());
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// With no engines nothing is suppressed. Mode 0 lets through only events inside a matched
        /// element. Mode 1 lets through only events outside one. Any other mode suppresses nothing.
        /// </summary>
        private bool IsSuppressed()
        {
            if (state.engines.CountItems() <= 0)
            {
                return false;
            }

            switch (state.mode)
            {
                case 0:
                    return state.matchedValue.GetLength() == 0;
                case 1:
                    return state.matchedValue.GetLength() > 0;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The order of the steps decides which boundary events pass. On kind 1 the engines run
        /// before the suppression check, so in mode 0 the opening event of a matched element is
        /// raised. On kind 2 the check runs before matchedValue is cleared, so that element's
        /// closing event is raised too. The closing event then pops the frame that the matching
        /// opening event pushed.
        /// </summary>
        protected internal override void DispatchEvent(int kind, string prefix, string uri, string name, string extra)
        {
            if (kind == 1)
            {
                frames.Add(new QueryExecutor3());
                QueryExecutor3 frame = GetNameText();
                PopulateFrame(frame, name);
                if (ApplyEngines(frame))
                {
                    frame.SetFinished(true);
                }
                if (!IsSuppressed())
                {
                    RaiseEvent(kind, prefix, uri, name, extra);
                }
            }
            else if (kind == 2)
            {
                if (!IsSuppressed())
                {
                    RaiseEvent(kind, prefix, uri, name, extra);
                }
                QueryExecutor3 frame = GetNameText();
                if (frame.IsFinished())
                {
                    state.matchedValue.Clear();
                }
                frames.RemoveIndex(frames.CountItems() - 1);
            }
            else
            {
                if (!IsSuppressed())
                {
                    RaiseEvent(kind, prefix, uri, name, extra);
                }
            }
        }

        /// <summary>
        /// Rounds only when key1 XOR key2 equals 71. For any other pair it returns zero.
        /// </summary>
        internal static decimal RoundValue(decimal value, int decimals, short key1, short key2)
        {
            if ((key2 ^ key1) != 71)
            {
                return default(decimal);
            }
            return Math.Round(value, decimals);
        }

        /// <summary>
        /// Returns the host name only when key1 XOR key2 equals 119, and returns null otherwise.
        /// </summary>
        internal static string GetHostNameSafe(int key1, short key2)
        {
            if ((key2 ^ key1) != 119)
            {
                return null;
            }
            return Dns.GetHostName();
        }

        /// <summary>
        /// Returns the certificate's raw data only when key1 XOR key2 equals 106, and returns null
        /// otherwise.
        /// </summary>
        internal static byte[] GetCertificateBytes<T0>(T0 certificate, char key1, char key2) where T0 : X509Certificate
        {
            if ((key2 ^ key1) != 106)
            {
                return null;
            }
            return certificate.GetRawCertData();
        }

        /// <summary>
        /// The filters (QueryEngine), the path of the element that matched and the mode that
        /// IsSuppressed reads.
        /// </summary>
        private struct ez
        {
            internal ItemList engines;
            internal ByteBuffer6 matchedValue;
            internal int mode;
        }
    }
}
