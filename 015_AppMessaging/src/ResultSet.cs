namespace App.Messaging
{
    /// <summary>
    /// A node of a statement tree: Dispatch hands the node to a builder, GetInner gives the node
    /// it is nested in (null at the top).
    /// </summary>
    internal interface ResultSet<T>
    {
        void Dispatch<TResult>(IResultBuilder<TResult, T> builder);

        ResultSet<T> GetInner();
    }
}
