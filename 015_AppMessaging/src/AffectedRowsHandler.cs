namespace App.Messaging
{
    partial class AffectedRowsHandler
    {
        /// <summary>
        /// The rows the inner query returned, in arrival order.
        /// </summary>
        private ItemList<DataRow2> mRecords;
    }
}
