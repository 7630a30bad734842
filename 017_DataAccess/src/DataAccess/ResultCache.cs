/*
 * Keeps an ordered list of row objects and a text buffer, and writes both out to a target.
 * AddRecord and AddEntry append rows, giving each its list index and this cache as its handle.
 * Text passes from one row to the next through SetRowValue, and the last row's text is appended to
 * Builder. UpdateEntry and SetValue feed text into the first row and then call WriteRows, which
 * writes each row and then the Builder contents. LoadRecord empties both the list and the buffer.
 */
using System.Collections;
using System.Drawing;

namespace DataAccess
{
    internal class ResultCache : OptionParser, RequestState
    {
        internal long Version;
        /// <summary>
        /// Rows in order; each row's position in this list is the page index it is given when
        /// added.
        /// </summary>
        protected internal ItemList Rows = new ItemList();
        /// <summary>
        /// Collects text passed on by the last row; cleared by LoadRecord and SetValue, read by
        /// GetKey and WriteRows.
        /// </summary>
        protected internal ByteBuffer6 Builder = new ByteBuffer6();

        internal ResultCache()
        {
            this.ResetState();
        }

        public int GetRowCount3()
        {
            int count;
            count = (this.Rows.CountItems());
            return count;
        }

        public void AddRecord(string value, int position)
        {
            QueryExecutor4 record = new QueryExecutor4(null, new object());
            this.Rows.AppendItem(record);
            // Takes the last item of the list, which is the record just appended, and configures
            // it.
            record = (QueryExecutor4)this.Rows.GetValueAt(this.Rows.CountItems() - 1);
            record.SetResultHandle(this);
            ((OptionParser)record).SetTarget(this.GetTarget());
            // The page index equals the row's list position, so the third row added gets 2.
            record.SetPageIndex(this.Rows.CountItems() - 1);
            record.SetHeaderVisible(false);
            record.SetPosition(position);
            record.ReadValue2(value);
            if (((OptionParser)record).GetTarget() != null)
            {
                record.SetBaseFlag(true);
            }
        }

        public void AddEntry(string kind, string value, bool quoted, bool compact, string entries)
        {
            // Entries added through this overload start disabled.
            AddEntryCore(kind, value, quoted, compact, entries, false);
        }

        public void AddEntryCore(string kind, string value, bool quoted, bool compact, string entries, bool enabled)
        {
            SqlTokenWriter entry = new SqlTokenWriter(this, new object());
            this.Rows.AppendItem(entry);
            entry = (SqlTokenWriter)this.Rows.GetValueAt(this.Rows.CountItems() - 1);
            entry.SetResultHandle(this);
            ((OptionParser)entry).SetTarget(this.GetTarget());
            entry.SetPageIndex(this.Rows.CountItems() - 1);
            entry.SetHeaderVisible(false);
            entry.SetValue(value);
            // An unknown kind throws here, after the entry has already been appended to Rows, so
            // it stays in the list unconfigured.
            entry.SetPosition(ResolveEntryType(kind));
            entry.SetQuoted(quoted);
            entry.SetCompact(compact);
            entry.ParseEntries(entries);
            entry.SetEnabled(enabled);
            if (((OptionParser)entry).GetTarget() != null)
            {
                entry.SetBaseFlag(true);
            }
        }

        public override void LoadRecord()
        {
            NextMonthRange2.ClearList<ArrayList>(Rows, 'ũ', 280);
            Builder.Clear();
        }

        public void UpdateEntry(string text, bool flush)
        {
            // With no rows the text is dropped, but a flush still writes whatever Builder holds.
            if (this.Rows.CountItems() > 0)
            {
                FileSession first = (QueryExecutor4)this.Rows.GetValueAt(0);
                first.WriteText(text, flush);
            }
            if (flush)
            {
                this.WriteRows();
            }
        }

        public void SetValue(string text)
        {
            // Builder is emptied first, so WriteRows emits only text appended after this call.
            Builder.Clear();
            if (this.Rows.CountItems() > 0)
            {
                QueryExecutor4 first = (QueryExecutor4)this.Rows.GetValueAt(0);
                first.ParseEntries(text);
                first.ConnectSource();
            }
            this.WriteRows();
        }

