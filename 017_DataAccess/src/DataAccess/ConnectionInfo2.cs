/*
 * Holds the server identity fields that DaemonService.CreateSession copies into every new
 * session's ConnectionInfo, plus a nested holder for a function resolver.
 */
using EvdeFen.Sql;

namespace DataAccess
{
    internal sealed class ConnectionInfo2
    {
        public string DisplayName = "evdefen";
        /// <summary>
        /// Copied unchanged into each session's ConnectionInfo.Status.
        /// </summary>
        public short	Status		        = 0;
		/// <summary>
        /// version Information. 
        /// </summary>
        public int  Timeout  =  0x0B000834;
		/// <summary>
        /// server productname. 
        /// </summary>
        public string Server  = "Microsoft SQL Server 2012 - 11.0.5058.0 (X64)";

        internal sealed class ResolverHolder
        {
            /// <summary>
            /// Starts as null, and nothing in this file assigns it.
            /// </summary>
            internal IFunctionResolver resolver;
        }
    }
}
