namespace DataAccess
{
    /// <summary>
    /// One element filter of the namespace-aware XML filter QueryExecutor4 (015's XmlPathMatcher
    /// over 017's steps): an empty path or "/" matches every element, "@name=value" an attribute,
    /// "/a/b[2]" a path of steps, anything else a single element name. Steps are QueryParser5,
    /// the partial matches of a path ResultCursor3, the elements QueryExecutor3 frames.
    /// </summary>
    internal sealed class QueryEngine
    {
        private const int ModeAttribute = 0;
        private const int ModeNode = 1;
        private const int ModePath = 2;
        private const int ModeAll = 3;

        private int mode;
        private ByteBuffer6 sourcePath = new ByteBuffer6();
        private QueryParser5 step = new QueryParser5();
        private ItemList steps = new ItemList();
        private ItemList cursors = new ItemList();

        public QueryEngine()
        {
            Reset();
        }

        public void Reset()
        {
            mode = ModeAttribute;
            sourcePath.Clear();
            step.FlushBuffers();
            steps.Clear();
            cursors.Clear();
        }

        /// <summary>
        /// The path this filter was built from.
        /// </summary>
        public string ReadValue()
        {
            return sourcePath.GetText();
        }

        /// <summary>
        /// Parses the path; 0 on success, else the failing step's code.
        /// </summary>
        public int Execute(string path)
        {
            Reset();
            ByteBuffer6 text = new ByteBuffer6();
            text.SetText(path);
            text.Trim();
            sourcePath.SetText(path);
            int result = 0;
            if (text.GetLength() == 0 || text.EqualsText("/"))
            {
                mode = ModeAll;
            }
            else if (text.StartsWith("@"))
            {
                result = step.ParseQuery(path);
                if (result == 0)
                {
                    mode = ModeAttribute;
                }
            }
            else if (text.StartsWith("/"))
            {
                foreach (string part in path.Split('/'))
                {
                    ByteBuffer6 token = new ByteBuffer6();
                    token.SetText(part);
                    token.Trim();
                    if (token.GetLength() > 0)
                    {
                        QueryParser5 pathStep = new QueryParser5();
                        result = pathStep.ParseQuery(token.GetText());
                        if (result != 0)
                        {
                            return result;
                        }
                        steps.AppendItem(pathStep);
                    }
                }
                if (result == 0)
                {
                    mode = ModePath;
                }
            }
            else
            {
                result = step.ParseQuery(path);
                // A bare element step may not carry a position or attribute filter.
                if (step.TryAdvance() || step.HasMatches())
                {
                    result = 1;
                }
                if (result == 0)
                {
                    mode = ModeNode;
                }
            }
            return result;
        }

        public bool TryMatch(QueryExecutor3 frame)
        {
            if (mode == ModeAll)
            {
                return true;
            }
            if (mode == ModeAttribute)
            {
                return step.MatchRecord(frame);
            }
            if (mode == ModeNode)
            {
                return step.ValidateRecord(frame);
            }
            if (mode != ModePath || cursors.CountItems() == 0)
            {
                return false;
            }
            // Only the newest partial match is tested.
            ResultCursor3 cursor = (ResultCursor3)cursors.PeekLast();
            if (cursor.TakeRecord() == null)
            {
                return cursor.GetRowCount() >= steps.CountItems();
            }
            QueryParser5 current = (QueryParser5)steps.GetValueAt(cursor.GetRowCount());
            if (cursor.Matches(frame, current))
            {
                if (cursor.GetRowCount() == steps.CountItems() - 1)
                {
                    return true;
                }
                // A partial match waits for the next step below the element just matched.
                ResultCursor3 next = new ResultCursor3();
                next.SetRecord(frame);
                next.SetRowCount(cursor.GetRowCount() + 1);
                if (steps.CountItems() > cursor.GetRowCount() + 1)
                {
                    next.ExecuteStatement(((QueryParser5)steps.GetValueAt(cursor.GetRowCount() + 1)).GetText());
                }
                cursors.AppendItem(next);
            }
            return false;
        }

        /// <summary>
        /// Moves the partial matches on to a new element; a null parent is the root and restarts
        /// matching.
        /// </summary>
        public void Rebuild(QueryExecutor3 parent, QueryExecutor3 child)
        {
            if (mode != ModePath)
            {
                return;
            }
            if (parent == null)
            {
                cursors.Clear();
                ResultCursor3 cursor = new ResultCursor3();
                cursor.SetRecord(child);
                QueryParser5 first = (QueryParser5)steps.GetValueAt(0);
                bool matched = false;
                // A first step with a filter stays at step 0, so its filter is checked against the
                // root's children.
                if (first.TryAdvance() || first.HasMatches())
                {
                    cursor.SetRowCount(0);
                    matched = true;
                }
                else if (first.ValidateRecord(child))
                {
                    cursor.SetRowCount(1);
                    matched = true;
                }
                if (steps.CountItems() > 1)
                {
                    cursor.ExecuteStatement(((QueryParser5)steps.GetValueAt(1)).GetText());
                }
                if (matched)
                {
                    cursors.AppendItem(cursor);
                }
                return;
            }
            for (int index = 0; index < cursors.CountItems(); index++)
            {
                ResultCursor3 current = (ResultCursor3)cursors.GetValueAt(index);
                if (current.GetRecord() == parent)
                {
                    current.MoveNext(child);
                    // Newer partial matches belong to a subtree that has been left.
                    for (int remove = cursors.CountItems() - 1; remove > index; remove--)
                    {
                        cursors.RemoveIndex(remove);
                    }
                }
            }
        }
    }
}
