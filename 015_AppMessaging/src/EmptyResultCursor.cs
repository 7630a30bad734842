using EvdeFen.Sql;

namespace App.Messaging
{
    /// <summary>
    /// A result set that holds no rows.
    /// </summary>
    internal class EmptyResultCursor : ResultSetBase
    {

        public EmptyResultCursor() : base()
        {
        }

        public override bool Previous()
        {
            return false;
        }

        public override bool Next()
        {
            return false;
        }

        /// <summary>
        /// Moves the cursor with the specified index. </summary>
        /// <param name="index">
        ///        the absolute index to move the pointer to </param>
        /// <returns> true if successful and false otherwise. </returns>
        public override bool Absolute(int index)
        {
            return false;
        }

        public override int CountRemaining()
        {
            return 0;
        }

        public override ResultSetBase CloneResult()
        {
            EmptyResultCursor scm = new EmptyResultCursor();
            this.CopyTo(scm);
            return scm;
        }
        public override void AddNextPageWatcher(EvdeFen.Sql.INextPageWatcher callback)
        {
        }
    }
}
