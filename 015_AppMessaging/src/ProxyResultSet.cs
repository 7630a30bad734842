/*
 * Wraps a result set so that a caller-supplied action runs on each row as it is reached. A finish
 * action runs on close, or when that row action fails. Every reading call is forwarded to the
 * wrapped set, and only forward iteration is supported.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
    /// <summary>
    /// Wrapper ResultSet, that calls a proxy method while iterating on results.
    /// </summary>
    internal sealed class ProxyResultSet : IResultSet
    {
        private IResultSet innerResultSet;
        private Action<IResultSet> rowAction;
        /// <summary>
        /// closeAction and errorAction hold the same onFinish delegate; its bool tells the two uses
        /// apart, true on close and false on failure.
        /// </summary>
        private Action<bool> closeAction;
        private Action<bool> errorAction;

        // wrapper that invokes proxy method when next is called.
        public ProxyResultSet(IResultSet resultSet, Action<IResultSet> onRow, Action<bool> onFinish) : base()
        {
            innerResultSet = resultSet;
            rowAction = onRow;
            this.errorAction = closeAction = onFinish;
        }

        private ProxyResultSet() : base()
        {
        }

        public bool Previous()
        {
            return false;
        }

        public bool Next()
        {
            // The inner set advances before any callback, so a failure of Next itself is not
            // wrapped and skips errorAction.
            bool result = innerResultSet.Next();

            try
            {
                if (result && rowAction != null)
                {
                    rowAction(innerResultSet);
                }
            }
            catch (Exception ex)
            {
                // A failure of the finish action itself is ignored, so the row action's error is
                // the one reported.
                try
                {
                    if (errorAction != null)
                    {
                        errorAction(false);
                    }
                }
                catch (Exception)
                {
                }

                // A later Close calls the same delegate again with true, so onFinish may run
                // twice.
                throw new MirorelException("ProxyResultSet", MailException.GetMessage(ex));
            }

            return result;
        }

        /// <summary>
        /// Like Previous, this does no positioning and always reports false.
        /// </summary>
        public bool Absolute(int row)
        {
            return false;
        }

        public void Close()
        {
            try
            {
                if (closeAction != null)
                {
                    // The finish action runs before the inner set is closed.
                    closeAction(true);
                }

                innerResultSet.Close();
            }
            catch (Exception e)
            {
                throw new MirorelException("ProxyResultSet", MailException.GetMessage(e));
            }
        }

        public ColumnInfo[] GetMetadata()
        {
            return innerResultSet.GetMetadata();
        }

        public Object GetValue(int columnIndex)
        {
            return innerResultSet.GetValue(columnIndex);
        }

        public Object GetValue(int rowIndex, int columnIndex)
        {
            return innerResultSet.GetValue(rowIndex, columnIndex);
        }

        public int GetColumnCount()
        {
            return innerResultSet.GetColumnCount();
        }

        public int GetRowsAffected()
        {
            return innerResultSet.GetRowsAffected();
        }

        public void AddNextPageWatcher(INextPageWatcher watcher)
        {
            innerResultSet.AddNextPageWatcher(watcher);
        }
    }
}
