/*
 * Holds SMP session objects keyed by session ID, together with a connection string that
 * SmpTransport passes to every log call. SmpTransport finds or creates sessions here while it
 * parses packets.
 */
using System.Collections.Generic;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess {
    sealed partial class SmpSessionTable {
        private readonly string connectionString;
        /// <summary>
        /// Keyed by SID; CreateSession stores each new session under the ID it is given.
        /// </summary>
        private JavaHashtable<int, TDS.Core.SMPSessionObject> sessions = new JavaHashtable<int, TDS.Core.SMPSessionObject> { };

        public TDS.Core.SMPSessionObject CreateSession(int sid) {
            TDS.Core.SMPSessionObject sMPSessionObject = new TDS.Core.SMPSessionObject();
            // Initialize runs before the SID is set and the session is stored.
            sMPSessionObject.Initialize();
            sMPSessionObject.SID = sid;
            sessions.Put(sid, sMPSessionObject);
            return sMPSessionObject;
        }

        public TDS.Core.SMPSessionObject FindSession(int sid) {
            object result;
            // The ContainsKey check makes an unknown SID return null, which ProcessPacket treats
            // as "no session yet".
            bool flag = sessions.ContainsKey(sid);
            if (flag) {
                result = sessions.Get(sid);
            }
            else {
                result = null;
            }
            return (TDS.Core.SMPSessionObject)result;
        }

        public TDS.Core.SMPSessionObject RemoveSession(int sid) {
            return (TDS.Core.SMPSessionObject)sessions.Remove(sid);
        }

        public string GetConnectionString() {
            object obj = this.connectionString;
            string result = (string)obj;
            return result;
        }

        /// <summary>
        /// The connection string is set only here and is readonly afterwards.
        /// </summary>
        public SmpSessionTable(string fieldName) {
            connectionString = fieldName;
        }
    }
}
