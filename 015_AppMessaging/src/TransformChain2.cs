namespace App.Messaging
{
    internal partial class TransformChain2
    {
        /// <summary>
        /// The row steps, applied in the order they were added.
        /// </summary>
        private ItemList<ITransform> transforms;
    }
}
