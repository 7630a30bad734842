namespace App.Messaging
{
    /// <summary>
    /// The rows a join source produced for the current block.
    /// </summary>
    internal interface IRowSource2
    {
        ItemList<IEvaluationContext> GetOutput();
    }
}
