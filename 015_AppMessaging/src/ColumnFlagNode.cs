namespace App.Messaging
{
    /// <summary>
    /// An aggregate node: Prepare binds it to the cell of a group row before the group's rows are
    /// folded in.
    /// </summary>
    internal interface ColumnFlagNode
    {
        void Prepare(IEvaluationContext context, int index, bool skipCounting);

        bool IsSumState();

        bool IsCountStar();

        IEvaluationContext GetRowSource();
    }
}
