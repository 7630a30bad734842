using System;
using MelmeTro.core;
using DataAccess;
using TDS.Core;
using nsoftware.IPWorks;
using nsoftware.IPWorksSSH;
using ECertMgr = nsoftware.IPWorks.ECertMgr;
using MelmeTro.core.j2cs;

namespace MelmeTro.Formatters
{
    public partial class yuirte
    {
        #region Nested type: ConnectionState2
        /// <summary>
        /// Holder for connection-related fields with no behaviour of its own. Nothing in this class
        /// reads or writes it.
        /// </summary>
        internal sealed class ConnectionState2
        {
            internal byte[] RowBuffer;
            internal bool IsBuffered;
            internal bool IsDirty;
            internal ConnectionBase Options;
            internal ByteStream Arguments;
            internal string ServerName;
            internal ByteStream Parameters;
            internal nsoftware.core.IMimeEvents MimeEvents;
            internal bool IsEnabled;
            internal bool IsReadOnly;
            internal bool IsCached;
            internal bool IsLoaded;
            internal bool IsOpen;
            internal string CacheKey;
            internal string ConnectionString;
        }
        #endregion
    }
}
