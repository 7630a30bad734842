/*
 * Holds nested helpers of BTreeCore that read and update a model kept in a shared page buffer.
 * BTreePage reads and writes fields at fixed offsets from its Index inside a PageBuffer2, and a
 * stored zero means no record or no linked page. Rebuild searches a page's records for a symbol.
 * It writes the resulting Start, End and Size into the owner's Model and updates the owner's
 * CurrentSymbol and ModelState. A match is handed to BalanceChild, which raises counts and may
 * swap cells. CursorState keeps a doubling counter, and ValueReader yields values from a stream
 * or, without one, a fixed -1.
 */
using System;
using System.Diagnostics;

namespace DataAccess
{
    internal sealed partial class BTreeCore
    {
        internal sealed partial class CursorState
        {
            /// <summary>
            /// Remaining is decremented only while Depth is below DivisorBits, because of the
            /// short-circuit. When it reaches zero, Bits doubles within 16 bits and the next
            /// interval becomes 3 &lt;&lt; Depth before Depth increments. Starting from Depth 0,
            /// the waits are 3 calls, then 6, then 12.
            /// </summary>
            public void Process()
            {
                if (Depth < BTreeCore.DivisorBits && --Remaining == 0)
                {
                    Bits += Bits;
                    Bits &= 65535;
                    Remaining = (short)(3 << Depth++);
                }
            }

            /// <summary>
            /// Copies all three fields into a fresh instance, so later Process calls on one state
            /// do not change the other.
            /// </summary>
            public BTreeCore.CursorState Copy()
            {
                BTreeCore.CursorState copy = new BTreeCore.CursorState();
                copy.Bits = Bits;
                copy.Depth = Depth;
                copy.Remaining = Remaining;
                return copy;
            }
        }

        internal sealed class ValueReader
        {
            /// <summary>
            /// Without a stream, every value read is -1 and the reader never reports its end.
            /// </summary>
            public ValueReader()
            {
                PageStorage = true;
            }

            public ValueReader(ByteStreamBase stream)
            {
                PageStorage = false;
                source = stream;
            }

            /// <summary>
            /// In stream mode, the value comes straight from the stream's ႠႳ call.
            /// </summary>
            public int ReadValue()
            {
                int result;
                if (PageStorage)
                {
                    result = -1;
                }
                else
                {
                    result = source.ႠႳ();
                }
                return result;
            }

            /// <summary>
            /// In stream mode, the end is reached when the stream's Ⴍ equals its Ⴓ.
            /// </summary>
            public bool IsAtEnd()
            {
                bool result;
                if (PageStorage)
                {
                    result = false;
                }
                else
                {
                    result = (source.Ⴍ == source.Ⴓ);
                }
                return result;
            }

            private ByteStreamBase source;

            private bool PageStorage;
        }

        internal sealed partial class BTreePage
        {
            /// <summary>
            /// The page is only a view holding a buffer and an offset, and Clone builds another
            /// view on the same buffer.
            /// </summary>
            public BTreePage(BTreeCore core, PageBuffer2 buffer, int index)
            {
                owner = core;
                Buffer = buffer;
                Index = index;
            }

            public BTreeCore.BTreePage Clone()
            {
                return new BTreeCore.BTreePage(owner, Buffer, Index);
            }

            public short ReadShort()
            {
                return (short)Buffer.ReadChar(Index);
            }

            public short WriteShort(short value)
            {
                Buffer.WriteChar(Index, (char)value);
                return value;
            }

            public short ReadNextShort()
            {
                return (short)Buffer.ReadChar(Index + 1);
            }

            public short WriteNextShort(short value)
            {
                Buffer.WriteChar(Index + 1, (char)value);
                return value;
            }

            /// <summary>
            /// Reads the 16-bit field at Index + 2, which Rebuild and BalanceChild raise by 4 on
            /// each update.
            /// </summary>
            public int ReadInt()
            {
                return Buffer.ReadUInt16(Index + 2);
            }

            public int WriteInt(int value)
            {
                Buffer.WriteUInt16(Index + 2, value);
                return value;
            }

            /// <summary>
            /// The field at Index + 4 holds a record key, and zero yields null.
            /// </summary>
            public PageRecord ReadCell()
            {
                PageRecord result;
                int num = (int)Buffer.ReadUInt32(Index + 4);
                if (num == 0)
                {
                    result = null;
                }
                else
                {
                    result = new PageRecord(Buffer, num);
                }
                return result;
            }

            public PageRecord WriteCell(PageRecord record)
            {
                Buffer.WriteUInt32(Index + 4, (long)((record == null) ? 0 : record.Key));
                return record;
            }

