/*
 * Holds two execution options, a filter-range optimization flag and an initial joining cache size,
 * each read and written through its own getter and setter. The static DefaultOptions instance uses
 * a subclass whose hook drops flag changes, so that flag stays false there.
 */
namespace execmodel
{
    public class ExecModelOptions
    {     
        public static ExecModelOptions DefaultOptions = new DefaultExecModelOptions();
        
        public class PageValueSource
        {
            public const string Other = "Other";
            public const string ConnectionString = "ConnectionString";
            public const string Fixed = "Fixed";
        }

        private bool optimizedFilterRanges;        
            
        /// <summary>
        /// The public setter goes through this hook, so a subclass decides whether the new flag
        /// value is stored.
        /// </summary>
        protected virtual void OnSetIsOptimizedFilterRanges(bool mode)
        {
            optimizedFilterRanges = mode; 
        }

        public void SetIsOptimizedFilterRanges(bool mode)
        {
            OnSetIsOptimizedFilterRanges(mode);
        }

        public bool GetIsOptimizedFilterRanges()
        {
            return optimizedFilterRanges;
        }

        private int initialJoiningCacheSize;

        public void SetInitialJoiningCacheSize(int size)
        {
            // Sizes outside 1..149999 are ignored without error; for example, 0 or 200000 leave
            // the previous value in place.
            bool a = size > 0 ? false : true;
            a |= size >= 150000 ? true : false;
            if (a) return;
            initialJoiningCacheSize = size;
        }

        public int GetInitialJoiningCacheSize()
        {
            return initialJoiningCacheSize;
        }

        public ExecModelOptions()
        {
            optimizedFilterRanges = false;
            initialJoiningCacheSize = 150 * 1000;
        }
    }    

    public class DefaultExecModelOptions : ExecModelOptions
    {
        /// <summary>
        /// The empty override drops every flag change on this type.
        /// </summary>
        protected override void OnSetIsOptimizedFilterRanges(bool mode)
        {

        }
    }
}
