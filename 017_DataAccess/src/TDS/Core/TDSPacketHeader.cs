/*
 * Holds the fields of a packet header as public, mutable values, and nests two internal field
 * containers, ParserState and EventContext, that have no behaviour of their own. The only code
 * that runs is the static constructor. Callers read and write every field directly, so any check
 * on ranges or consistency has to happen in the calling code.
 */
using System;
using System.Net.Sockets;
using MelmeTro.core.j2cs;
using System.Threading;
using MelmeTro;
using nsoftware.core;
using MelmeTro.core;
using System.Dynamic;
using System.Configuration.Install;
using System.Linq;
using System.Xml.XPath;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Management;

namespace TDS.Core
{
public class TDSPacketHeader {
  /// <summary>
  /// type, status and packetId are 16-bit signed and window is one byte (0 to 255), so assigning a
  /// wider value needs an explicit cast that truncates silently; for example, (short)40000 stores
  /// -25536.
  /// </summary>
  public short type;
  public short status;
  public int _length;
  public int spid;
  public short packetId;
  public byte window;
  /// <summary>
  /// The runtime runs this at most once per application domain, before the first instance is
  /// created or any static member is used; if RegisterResourceResolver throws, later uses of the
  /// type throw TypeInitializationException.
  /// </summary>
  static TDSPacketHeader()
  {
          DataAccess.QueryNormalizer2.RegisterResourceResolver();
  }
  /// <summary>
  /// The constructor assigns nothing, so every field starts at its default: null for references, 0
  /// for numbers, false for flags and '\0' for Delimiter. Callers must set whatever they rely on
  /// before use.
  /// </summary>
  internal sealed class ParserState
  {
                      internal string Label;
                      internal int Offset;
                      internal JavaHashtable Attributes;
                      internal JavaHashtable Headers;
                      internal JavaArrayList Items;
                      internal JavaArrayList Pending;
                      internal JavaHashtable Lookup;
                      internal bool IsNested;
                      internal char Delimiter;
                      internal bool IsQuoted;
                      internal bool IsEscaped;
                      internal bool IsClosed;
                      internal bool IsEmpty;
                      internal string Prefix;
                      internal int Depth;
                      internal int Column;
                      internal bool HasValue;
                      internal bool IsOpen;
                      internal int Line;
                      internal string Separator;
                      internal bool IsRoot;
                      internal int Position;
                      internal JsonWriter2 Writer;
                      internal string Name;
                      internal int Length;
                      internal int Capacity;
                      internal string Value;
                      internal int Remaining;
                      internal bool IsComplete;
                      internal bool IsValid;
                      internal bool IsStreaming;
                      internal bool IsCompressed;
                      internal JavaHashtable Options;
                      internal IErrorParser ErrorParser;
                      internal ByteBuffer Buffer;
                      internal ByteBuffer Scratch;
                  internal ParserState()
                  {
                  }
  }

  /// <summary>
  /// Sealed and internal, so only this assembly can create it and nothing can derive from it; like
  /// ParserState, its fields start at their defaults until the caller sets them.
  /// </summary>
  internal sealed class EventContext
  {
                      internal DataAccess.ParseStack Source;
                      internal int Retries;
                     internal  int Timeout;
                      internal string Endpoint;
                      internal int Port;
                      internal bool IsSecure;
                      internal int BufferSize;
                      internal bool IsAsync;
                      internal bool IsTracing;
                      internal char Terminator;
                      internal bool IsConnected;
                     internal bool IsAuthenticated;
                      internal bool CanRead;
                      internal bool CanWrite;
                      internal bool IsDisposed;
                      internal bool KeepAlive;
                      internal string Host;
                      internal DataAccess.ByteBuffer6 Credentials;
                      internal int Attempts;
                      internal bool UseProxy;
                      internal IJsonpEvents Events;
                  internal EventContext()
                  {
                  }
  }
}
}
