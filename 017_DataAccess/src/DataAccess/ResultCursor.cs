/*
 * Splits text into tokens, picks one IP address for a host name, and lists the local interface
 * addresses a socket control call reports. ResultCursor steps through a list by index.
 * StringResultCursor overrides its HasNext and ReadNext to walk a string instead: HasNext stores
 * where the next token starts, and ReadNext reuses that start unless the delimiters have changed
 * since. HostAddressResolver tries the host as an address literal before doing a lookup.
 * AddressCollector copies the control call's output into unmanaged memory and reads a counted list
 * of address entries from it. Each class's static constructor calls
 * QueryNormalizer2.RegisterResourceResolver before the class is first used.
 */
namespace DataAccess
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Collections;
    using System.Runtime.InteropServices;

    internal sealed class CursorException : Exception
    {
        internal CursorException() : base(ReturnValueCommand.DecodeTableEntry(1079389050, 21, 4, 7L)) { }
        static CursorException()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
    internal class ResultCursor
    {
        private int position = 0;
        private ArrayList items = null;
        internal int Total;
        internal int Current;
        internal bool Finished = false;
        /// <summary>
        /// Returns the item at position and then increments position. It throws CursorException
        /// when the list is null or already read to the end, so callers check HasNext first.
        /// </summary>
        public virtual object ReadNext()
        {
            if (items == null || position >= BufferedState.CountItems<System.Collections.ArrayList>(items, 174, 'É'))
                throw new CursorException();
            return MemoryWrapper.GetListItem<System.Collections.ArrayList>(items, position++, 627, 551);
        }
        /// <summary>
        /// Runs the same bounds test as ReadNext but does not move position.
        /// </summary>
        public virtual bool HasNext()
        {
            if (items == null) return false;
            if (position >= BufferedState.CountItems<System.Collections.ArrayList>(items, 515, 'ɤ')) return false;
            return true;
        }
        static ResultCursor()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
    /// <summary>
    /// Tokenizes text by single delimiter characters. For "a,,b" with delimiter ",", the tokens are
    /// "a" and "b". With returnDelimiters set they are "a", ",", "," and "b", because each
    /// delimiter then comes back as a one-character token.
    /// </summary>
    internal sealed class StringResultCursor : ResultCursor
    {
        /// <summary>
        /// currentPosition is the index just past the last token returned. newPosition is -1 when
        /// no lookahead is stored, otherwise the start index that Advance found.
        /// </summary>
        private int currentPosition = 0;
        private int newPosition = -1;
        private string text;
        private bool returnDelimiters;
        private MelmeTro.Formatters.round2.TokenizerState state = new MelmeTro.Formatters.round2.TokenizerState();
        /// <summary>
        /// Stores the highest character code among the delimiters, which the scans use as a quick
        /// filter. For delimiters " \t\n" it is the space, since tab and newline have lower codes.
        /// Null delimiters give 0.
        /// </summary>
        private void SetMaxDelimiter()
        {
            if (state.Delimiters == null)
            {
                state.MaxDelimiter = (char)0;
                return;
            }
            char max = (char)0;
            for (int i = 0; i < execmodel.ExistsExecutor.ParseOrLength<string>(state.Delimiters, 'ɧ', 'ɓ'); i++)
            {
                char c = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(state.Delimiters, i, 'ɔ', 570);
                if (max < c)
                    max = c;
            }
            state.MaxDelimiter = max;
        }
        /// <summary>
        /// A null source is replaced by a string from DecodeStringAlternate, and Total is set from
        /// the source text. SetMaxDelimiter must run after Delimiters is set, or the filter would
        /// not match the delimiter list.
        /// </summary>
        internal StringResultCursor(string source, string delimiters, bool returnDelims)
        {
            state.DelimitersChanged = false;
            if (source == null) source = ResponseParser.DecodeStringAlternate(2, 333513040, 'ª');
            text = source;
            base.Total = execmodel.ExistsExecutor.ParseOrLength<string>(source, 't', '@');
            state.Delimiters = delimiters;
            returnDelimiters = returnDelims;
            SetMaxDelimiter();
        }
        internal StringResultCursor(string source, string delimiters) : this(source, delimiters, false) { }
        internal StringResultCursor(string source) : this(source, ReturnValueCommand.DecodeTableEntry(1079389105, 5, 1, 15L), false) { }
        /// <summary>
        /// Returns the first index at or after startPosition that is not a delimiter, or Total if
        /// none is found. When returnDelimiters is set the loop never runs and startPosition comes
        /// back unchanged, because delimiters are then tokens themselves.
        /// </summary>
        private int SkipDelimiters(int startPosition)
        {
            int position;
            char c;
            if (state.Delimiters == null)
                throw new System.NullReferenceException();
            for (position = startPosition; !returnDelimiters && position < base.Total; position++)
            {
                c = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(text, position, 'ȁ', 623);
                // Any character above the largest delimiter cannot be a delimiter, so the
                // comparison with state.MaxDelimiter skips the list search for most text characters.
                if (c > state.MaxDelimiter || Sha256Variant.IndexOfChar<string>(state.Delimiters, c, 666, 748) < 0) break;
            }
            return position;
        }
        /// <summary>
        /// Returns the exclusive end of the token that starts at startPosition. If the token would
        /// be empty and delimiters are returned, it consumes exactly one delimiter. In "a,,b"
        /// starting at 1, the loop stops at 1 and the extra step moves the end to 2. The read at
        /// position is in range because ReadToken has checked that it is below Total.
        /// </summary>
        private int ScanToken(int startPosition)
        {
            int position;
            char c;
            for (position = startPosition; position < base.Total; position++)
            {
                c = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(text, position, 'Ρ', 975);
                if (c <= state.MaxDelimiter && Sha256Variant.IndexOfChar<string>(state.Delimiters, c, 843, 829) >= 0) break;
            }
            if (returnDelimiters && startPosition == position)
            {
                c = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(text, position, 'Ξ', 1008);
                if (c <= state.MaxDelimiter && Sha256Variant.IndexOfChar<string>(state.Delimiters, c, 161, 215) >= 0) position++;
            }
            return position;
        }
        /// <summary>
        /// Stores the next token start in newPosition so ReadToken does not scan again. For "a,,"
        /// after "a", SkipDelimiters reaches 3, which equals Total, so it returns false.
        /// </summary>
        internal bool Advance()
        {
            newPosition = SkipDelimiters(currentPosition);
            return newPosition < base.Total;
        }
        /// <summary>
        /// Uses the stored start only if one exists and the delimiters are unchanged, and then
        /// clears it. It throws a plain Exception when only delimiters remain. The token runs from
        /// start for currentPosition - start characters.
        /// </summary>
        internal string ReadToken()
        {
            int start;
            currentPosition = (newPosition >= 0 && !state.DelimitersChanged) ? newPosition : SkipDelimiters(currentPosition);
            state.DelimitersChanged = false;
            newPosition = -1;
            if (currentPosition >= base.Total)
                throw new Exception();
            start = currentPosition;
            currentPosition = ScanToken(currentPosition);
            return QueryFormatter.ExtractSegment<string>(text, start, currentPosition - start, 858, 867);
        }
        /// <summary>
        /// Unlike the base version, this moves the tokenizer state by setting newPosition.
        /// </summary>
        public override bool HasNext()
        {
            return this.Advance();
        }
        public override Object ReadNext()
        {
            return ReadToken();
        }
        static StringResultCursor()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
        internal sealed class ParserState
        {
            internal EvdeFen.Sql.SqlParser Parser;
            internal MelmeTro.core.j2cs.JavaHashtable<string, MelmeTro.core.ColumnCollection> Table;
        }
    }
    /// <summary>
    /// Thrown by ResolveAddress when a host lookup returns no addresses.
    /// </summary>
    internal sealed class ResolveException : Exception
    {
        internal ResolveException() : base(ReturnValueCommand.DecodeTableEntry(1079389112, 13, 0, 10L)) { }
        static ResolveException()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
        internal sealed class ExecutionContext
        {
            internal int Attempts = 0;
            internal execmodel.IDataAccessExt Accessor = null;
            internal EvdeFen.Sql.IDataAccess DataAccess = null;
            internal execmodel.ICompilationResult Compilation = null;
        }
    }
    internal sealed class HostAddressResolver
    {
        /// <summary>
        /// A null or empty host is replaced by the result of GetHostNameSafe. Resolution asks for
        /// an IPv4 address.
        /// </summary>
        internal static IPAddress ParseAddress(string host)
        {
            Object result;
            if (null == host || execmodel.ExistsExecutor.ParseOrLength<string>(host, '́', '̵') == 0)
                host = QueryExecutor4.GetHostNameSafe(2, 117);
            result = ResolveAddress(host, false);
            return result as IPAddress;
        }
        private static IPAddress ResolveAddress(string host, bool preferIPv6)
        {
            IPAddress parsed = null;

            if (IdleTask.TryParseAddress<string>(host, ref parsed, 735, 674))
                return parsed;
            IPHostEntry entry = Converter2.GetHostEntry<string>(host, 'ǐ', 'ǿ') as IPHostEntry;
            if (MelmeTro.core.QueryResultSet.HostProxies.GetAddressList<IPHostEntry>(entry, 1018, 937).Length <= 0)
                throw new ResolveException();
            foreach (IPAddress candidate in MelmeTro.core.QueryResultSet.HostProxies.GetAddressList<IPHostEntry>(entry, 86, 5))
            {
                if (EvdeFen.Functions.LOG10.GetAddressFamily<IPAddress>(candidate, 'ū', 330) != (preferIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
                    continue;

                return candidate;
            }
            return entry.AddressList[0];
        }
        /// <summary>
        /// Resolves a fixed host string from DecodeStringAlternate through ParseAddress.
        /// </summary>
        internal static IPAddress GetLocalAddress()
        {
            Object result = ParseAddress(ResponseParser.DecodeStringAlternate(1, 333513043, '&'));
            return result as IPAddress;
        }
        static HostAddressResolver()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
    internal sealed class AddressCollector
    {
        /// <summary>
        /// After the control call, the first Int32 in the buffer is the entry count. Entries start
        /// at the offset from GetPointerSize, and each is two pointers wide. The first pointer of
        /// each entry points to a socket address. IPv4 bytes sit at offset 4 of that address; IPv6
        /// bytes sit at offset 8, with the scope id at offset 24. With 8-byte pointers and a
        /// starting offset of 8, entries are read at 8, 24 and 40.
        /// </summary>
        internal static ArrayList CollectAddresses(bool useIPv6)
        {
            IntPtr buffer = ProxyFormula.AllocUnmanaged(2048, 531, 585);
            ArrayList addresses = new ArrayList();
            Socket socket = useIPv6 ? new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.IP) : new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
            // This array is the same 2048 bytes as the unmanaged buffer, so copying output.Length
            // bytes fits.
            var output = new byte[2048];
            ReportWriter.ControlSocket<Socket>(socket, 1207959574, new byte[0], output, 'ù', 134);
            EmptyBufferedResultSet.CopyToNative(output, 0, buffer, output.Length, 518, 514);
            var count = JweEncrypter.ReadInt32At(buffer, 0, 995, 'Α');
            int offset = ChannelRouter2.GetPointerSize('Ό', 978);

            for (var i = 0; i < count; i++)
            {
                IntPtr socketAddress = MelmeTro.Formatters.xmlencode.ReadIntPtr(new IntPtr(ClientBase.PointerToLong(ref buffer, '˞', 'ʼ') + offset), 191, 165);
                if (useIPv6)
                {
                    Byte[] bytes = new byte[16];
                    for (int j = 0; j < bytes.Length; j++)
                        bytes[j] = UnmanagedKeyLoader.ReadUnmanagedByte(socketAddress, 8 + j, '̺', 881);

                    var address = new IPAddress(bytes);
                    MelmeTro.Formatters.yuibutton.SetScopeId<System.Net.IPAddress>(address, JweEncrypter.ReadInt32At(socketAddress, 24, 753, 'ʃ'), 14, 78);
                    addresses.Add(address);
                }
                else
                {
                    Byte[] bytes = new byte[4];
                    for (int j = 0; j < bytes.Length; j++)
                        bytes[j] = UnmanagedKeyLoader.ReadUnmanagedByte(socketAddress, 4 + j, 'ȕ', 606);
                    var address = new IPAddress(bytes);
                    addresses.Add(address);
                }
                offset += IntPtr.Size * 2;
            }
            // The buffer can be freed here because every IPAddress was built from bytes already
            // copied into managed arrays.
            Marshal.FreeHGlobal(buffer);
            return addresses;
        }
        static AddressCollector()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