            /// <summary>
            /// The field at Index + 8 holds another page's Index in the same buffer, and zero
            /// yields null.
            /// </summary>
            public BTreeCore.BTreePage OpenSlot()
            {
                int num = (int)Buffer.ReadUInt32(Index + 8);
                BTreeCore.BTreePage result;
                if (num != 0)
                {
                    result = new BTreeCore.BTreePage(owner, Buffer, num);
                }
                else
                {
                    result = null;
                }
                return result;
            }

            public BTreeCore.BTreePage WriteSlot(BTreeCore.BTreePage page)
            {
                Buffer.WriteUInt32(Index + 8, (long)((page == null) ? 0 : page.Index));
                return page;
            }

            public CursorKey OpenLeaf()
            {
                return new CursorKey(Buffer, Index);
            }

            public CellRef OpenFooter()
            {
                return new CellRef(Buffer, Index + 2);
            }

            public void Rebuild(int symbol)
            {
                // The page's first record is checked before any scan, and a hit takes the
                // early-return branch.
                int current = ReadCell().ReadValue();
                PageRecord record = (PageRecord)ReadCell().Clone();
                owner.Model.Size = ReadInt();
                if (current == symbol)
                {
                    long length = record.ReadLength();
                    owner.Model.End = length;
                    // Ⴃ is 0 when twice the record's length is below Size, otherwise 1. For
                    // example, length 10 against Size 30 gives 20 < 30, so Ⴃ is 0.
                    owner.ModelState.Ⴃ = (short)((2L * length < owner.Model.Size) ? 0 : 1);
                    owner.CurrentSymbol = record;
                    record.AddToValue(4);
                    WriteInt(ReadInt() + 4);
                    owner.ModelState.Ⴓ = owner.ModelState.Ⴓ + owner.ModelState.Ⴃ;
                    // Balance runs only once the record's length exceeds Offset.
                    if (record.ReadLength() > BTreeCore.Offset)
                    {
                        Balance();
                    }
                    owner.Model.Start = 0L;
                    return;
                }
                // low adds the length read after each non-matching Attach. On a match, Start is
                // that sum and End adds the matching record's own length.
                int low = record.ReadLength();
                int count = ReadShort();
                owner.ModelState.Ⴃ = 0;
                while (record.Attach().ReadValue() != symbol)
                {
                    low += record.ReadLength();
                    // count starts from the short at Index. With a count of 3, the third mismatch
                    // reaches zero and the symbol is treated as absent.
                    if (--count == 0)
                    {
                        // When the symbol is absent, the range runs from low to Size and no
                        // current symbol is kept. Ⴄ is written into Ⴅ for the current value and
                        // for each value returned by Release, repeated count times.
                        owner.Model.Start = low;
                        owner.ModelState.Ⴅ[record.ReadValue()] = owner.ModelState.Ⴄ;
                        count = owner.MatchLength = ReadShort();
                        owner.CurrentSymbol = null;
                        do
                        {
                            owner.ModelState.Ⴅ[record.Release().ReadValue()] = owner.ModelState.Ⴄ;
                        }
                        while (--count != 0);
                        owner.Model.End = owner.Model.Size;
                        return;
                    }
                }
                owner.Model.Start = low;
                owner.Model.End = low + record.ReadLength();
                BalanceChild(record);
            }

            /// <summary>
            /// Adds 4 to the record and to the page total. If the short read at offset 0 now
            /// exceeds the one at -1, the two cells are swapped and CurrentSymbol becomes what
            /// Release returns. Balance may then follow if the length exceeds Offset.
            /// </summary>
            public void BalanceChild(PageRecord record)
            {
                owner.CurrentSymbol = record;
                record.AddToValue(4);
                WriteInt(ReadInt() + 4);
                if (record.GetBuffer(0).ReadNextShort() > record.GetBuffer(-1).ReadNextShort())
                {
                    BTreeCore.SwapCells(record, 0, -1);
                    owner.CurrentSymbol = record.Release();
                    if (record.ReadLength() > BTreeCore.Offset)
                    {
                        Balance();
                    }
                }
            }

            /// <summary>
            /// Shared with every page and record built from this page; it is never copied.
            /// </summary>
            public PageBuffer2 Buffer;

            /// <summary>
            /// Base offset of this page's fields, and the value stored when another page links
            /// here.
            /// </summary>
            public int Index;

            /// <summary>
            /// Supplies the Model, ModelState and CurrentSymbol that Rebuild and BalanceChild
            /// update.
            /// </summary>
            private BTreeCore owner;
        }
        // Type keys of the string decoders (typeof only), declared empty.
        internal class CursorPosition { }
    }
}
