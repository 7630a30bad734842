/*
 * Treats a PageBuffer2 as an array of fixed-size cells and walks them with a movable cursor whose
 * Key is the start offset of the current cell. Each cell holds a value, a length and a record
 * reference, read and written through a CellRef that follows Key when the cursor moves. Each
 * single-field accessor and the header capture and restore first check header.inUse and, when it
 * is set, use the header snapshot instead of the page. Attach, Release and Advance move the
 * cursor; Clone and CloneAt create further cursors that share the same snapshot object; ToRecord
 * reduces a cursor to a plain CursorKey.
 */
namespace DataAccess {
    using MySQL.Core;

    /// <summary>
    /// Cursor over fixed-size cells in the owner's page buffer; when header.inUse is true, value,
    /// length and record go to the header snapshot instead of the page.
    /// </summary>
    internal sealed class PageRecord : CursorKey
    {
        /// <summary>
        /// Offset step between neighbouring cells; every index is multiplied by it, so index 2 from
        /// Key 12 lands at 24.
        /// </summary>
        private const int CellSize = 6;

        /// <summary>
        /// Accessor for the cell at Key; Attach, Release and Advance keep its cellIndex equal to
        /// Key.
        /// </summary>
        private CellRef cell = null;
        private MySqlHeader.DetachedCell header = new MySqlHeader.DetachedCell();

        public PageRecord(PageBuffer2 owner, int key) : base(owner, key)
        {
            this.cell = new CellRef(owner, key);
        }

        public CellRef GetBuffer(int index)
        {
            // Returns a fresh CellRef and leaves this cursor's position untouched.
            return new CellRef(this.Owner, this.Key + index * CellSize);
        }

        public void SaveBuffer(int index, CellRef source)
        {
            CellRef target;

            target = new CellRef(this.Owner, this.Key + index * CellSize);
            // Copies length, value and record from source into the cell index cells past Key,
            // writing to the page even when header.inUse is set.
            target.WriteShortTail(source.ReadNextShort());
            target.WriteChar(source.ReadShort());
            target.WriteCursorRef(source.ReadCursor());
        }

        public short ReadValue()
        {
            return (this.header.inUse == true) ? this.header.snapshot.Header : (short)(this.cell.ReadShort());
        }

        public void WriteValue(short value)
        {
            if (this.header.inUse == true)
            {
                this.header.snapshot.Header = value;
            }
            else
            {
                this.cell.WriteChar(value);
            }
        }

        public short ReadLength()
        {
            return (this.header.inUse == true) ? this.header.snapshot.Size : (short)(this.cell.ReadNextShort());
        }

        /// <summary>
        /// Writes the length field, the same one ReadLength returns, and hands the value back.
        /// </summary>
        public short UpdateValue(short value)
        {
            if (this.header.inUse == true)
            {
                this.header.snapshot.Size = value;
            }
            else
            {
                this.cell.WriteShortTail(value);
            }

            return value;
        }

        public void AddToValue(short amount)
        {
            // Read-modify-write of the length: 5 plus 3 stores 8; the cast to short wraps sums
            // beyond 32767 unless checked arithmetic is on.
            this.UpdateValue((short)(this.ReadLength() + amount));
        }

        public CursorSnapshot CaptureHeader()
        {
            // In snapshot mode returns a copy, so later changes through this cursor don't alter
            // the captured state.
            return (this.header.inUse == true) ? this.header.snapshot.Copy() : new CursorSnapshot(this.cell);
        }

        public void RestoreHeader(CursorSnapshot snapshot)
        {
            if (this.header.inUse == true)
            {
                this.header.snapshot.Size = snapshot.Size;
                this.header.snapshot.Header = snapshot.Header;
                this.header.snapshot.Cursor = snapshot.Cursor;
            }
            else
            {
                this.cell.WriteShortTail(snapshot.Size);
                this.cell.WriteChar(snapshot.Header);
                this.cell.WriteCursorRef(snapshot.Cursor);
            }
        }

        public CursorKey ReadRecord()
        {
            return (this.header.inUse == true) ? this.header.snapshot.Cursor : this.cell.ReadCursor();
        }

        public CursorKey ApplyRecord(CursorKey record)
        {
            if (this.header.inUse == true)
            {
                this.header.snapshot.Cursor = record;
            }
            else
            {
                this.cell.WriteCursorRef(record);
            }

            return record;
        }

        public PageRecord Attach()
        {
            CursorKey result = this;

            // Steps forward one cell and returns this same instance, not a new cursor.
            this.Key += CellSize;

            if (this.cell == null)
            {
                this.cell = new CellRef(this.Owner, this.Key);
            }
            else
            {
                this.cell.cellIndex = this.Key;
            }

            return result as PageRecord;
        }

        public PageRecord Release()
        {
            CursorKey result = this;

            this.Key -= CellSize;

            // Steps back one cell and replaces the CellRef with one built at the new Key.
            this.cell = new CellRef(this.Owner, this.Key);
            this.cell.cellIndex = this.Key;

            return result as PageRecord;
        }

        public void Advance(int count)
        {
            // Moves Key and retargets the CellRef, so reads and writes hit the new cell.
            this.Key += count * CellSize;
            this.cell.cellIndex = this.Key;
        }

        public PageRecord Clone()
        {
            CursorKey copy;

            // The constructor builds the new CellRef; the snapshot reference is then assigned, and
            // because CursorSnapshot is a reference type both cursors share one snapshot object.
            copy = new PageRecord(this.Owner, this.Key);
            (copy as PageRecord).header.snapshot = (this.header.snapshot as CursorSnapshot);
            (copy as PageRecord).header.inUse = this.header.inUse;

            return copy as PageRecord;
        }

        public PageRecord CloneAt(int index)
        {
            CursorKey copy;

            // Works like Clone but starts index cells away from Key.
            copy = new PageRecord(this.Owner, this.Key + index * CellSize);
            (copy as PageRecord).header.snapshot = (this.header.snapshot as CursorSnapshot);
            (copy as PageRecord).header.inUse = this.header.inUse;

            return copy as PageRecord;
        }

        public static CursorKey ToRecord(PageRecord record)
        {
            CursorKey result;

            // Keeps only Owner and Key; the cell accessor and snapshot mode are dropped.
            result = new CursorKey(record.Owner, record.Key);

            return result;
        }
    }
}
