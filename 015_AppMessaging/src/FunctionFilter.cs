using EvdeFen.Sql;

namespace App.Messaging
{
    /// <summary>
    /// The step of a statement's rewrite where the functions of a query can be filtered for the
    /// provider. A provider customizes it by configuring a subclass under
    /// DbOptions.CustomizedProviderFunctionFilter; the plain filter walks the statement and
    /// changes nothing. CopyOf gives a copy of the configured filter, so binding the copy to a
    /// connection (SetConnection) leaves the shared instance untouched.
    /// </summary>
    internal class FunctionFilter : SqlModifier
    {
        private ConnectionBase connection;

        public static FunctionFilter CopyOf(FunctionFilter configured)
        {
            return configured == null ? null : (FunctionFilter)configured.MemberwiseClone();
        }

        public void SetConnection(ConnectionBase connection)
        {
            this.connection = connection;
        }

        protected ConnectionBase GetConnection()
        {
            return connection;
        }
    }
}