        public virtual string GetKey()
        {
            object key = (Builder.GetText());
            // Returns null if the buffer's text is not a string.
            return key as string;
        }

        public virtual void SetRowValue(int index, string text)
        {
            // With 3 rows, index 0 or 1 forwards the text to row 1 or 2, while index 2 appends it
            // to Builder.
            if (index < this.GetRowCount3() - 1)
            {
                FileSession next = (QueryExecutor4)this.Rows.GetValueAt(index + 1);
                next.WriteText(text, false);
            }
            else
            {
                this.Builder.AppendText(text);
            }
        }

        public virtual void ClearRow(int index)
        {
            // On the last row nothing happens; otherwise the next row receives a fixed text and is
            // flushed.
            if (index < this.GetRowCount3() - 1)
            {
                FileSession next = (QueryExecutor4)this.Rows.GetValueAt(index + 1);
                next.WriteText(ResponseParser.DecodeStringAlternate(7, 333513045, 'é'), true);
            }
        }

        /// <summary>
        /// Compares kind against six fixed names in order and returns the code of the first match;
        /// any other kind raises AppException 602 with kind inserted into the message.
        /// </summary>
        private int ResolveEntryType(string kind)
        {
            ByteBuffer6 name = new ByteBuffer6();
            name.SetText(kind);
            if (name.Matches(DaemonDataSourceFactory.ResolveName('n', 1, 1485159284, typeof(TDS.Core.TDS_COLLATION))))
            {
                return 2;
            }
            if (name.Matches(MelmeTro.core.ConnectionOption.DecodeString(12, 1116071212, 6)))
            {
                return 3;
            }
            if (name.Matches(MelmeTro.Formatters.toitalic.DecodeString(991508718, 'Z', 0)))
            {
                return 0;
            }
            if (name.Matches(ReturnValueCommand.DecodeTableEntry(1079315983, 31, 1, 3L)))
            {
                return 1;
            }
            if (name.Matches(nsoftware.IPWorks.ECertMgr.DecodeString(4, 0, 675241354)))
            {
                return 4;
            }
            if (name.Matches(MelmeTro.core.MIMEPart.DecodeString(null, 6, 'Í', 279024542)))
            {
                return 5;
            }
            ByteBuffer6 message = new ByteBuffer6();
            message.SetText(MelmeTro.core.ConnectionOption.DecodeString(2, 1116071418, 2));
            message.ReplaceToken(MelmeTro.core.ConnectionOption.DecodeString(3, 1116023503, 8), kind);
            throw new AppException(602, message.GetText());
        }

        protected internal virtual void WriteRows()
        {
            if (this.GetTarget() == null)
            {
                return;
            }
            // Output order: a row-count option, then each row's index option and record text, then
            // a closing fixed text and the Builder contents.
            base.ForwardOptionTwo(this.ReadIdOption(MelmeTro.core.ConnectionOption.DecodeString(1, 1116070403, 8), this.Rows.CountItems()));
            for (int index = 0; index < this.Rows.CountItems(); index++)
            {
                FileSession row = (QueryExecutor4)this.Rows.GetValueAt(index);
                base.ForwardOptionTwo(this.ReadIdOption(MelmeTro.core.ConnectionOption.DecodeString(7, 1116071355, 1), index));
                base.ForwardOptionTwo(row.GetRecordText());
                row.ForwardOptionOne(ResponseParser.DecodeStringAlternate(2, 333513040, '4'));
            }
            base.ForwardOptionTwo(StringResolver.DecodeString(11L, null, 994108334, 8));
            base.ForwardOptionTwo(Builder.GetText());
        }

        static ResultCache()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal static Color CreateColor(int red, int green, int blue, int key, char salt)
        {
            // A colour is returned only when key XOR the salt's character code equals 66, for
            // example key 70 with salt code 4; otherwise the empty default Color is returned.
            if ((key ^ salt) != 66)
            {
                return default(Color);
            }
            return Color.FromArgb(red, green, blue);
        }
    }
}
