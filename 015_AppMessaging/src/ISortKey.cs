namespace App.Messaging
{
    /// <summary>
    /// Key of a row stored in a sorted row index. Keys are linked in key order, so a range of
    /// rows is walked by following GetNext.
    /// </summary>
    internal interface ISortKey : IEvaluationContext
    {
        int CompareKey(ISortKey other);

        ISortKey GetNext();

        void SetNext(ISortKey key);
    }
}
