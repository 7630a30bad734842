namespace App.Messaging
{
    /// <summary>
    /// The key values of a hash bucket together with the rows stored under them; the rows are
    /// walked with ResetCursor and NextRow.
    /// </summary>
    internal interface RowSet : IEvaluationContext
    {
        void ResetCursor();

        IEvaluationContext NextRow();

        void AddRow(IEvaluationContext row);

        void AddValue(IValue value);
    }
}
