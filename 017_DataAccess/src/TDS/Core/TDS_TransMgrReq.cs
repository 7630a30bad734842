/*
 * Mutable transaction manager request that holds headers, request type, isolation level,
 * transaction name, flags and payload in public fields. It also has a static helper that turns a
 * request type code into a readable name.
 */
using System;

namespace TDS.Core
{
    /// <summary>
    /// Note: ALL_HEADERS, or TRANSACTION_DESCRIPTOR should be included
    /// Not necessary for CreateInstance request
    /// </summary>
    public class TDS_TransMgrReq
    {
        public TDS_ALL_HEADERS Headers;
        public short RequestType;
        public byte IsolationLevel;
        public byte[] XACT_NAME;
        public byte XACT_FLAGS;
        public byte[] Payload;

        /// <summary>
        /// Codes 0, 1 and 5 through 9 map to names; any other code, for example 2, yields "Unknown
        /// request type 2".
        /// </summary>
        public static String GetTranTypeName(short requestType)
        {
            return (requestType == 0) ? "TM_GET_DTC_ADDRESS" :
                (requestType == 1) ? "TM_PROPAGATE_XACT" :
                (requestType == 5) ? "TM_BEGIN_XACT" :
                (requestType == 6) ? "TM_COMMIT_XACT" :
                (requestType == 7) ? "TM_ROLLBACK_XACT" :
                (requestType == 8) ? "TM_SAVE_XACT" :
                (requestType == 9) ? "TM_COMMIT_XACT_XPRESOLVE" :
                String.Format("Unknown request type {0}", requestType);
        }
    }
}
