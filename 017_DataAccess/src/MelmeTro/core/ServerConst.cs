/*
 * Holds fixed text constants for the server plus a nested class that groups per-connection fields;
 * nothing here computes or checks values, so each field keeps its default of null, zero or false
 * until other code assigns it.
 */
using Community.CsharpSqlite.SQLiteClient;
using System;
using System.Net.Sockets;
using System.Security.Principal;
using System.Threading;
using System.ServiceProcess;
using Microsoft.VisualBasic;

namespace MelmeTro.core
{
    public class ServerConst
    {
        public const string EVDEFEN_COMPANY = "EvdeFen Software, Inc.";
        public const string EVDEFEN_PREFIX = "EvdeFen";
        public const string SERVER_NAME = "EvdeFen SQL Gateway";
        /// <summary>
        /// The Global\ prefix is the Windows convention for a named kernel object shared across all
        /// sessions rather than only the current one.
        /// </summary>
        public const string SERVER_METUX_NAME = @"Global\SQLBroker8958CDD3-FFC1-4BDB-A623-090B280777BC";

        /// <summary>
        /// Being sealed and internal, it cannot be subclassed and is reachable only within this
        /// assembly; its fields are plain mutable fields with no locking.
        /// </summary>
        internal sealed class ConnectionState2
        {
            internal DataAccess.ItemList Options;
            internal int ReadCount;
            internal long Position;
            internal bool IsClosed;
            internal bool IsRunning;
            internal string[] Headers;
            internal string[] Values;
            internal bool IsSecure;
            internal bool IsAuthenticated;
            internal int RetryCount;
            internal int Timeout;
            internal int BufferSize;
            internal int Port;
            internal int Flags;
            internal int Mode;
            internal DataAccess.DeflateCompressor Channel;
            internal App.Messaging.Inflater Session;
            internal bool HasPending;
            internal int Offset;
            internal int Length;
            internal bool IsEnabled;
            internal int Attempts;
            internal int Limit;

            /// <summary>
            /// Takes no arguments and sets nothing, so callers must assign each field they rely on
            /// after construction.
            /// </summary>
            internal ConnectionState2()
            {
            }
        }
    }
}
