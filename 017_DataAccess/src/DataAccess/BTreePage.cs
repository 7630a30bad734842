/*
 * Prunes a page tree in place by dropping entries whose record key falls below the model set's
 * limit and recursing into child pages built by BTreeCore.NewPage until ModelState.MaxDepth is
 * reached. A page whose count is zero keeps its single record in the footer. Other pages first
 * have their cells moved into a freshly allocated block, which is then compacted, folded into the
 * footer, or freed depending on how many entries survive. SeekAt returns the page itself, or null
 * once its leaf has been released to ModelSet.
 */
namespace DataAccess
{
     internal sealed partial class BTreeCore
     {
          internal sealed partial class BTreePage
          {
               public BTreePage SeekAt(int order)
               {
                    // With a zero count the page's only record is read from the footer rather than
                    // from the cells.
                    if (ReadShort() == 0)
                    {
                         PageRecord single = OpenFooter().ToNodeRef();
                         // A record keyed below the limit takes the whole page with it.
                         if (single.ReadRecord().Key < owner.ModelSet.Limit.Key)
                         {
                              owner.ModelSet.ReleasePage(OpenLeaf());
                              return null;
                         }

                         // Below the depth cap the child is pruned recursively, and its leaf,
                         // which may be null, replaces the record; at the cap the link is cleared.
                         if (order < owner.ModelState.MaxDepth)
                         {
                              single.ApplyRecord(BTreeCore.NewPage(owner, single.ReadRecord()).SeekAt(order + 1).OpenLeaf());
                         }
                         else
                         {
                              single.ApplyRecord(null);
                         }

                         // Pages at an order up to HeaderSize are kept even when their record has
                         // become null.
                         if (single.ReadRecord() != null || order <= BTreeCore.HeaderSize)
                         {
                              return this;
                         }

                         owner.ModelSet.ReleasePage(OpenLeaf());
                         return null;
                    }

                    // Half of count plus two, rounded down: a count of 5 gives a block size of 3.
                    int size = (ReadShort() + 2) >> 1;
                    WriteCell(CursorKey.ToNode(owner.ModelSet.Allocate(ReadCell(), size)));

                    int count = ReadShort();
                    PageRecord state;
                    // Walks from the entry at index count back toward the first cell. Each dropped
                    // entry is swapped with the one at the current count, which then shrinks, so
                    // the surviving entries stay in front.
                    for (state = ReadCell().CloneAt(count); state.Key >= ReadCell().Key; state.Release())
                    {
                         if (state.ReadRecord().Key < owner.ModelSet.Limit.Key)
                         {
                              state.ApplyRecord(null);
                              BTreeCore.SwapBlockData(state, ReadCell().GetBuffer(count--).ToNodeRef());
                         }
                         else if (order < owner.ModelState.MaxDepth)
                         {
                              state.ApplyRecord(BTreeCore.NewPage(owner, state.ReadRecord()).SeekAt(order + 1).OpenLeaf());
                         }
                         else
                         {
                              state.ApplyRecord(null);
                         }
                    }

                    // The root at order 0 and pages that lost no entry keep their layout.
                    if (count != ReadShort() && order != 0)
                    {
                         WriteShort((short) count);
                         state = ReadCell().Clone();

                         // A negative count means every entry was dropped, so the new block and
                         // the page are both released.
                         if (count < 0)
                         {
                              owner.ModelSet.Free((CursorKey) state, size);
                              owner.ModelSet.ReleasePage(OpenLeaf());
                              return null;
                         }

                         if (count == 0)
                         {
                              // Keeps only bit 16 of the old flags and adds 8 when the remaining
                              // record's value is 64 or more.
                              int flags = (ReadNextShort() & 16) + 8 * (state.ReadValue() < 64 ? 0 : 1);
                              WriteNextShort((short) flags);
                              BTreeCore.CopyCell(OpenFooter(), state);

                              owner.ModelSet.Free((CursorKey) state, size);
                              CellRef footer = OpenFooter();
                              // Rescales the footer's second slot, so 21 becomes (21 + 11) >> 3 =
                              // 4.
                              footer.WriteShortTail((short) ((footer.ReadNextShort() + 11) >> 3));
                         }
                         else
                         {
                              Compact(size, ReadInt() > 16 * count);
                         }
                    }

                    return this;
               }
          }
     }
}
