namespace App.Messaging
{
    /// <summary>
    /// Command types of an SQLQuery for the statements the provider builds itself: every kind is
    /// sent as command text (System.Data.CommandType.Text), which is what the data access layers
    /// run as a query; 4 would mark a stored procedure.
    /// </summary>
    internal static class QueryType
    {
        public const int Select = 1;

        public const int DML = 1;

        public const int DDL = 1;

        public const int UnKnown = 1;
    }
}
