namespace App.Messaging
{
    abstract partial class SqlRequestHandlerBase
    {
        /// <summary>
        /// Rows a write handler kept from the reply, reported afterwards as the affected rows.
        /// </summary>
        protected internal ItemList<DataRow2> resultRecords;

        /// <summary>
        /// The request item Configure copies from the input; the handlers read it under these names
        /// as well.
        /// </summary>
        protected internal DataRow2 requestItem
        {
            get { return properties; }
        }

        protected internal DataRow2 input
        {
            get { return properties; }
        }

        protected internal ItemList<DataRow2> records
        {
            get { return resultRecords; }
        }
    }
}
