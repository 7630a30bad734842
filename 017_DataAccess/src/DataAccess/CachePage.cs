namespace DataAccess
{
    internal abstract class CachePage
    {

        internal int pageIndex;

        /// Releases the resources held by this page.
        public abstract void Flush();

        public abstract int GetSize();

        protected CachePage()
        {
        }
    }
}
