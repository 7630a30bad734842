/*
 * Presents several result sets as one stream of rows, moving to the next set in order when the
 * current one runs out. Only one set is active at a time, tracked by currentIndex, and every read,
 * metadata and count call is delegated to it. rowIndex counts moves across all sets and stays -1
 * until the first successful Next.
 */
namespace App.Messaging;

using System;
using System.Data;
using EvdeFen.Sql;

class ChainedResultSet : IResultSet {

    private ItemList2<IResultSet> resultSets = new ItemList2<IResultSet>();
    private int currentIndex;
    private int rowIndex = -1;

    public ChainedResultSet() {
    }

    public void AddResultSet(IResultSet result) {
        if (result == null) {
            throw new MirorelException("MultipleResultSet", "The result set can be null");
        }
        resultSets.Add(result);
    }

    /// <summary>
    /// Advances currentIndex by one and returns the set it now points at. Example: at index 0 of
    /// three sets, it returns set 1 and leaves currentIndex at 1. At the last set it returns null
    /// and leaves the index unchanged.
    /// </summary>
    private IResultSet NextResultSet() {
        if (currentIndex + 1 < resultSets.Size()) {
            return resultSets.Get(currentIndex++ + 1);
        }
        return null;
    }

    private IResultSet PreviousResultSet() {
        if (currentIndex - 1 >= 0) {
            return resultSets.Get(currentIndex-- - 1);
        }
        return null;
    }

    public bool Previous() {
        try {
            // Walks backward the same way Next walks forward; it requires at least one added set.
            bool moved = resultSets.Get(currentIndex).Previous();
            if (!moved) {
                do {
                    IResultSet previous = PreviousResultSet();
                    if (previous == null) {
                        break;
                    }
                    moved = previous.Previous();
                } while (!moved);
            }
            if (moved) {
                rowIndex--;
            }
            return moved;
        } catch (Exception ex) {
            throw new MirorelException("MultipleResultSet", MailException.GetMessage(ex));
        }
    }

    public bool Next() {
        try {
            // An empty chain reports no row. Sets that yield nothing are skipped one after another
            // until one moves or the list ends, which leaves currentIndex on the last set tried.
            bool moved = resultSets.Size() > 0 && resultSets.Get(currentIndex).Next();
            if (!moved) {
                do {
                    IResultSet next = NextResultSet();
                    if (next == null) {
                        break;
                    }
                    moved = next.Next();
                } while (!moved);
            }
            if (moved) {
                rowIndex++;
            }
            return moved;
        } catch (Exception ex) {
            throw new MirorelException("MultipleResultSet", MailException.GetMessage(ex));
        }
    }

    public bool Absolute(int row) {
        try {
            // Positions only within the active set; row is not translated across earlier sets, and
            // rowIndex takes the given value as it is.
            bool moved = resultSets.Get(currentIndex).Absolute(row);
            if (moved) {
                rowIndex = row;
            }
            return moved;
        } catch (Exception ex) {
            throw new MirorelException("WrapperResultSet", MailException.GetMessage(ex));
        }
    }

    public void Close() {
        try {
                    // Closes each added set in order; the first failure is wrapped and ends the
                    // loop.
                    foreach (Object result in resultSets)
            {
                ((IResultSet)result).Close();
            }
        } catch (Exception ex) {
            throw new MirorelException("WrapperResultSet", MailException.GetMessage(ex));
        }
    }

    public ColumnInfo[] GetMetadata()
    {
        ColumnInfo[] columns;
        try {
            if (resultSets.Size() <= 0) {
                columns = new MetaInfo[0];
                return columns;
            }
            columns = resultSets.Get(currentIndex).GetMetadata();
        } catch (Exception ex) {
            throw new MirorelException("WrapperResultSet", MailException.GetMessage(ex));
        }
        return columns;
    }

    public object GetValue(int column)
    {
        // Reading needs a prior successful Next; after that, values come from whichever set is
        // active.
        if (rowIndex == -1) {
            throw new MirorelException("WrapperResultSet", ErrorFactory2.Format("You must iterate through the result set and check for the next row before reading from it.", new object[]{}));
        }
        try {
            return resultSets.Get(currentIndex).GetValue(column);
        } catch (Exception ex) {
            throw new MirorelException("WrapperResultSet", MailException.GetMessage(ex));
        }
    }

    public object GetValue(int column, int dataType)
    {
        if (rowIndex == -1) {
            throw new MirorelException("WrapperResultSet", ErrorFactory2.Format("You must iterate through the result set and check for the next row before reading from it.", new object[]{}));
        }
        try {
            return resultSets.Get(currentIndex).GetValue(column, dataType);
        } catch (Exception ex) {
            throw new MirorelException("WrapperResultSet", MailException.GetMessage(ex));
        }
    }

    public int GetColumnCount()
    {
        return resultSets.Get(currentIndex).GetColumnCount();
    }

    public int GetRowsAffected()
    {
        return resultSets.Get(currentIndex).GetRowsAffected();
    }

    public void AddNextPageWatcher(INextPageWatcher watcher)
    {
    }

}
