/*
 * Wraps a TCP Socket for BufferedSocketConnection: it keeps remote and local endpoint settings and
 * socket options in fields, and applies them to the live socket when it can. Host names that are
 * not IP literals are resolved on a background task while the setter pumps Host.DoEvents. A
 * per-lookup token object lets a stale resolver see that its request was dropped. StartConnect
 * creates or adopts the socket and connects on a task, which ends in OnConnectCompleted; that
 * applies the stored options and starts receiving. OnDataReady posts ReceiveAsync calls into the
 * ring buffer, and SendRaw loops over partial sends, falling back to a polling task on
 * would-block. SyncRoot guards the shared socket and buffer state.
 */
using System.Net.Sockets;
using System;
using System.Net;
namespace App.Messaging
{
internal class TcpConnection : BufferedSocketConnection , IValueAccessor {
/// <summary>
/// Identifies the current remote lookup; it is replaced on each SetLabel and cleared when the wait
/// ends, so an older task that sees a different token does nothing.
/// </summary>
private object remoteResolveToken = null;
private IPAddress remoteAddress = null;
private object localResolveToken = null;
private IPAddress localAddress = null;
private int remotePort = 0;
private string remoteHost = "";
private bool useIPv6 = false;
/// <summary>
/// 0 prefers IPv4, 1 prefers IPv6, and 2 follows the family of the resolved remote address;
/// SetOrdinal accepts only these.
/// </summary>
private int ipVersion = 0;
private int localPort = 0;
private string localHost = "";
/// <summary>
/// Default is 65536 bytes when GetPlatformVersion is below 6, otherwise 1048576 (0x10 &lt;&lt;
/// 0x10).
/// </summary>
private int receiveBufferSize = ByteConstants.GetPlatformVersion() < 6 ? 0x1 << 0x10 : 0x10 << 0x10;
/// <summary>
/// Default is 65536 bytes when GetPlatformVersion is below 6, otherwise 262144 (0x4 &lt;&lt; 0x10).
/// </summary>
private int sendBufferSize = ByteConstants.GetPlatformVersion() < 6 ? 0x1 << 0x10 : 0x4 << 0x10;
private int lingerTime = 0;
private bool linger = true;
private int keepAliveTime = 0;
private int keepAliveInterval = 0;
private bool noDelay = false;
private bool keepAlive = false;
/// <summary>
/// True while ConnectSocket is binding or connecting; OnReset uses it to skip shutdown of a socket
/// that never connected.
/// </summary>
private bool connecting = false;
internal TcpConnection(ArchiveEntryBase owner, Socket socket, object state) : base(owner,socket,state) {
}
/// <summary>
/// Reports the live remote endpoint address when there is one, and falls back to the configured
/// host string otherwise.
/// </summary>
public string GetLabel() {
lock ( SyncRoot ) {
if ( CurrentSocket != null && CurrentSocket.RemoteEndPoint != null ) {
try {
return Convert.ToString(((IPEndPoint)CurrentSocket.RemoteEndPoint).Address);
} catch ( Exception ex ) {
throw new MailException(ex);
}
}
return remoteHost;
}
}
/// <summary>
/// An IP literal is taken as is; in mode 2 it also sets the preferred family, and it drops a local
/// address of the other family. Any other name is resolved by ResolveRemoteHost while this thread
/// pumps events.
/// </summary>
public void SetLabel(string value) {
lock ( SyncRoot ) {
if ( CurrentSocket != null  ) {
throw new MailException( 101, "Cannot change the RemoteHost at this time. A connection is in progress." );
}
// Null is stored as an empty string, and an empty host leaves remoteAddress null, so StartConnect
// will refuse to connect.
remoteHost = value != null ? value : "";
remoteAddress = null;
if ( remoteHost.Length == 0 ) {
return;
}
if ( IPAddress.TryParse(remoteHost, out remoteAddress ) ) {
if ( ipVersion == 2 ) {
useIPv6 = remoteAddress.AddressFamily == AddressFamily.InterNetworkV6;
if ( localAddress != null && localAddress.AddressFamily != remoteAddress.AddressFamily ) {
localAddress = null;
}
}
return;
}
remoteAddress = null;
remoteResolveToken = new object();
try {
Host.BeginWait();
System.Threading.Tasks.Task.Run(() => ResolveRemoteHostTask( ) );
// This loop ends when the resolver sets remoteAddress or stores a failure in PendingError.
while ( remoteAddress == null && ((PlatformInfo)Host).PendingError == null  ) {
Host.DoEvents();
}
} finally {
remoteResolveToken = null;
}
return;
}
}
public int GetSizeValue() {
lock ( SyncRoot ) {
if ( CurrentSocket != null && CurrentSocket.RemoteEndPoint != null ) {
try {
return Convert.ToInt32(((IPEndPoint)CurrentSocket.RemoteEndPoint).Port);
} catch ( Exception ex ) {
throw new MailException(ex);
}
}
return remotePort;
}
}
/// <summary>
/// Live local address when there is one, then the configured local host, then the machine's own
/// host name.
/// </summary>
public string GetTextValue() {
lock ( SyncRoot ) {
if ( CurrentSocket != null && CurrentSocket.LocalEndPoint != null ) {
try {
return Convert.ToString(((IPEndPoint)CurrentSocket.LocalEndPoint).Address);
} catch ( Exception ex ) {
throw new MailException(ex);
}
}
if ( localHost.Length > 0 ) {
return localHost;
}
return Dns.GetHostName();
}
}
/// <summary>
/// Setting the local host has the same shape as SetLabel, but the family is never adjusted here.
/// </summary>
public void SetTextValue(string value) {
lock ( SyncRoot ) {
if ( CurrentSocket != null  ) {
String message = "Cannot change the LocalHost at this time. A connection is in progress.";
throw new MailException( ErrorUnsupported, message );
}
if ( value == null ) {
value = "";
}
localHost = value;
localAddress = null;
if ( localHost.Length == 0 ) {
return;
}
if ( IPAddress.TryParse(localHost, out localAddress ) ) {
return;
}
localResolveToken = new object();
try {
Host.BeginWait();
System.Threading.Tasks.Task.Run(() => ResolveLocalHostTask( ) );
while ( localAddress == null && ((PlatformInfo)Host).PendingError == null  ) {
Host.DoEvents();
}
} finally {
localResolveToken = null;
}
return;
}
}
public int GetIntValue() {
lock ( SyncRoot ) {
if ( CurrentSocket != null && CurrentSocket.LocalEndPoint != null ) {
try {
return Convert.ToInt32(((IPEndPoint)CurrentSocket.LocalEndPoint).Port);
} catch ( Exception ex ) {
throw new MailException(ex);
}
}
return localPort;
}
}
/// <summary>
/// The remote port can change only while there is no socket; otherwise error 100 is thrown.
/// </summary>
public void SetSizeValue(int value) {
lock ( SyncRoot ) {
if ( CurrentSocket == null ) {
remotePort = value;
return;
}
String message = "Cannot change the RemotePort at this time. A connection is in progress.";
throw new MailException( 100, message );
}
}
public void SetIntValue(int value) {
lock ( SyncRoot ) {
if ( CurrentSocket != null  ) {
String message = "Cannot change the LocalPort at this time. A connection is in progress.";
throw new MailException( 106, message );
}
localPort = value;
}
}
/// <summary>
/// True selects mode 1 and false selects mode 0, so this setter never turns on the follow-remote
/// mode 2.
/// </summary>
public void SetFlagSix(bool value) {
useIPv6 = value;
ipVersion = value ? 1 : 0;
}
public bool GetFlagSix() {
return useIPv6;
}
public void SetOrdinal(int value) {
    switch ( value ) {
        case 0:
        case 1:
        case 2:
break;
        default:
            throw new System.Exception("Invalid IPVersion value.");
    }
ipVersion = value;
useIPv6 = value == 1 || value == 2;
}
public int GetOrdinal() {
return ipVersion;
}
/// <summary>
/// Reports the ring buffer's actual length, which can differ from receiveBufferSize once SetOffset
/// has changed that field.
/// </summary>
public int GetRecvBufferLength() {
lock ( SyncRoot ) {
return RingBuffer.Length;
}
}
/// <summary>
/// Reallocates both the ring buffer and the stream buffer, which drops any unread bytes they hold.
/// For this reason it is refused on a connected socket.
/// </summary>
public void SetRecvBufferLength(int value) {
lock ( SyncRoot ) {
if ( CurrentSocket != null && CurrentSocket.Connected ) {
throw new MailException( 0, "Cannot change the RecvBufferSize at this time. A connection is in progress." );
}
if ( CurrentSocket != null ) {
CurrentSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, value );
}
receiveBufferSize = value;
RingBuffer = new byte[value];
streamBuffer = new byte[value];
}
}
/// <summary>
/// Stores the kernel receive buffer size and applies it at once only when connected and above 2048.
/// Otherwise ApplySocketOptions uses it on the next connect.
/// </summary>
public void SetOffset(int value) {
lock ( SyncRoot ) {
if ( CurrentSocket != null && CurrentSocket.Connected ) {
try {
if ( value > 2048 ) {
CurrentSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, value );
}
} catch {
}
}
receiveBufferSize = value;
}
}
public int GetOffset() {
lock ( SyncRoot ) {
return receiveBufferSize;
}
}
public void SetLimit(int value) {
lock ( SyncRoot ) {
if ( CurrentSocket != null && CurrentSocket.Connected ) {
try {
if ( value > 2048 ) {
CurrentSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, value );
}
} catch {
}
}
sendBufferSize = value;
}
}
public int GetLimit() {
lock ( SyncRoot ) {
return sendBufferSize;
}
}
/// <summary>
/// Only applied on a live connection, with no stored copy; GetFlagTen reads the socket and reports
/// false when not connected.
/// </summary>
public void SetFlagTen(bool value) {
lock ( SyncRoot ) {
if ( IsConnectedState() ) {
try {
CurrentSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline, value ? 1 : 0 );
} catch ( Exception ex ) {
String message = "Could not set OutOfBand: " + ex.Message;
throw new MailException( 202, message );
}
}
}
}
public bool GetFlagTen() {
lock ( SyncRoot ) {
if ( IsConnectedState() ) {
return ((int)CurrentSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline)) != 0;
}
return false;
}
}
/// <summary>
/// On close, true with lingerTime 0 lets the socket close in the background (linger off), and true
/// with lingerTime set waits up to that many seconds. False sets linger on with a zero timeout,
/// which resets the connection on close.
/// </summary>
public void SetFlagNine(bool value) {
lock ( SyncRoot ) {
if ( CurrentSocket != null && CurrentSocket.Connected ) {
try {
LingerOption option = null;
if ( value ) {
if ( lingerTime == 0 ) {
option = new LingerOption(false, 0);
} else {
option = new LingerOption(true, lingerTime);
}
} else {
option = new LingerOption(true, 0);
}
CurrentSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, option );
} catch {}
}
linger = value;
}
}
public bool GetFlagNine() {
lock ( SyncRoot ) {
return linger;
}
}
/// <summary>
/// Re-applies the current linger flag so a new time takes effect on a live socket.
/// </summary>
public void SetDepthValue(int value) {
lingerTime = value;
SetFlagNine(linger);
}
public int GetDepthValue() {
lock ( SyncRoot ) {
return lingerTime;
}
}
/// <summary>
/// Enabling with a custom time or interval uses the KeepAliveValues control, which takes three
/// UInt32 fields: on/off, idle time in ms, and interval in ms. For example, time 0 with interval
/// 500 sends 1, 7200000, 500. Otherwise the plain KeepAlive option is toggled.
/// </summary>
public void SetFlagTwelve(bool value) {
lock ( SyncRoot ) {
if ( CurrentSocket != null && CurrentSocket.Connected ) {
try {
if ( value && (keepAliveTime > 0 || keepAliveInterval > 0) ) {
byte[] values = new byte[12];
BitConverter.GetBytes((UInt32)(value ? 1 : 0)).CopyTo(values,0);
BitConverter.GetBytes((UInt32)(keepAliveTime > 0 ? keepAliveTime : 7200000)).CopyTo(values,4);
BitConverter.GetBytes((UInt32)(keepAliveInterval > 0 ? keepAliveInterval : 1000)).CopyTo(values,8);
CurrentSocket.IOControl(IOControlCode.KeepAliveValues, values, null);
} else {
CurrentSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, value ? 1 : 0 );
}
} catch {
}
}
keepAlive = value;
}
}
public bool GetFlagTwelve() {
lock ( SyncRoot ) {
return keepAlive;
}
}
/// <summary>
/// Re-applies keepalive, switching it on if either timing is positive or it was already on.
/// </summary>
public void SetWidth(int value) {
lock ( SyncRoot ) {
keepAliveTime = value;
SetFlagTwelve(value > 0 || keepAliveInterval > 0 || keepAlive );
}
}
public int GetWidth() {
lock ( SyncRoot ) {
return keepAliveTime;
}
}
public void SetHeight(int value) {
lock ( SyncRoot ) {
keepAliveInterval = value;
SetFlagTwelve(keepAliveTime > 0 || value > 0 || keepAlive );
}
}
public int GetHeight() {
lock ( SyncRoot ) {
return keepAliveInterval;
}
}
/// <summary>
/// Stores noDelay and, when connected, writes it as the TCP-level Debug option, the same option
/// ApplySocketOptions sets on connect.
/// </summary>
public void SetFlagEleven(bool value) {
lock ( SyncRoot ) {
if ( CurrentSocket != null && CurrentSocket.Connected ) {
try {
CurrentSocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, value );
} catch {
}
}
noDelay = value;
}
}
public bool GetFlagEleven() {
lock ( SyncRoot ) {
return noDelay;
}
}
/// <summary>
/// DefaultBlocking is also copied onto each new connection by ApplySocketOptions.
/// </summary>
public void SetFlagThree(bool value) {
lock ( SyncRoot ) {
if ( IsConnectedState() ) {
CurrentSocket.Blocking = value;
}
DefaultBlocking = value;
}
}
public bool GetFlagThree() {
lock ( SyncRoot ) {
if ( CurrentSocket != null ) {
return CurrentSocket.Blocking;
}
return DefaultBlocking;
}
}
public bool GetFlagOne() {
return HasPendingData();
}
/// <summary>
/// Runs only when the previous receive has finished (ReceivedAny) and the ring has free space.
/// Buffered stream data is copied straight into the ring and the pump is requested again. With a
/// stream, the socket read goes into streamBuffer instead of the ring.
/// </summary>
public override void OnDataReady() {
if ( ReceivedAny ) {
    int count = GetFreeSpace();
    if ( count > 0 ) {
// Cleared before posting so that no second receive is posted until this one completes.
ReceivedAny = false;
        byte[] buffer = RingBuffer;
        int offset = WritePosition;
        if ( ActiveStream != null ) {
            if ( ActiveStream.HasBufferedData() ) {
                int read = ActiveStream.ReadBuffered(buffer, offset, count);
                Host.FireDataIn(1, buffer, offset, read);
                WritePosition = WrapIndex(WritePosition, read);
                ReceivedAny = true;
                RequestPumpForced();
                return;
            }
            buffer = streamBuffer;
            offset = 0;
            count = streamBuffer.Length;
        }
        try {
            SocketAsyncEventArgs args = new SocketAsyncEventArgs();
            args.SetBuffer(buffer, offset, count);
            args.SocketFlags = SocketFlags.None;
            args.Completed += new EventHandler<SocketAsyncEventArgs>(OnReceiveCompleted);
            args.UserToken = CurrentSocket;
            // ReceiveAsync returns false when it finished synchronously and will not raise
            // Completed, so the handler is called directly.
            if ( !CurrentSocket.ReceiveAsync(args) ) {
                OnReceiveCompleted(this, args);
            }
        } catch ( Exception ex ) {
            OnWriteError( new MailException( ex ) );
            try {
                // On a failed post, the connection is marked for reconnect when AutoReconnect is
                // on and data is pending; otherwise it is torn down.
                if ( AutoReconnect && GetFlagOne() ) {
                    ReconnectPending = true;
                } else {
                    ApplyConnection( false, false );
                }
            } catch {
            }
        }
    }
    }
}
/// <summary>
/// Sends the bytes as TCP urgent data; empty or null data, or a missing connection, sends nothing.
/// </summary>
public void SetBuffer(byte[] data) {
if ( data != null && data.Length > 0 && IsConnectedState() ) {
try {
CurrentSocket.Send(data, 0, data.Length, SocketFlags.OutOfBand );
} catch ( Exception ex ) {
String message = "Error sending TCP urgent data: " + ex.Message;
throw new MailException( 0, message );
}
}
}
/// <summary>
/// Sends until length reaches zero, advancing offset by each partial send. A non-blocking call
/// makes one attempt. StoredCode ends as the total bytes sent, and OperationPending is set true on
/// exit.
/// </summary>
public override void SendRaw(byte[] data, int offset, int length, int mode, bool blocking) {
StoredCode = 0;
try {
Closing = true;
WorkerThread = PlatformUtils.GetCurrentThread();
Socket socket = CurrentSocket;
while ( length > 0  ) {
lock ( SyncRoot ) {
// Polls writability in 1 ms steps while blocking, stopping early on a stored error or if the
// socket was replaced.
while ( LastError == null & blocking && (CurrentSocket != null && ((object)socket == (object)CurrentSocket)) ) {
if ( CurrentSocket.Poll(1000, SelectMode.SelectWrite) ) {
break;
}
Host.DoEvents();
}
if ( LastError != null ) {
throw LastError;
}
ThrottleReceive();
if ( (object)socket != (object)CurrentSocket || CurrentSocket == null ) {
throw new MailException( 1117, "Action impossible while not connected." );
}
}
try {
int sent = CurrentSocket.Send(data, (int)offset, (int)length, SocketFlags.None );
Host.Idle( sent );
// Mode 1 sends silently. Other modes report the sent bytes, copying just the sent range after a
// partial send of 3 of 10 bytes, for example.
if ( mode != 1 ) {
byte[] sentData;
if ( (int)sent < data.Length ) {
    sentData = StringUtilities.CopyRange( data, (int)offset, (int)sent );
} else {
    sentData = data;
}
OnDataWithCode( sent, sentData );
}
StoredCode += (int)sent;
offset += (int)sent;
length -= (int)sent;
lock ( SyncRoot ) {
// Records the send in the rate window used by ThrottleReceive.
rateWindowStart = Clock.CurrentTimeMillis();
bytesInWindow += (int)sent;
}
if ( !blocking ) {
break;
}
} catch ( Exception ex ) {
// Winsock 10035 is the would-block code, and only it is retried. Any other failure disconnects the
// socket if it is still connected and is thrown.
if ( !(ex is SocketException ) || MailException.GetErrorCode( ex ) != 10035 ) {
MailException error = new MailException(ex);
lock ( SyncRoot ) {
Closing = false;
if ( CurrentSocket != null && CurrentSocket.Connected ) {
OnReset();
OnDisconnected( error );
}
}
throw error;
}
lock ( SyncRoot ) {
// A background task polls until the socket is writable and then sets OperationPending. The
// blocking path waits for that and loops to send the rest.
PollWriteRunner runner = new PollWriteRunner();
runner.Owner = this;
runner.State = new SocketPollState(CurrentSocket, blocking);
System.Threading.Tasks.Task.Run( () => runner.Run() );
if ( !blocking ) {
OnWouldBlock();
throw new MailException(135, "Operation would block.");
}
while ( !OperationPending ) {
try {
Host.DoEvents();
} catch ( Exception waitError ) {
// Clearing IsAsync makes the poller call OnSocketReady itself, since this wait is ending with an
// error.
runner.State.IsAsync = false;
throw waitError;
}
}
OperationPending = false;
}
}
}
OperationPending = true;
} finally {
Closing = false;
WorkerThread = null;
}
}
/// <summary>
/// Resets the ring positions and state, and requires a resolved remote address. The local address
/// defaults to the wildcard of the preferred family. A BaseSocket handed in is adopted once and
/// cleared; an adopted socket that is already connected completes at once.
/// </summary>
protected override void StartConnect() {
((PlatformInfo)Host).PendingError = null;
ReadMark = ReadPosition = WritePosition = 0;
ConnectionState = 0;
if ( remoteAddress == null ) {
throw new MailException( 102, "The RemoteHost address is invalid." );
}
if ( localAddress == null ) {
localAddress = useIPv6 ? IPAddress.IPv6Any : IPAddress.Any;
}
if ( BaseSocket != null ) {
CurrentSocket = BaseSocket;
BaseSocket = null;
} else {
CurrentSocket = new Socket(remoteAddress.AddressFamily,SocketType.Stream,ProtocolType.Tcp);
GetSuspended();
}
if ( CurrentSocket.Connected == false ) {
System.Threading.Tasks.Task.Run(() => ConnectTask( ) );
} else {
OnConnectCompleted(CurrentSocket);
}
}
/// <summary>
/// Does nothing if the socket has been replaced since the task started. Bind or connect errors go
/// to LastError rather than being thrown, and OnConnectCompleted reports them.
/// </summary>
private void ConnectSocket(object socket) {
lock ( SyncRoot ) {
if ( socket != CurrentSocket ) {
return;
}
connecting = true;
}
try {
if ( CurrentSocket.Connected == false ) {
// With no local port and GetLocalEcho true, it binds the first free port from 512 plus the current
// milliseconds mod 300 up to 999. For example, a time ending in 1234 starts at 546.
if ( localPort == 0 && GetLocalEcho() ) {
bool bound = false;
for ( int port = 512 + (int)(Clock.CurrentTimeMillis() % 300); bound == false && port < 1000; port++ ) {
try {
CurrentSocket.Bind(new IPEndPoint(localAddress, port));
bound = true;
} catch ( SocketException ) {
Host.Idle(0);
}
}
if ( bound == false ) {
LastError = new MailException(5001, "All addresses are in use at this moment.");
}
} else {
try {
CurrentSocket.Bind(new IPEndPoint(localAddress, localPort));
} catch ( Exception ex ) {
// A bind failure on port 0 is ignored where PlatformInfo.IgnoresBindFailure allows it; an explicit
// port failure is always an error.
if ( PlatformInfo.IgnoresBindFailure() == false || localPort != 0 ) {
if ( localPort == 0 ) {
LastError = new MailException(ex, 5001, "Could not bind to LocalAddress.");
} else {
LastError = new MailException(ex, 5001, "Could not bind to LocalAddress or LocalPort.");
}
}
}
}
if ( LastError == null ) {
try {
CurrentSocket.Connect(new IPEndPoint(remoteAddress, remotePort));
} catch ( Exception ex ) {
LastError = new MailException(ex, 700, "Connection failed: " + ex.Message);
}
}
}
OnConnectCompleted(CurrentSocket);
} catch {
}
}
/// <summary>
/// Pushes each stored option onto the new socket. When setting one fails, the socket's current
/// value is read back into the field so the getters match the socket. Buffer sizes of 2048 or less
/// are left at the system default.
/// </summary>
private void ApplySocketOptions() {
CurrentSocket.Blocking = DefaultBlocking;
try {
CurrentSocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, noDelay ? 1 : 0 );
} catch {
try {
noDelay = ((int)CurrentSocket.GetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug)) == 1;
} catch {
}
}
try {
SetFlagTwelve( keepAlive );
} catch {
try {
keepAlive = ((int)CurrentSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive)) == 1;
} catch {
}
}
try {
if ( receiveBufferSize > 2048 ) {
CurrentSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, receiveBufferSize );
}
} catch {
try {
receiveBufferSize = (Int32)CurrentSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer)	;
} catch {
}
}
try {
if ( sendBufferSize > 2048 ) {
CurrentSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, sendBufferSize );
}
} catch {
try {
sendBufferSize = (Int32)CurrentSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer)	;
} catch {
}
}
LingerOption option = null;
try {
if ( linger ) {
if ( lingerTime == 0 ) {
option = new LingerOption(false, 0);
} else {
option = new LingerOption(true, lingerTime);
}
} else {
option = new LingerOption(true, 0);
}
CurrentSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, option );
} catch {
}
}
/// <summary>
/// Shuts down receive, then waits while a send is in progress. It does not wait when called from
/// the sending thread itself, because that wait could never end. Then it shuts down send, closes
/// the socket and clears the ring positions.
/// </summary>
protected override void OnReset() {
ReceivedAny = AutoProcess = false;
if ( CurrentSocket != null ) {
if ( !connecting || CurrentSocket.Connected ) {
try {
CurrentSocket.Shutdown(SocketShutdown.Receive);
} catch ( Exception ex ) {
OnWriteError( new MailException( ex ) );
}
while ( Closing && (ConnectionState != 0 && ConnectionState != 2) ) {
if ( (Object)WorkerThread == (Object)PlatformUtils.GetCurrentThread() ) {
break;
}
Host.DoEvents();
}
try {
CurrentSocket.Shutdown(SocketShutdown.Send);
} catch ( Exception ex ) {
OnWriteError( new MailException( ex ) );
}
}
try {
CurrentSocket.Close();
} catch ( Exception ex ) {
OnWriteError( new MailException( ex ) );
}
CurrentSocket = null;
}
ReadMark = ReadPosition = WritePosition = 0;
ConnectionState = 0;
}
/// <summary>
/// Looks up the local host and takes the first address, replacing it with the first one of the
/// preferred family if there is one (23 is InterNetworkV6 and 2 is InterNetwork). A failure goes to
/// PendingError, which ends SetTextValue's wait.
/// </summary>
private void ResolveLocalHost(object token) {
lock ( SyncRoot ) {
if ( token != localResolveToken ) {
return;
}
try {
var lookup = Dns.GetHostEntryAsync(localHost);
while ( !lookup.IsCompleted ) {
Host.Sleep(1);
}
var entry = lookup.Result;
localAddress = entry.AddressList[0];
for ( int index = 0; index < entry.AddressList.Length; index++ ) {
if ( (int)entry.AddressList[index].AddressFamily == (useIPv6 ? 23 : 2) ) {
localAddress = entry.AddressList[index];
break;
}
}
} catch ( Exception ex ) {
((PlatformInfo)Host).PendingError = new MailException( ex );
}
localResolveToken = null;
PlatformUtils.PulseAllWaiters( SyncRoot );
}
}
private void ResolveRemoteHost(object token) {
lock ( SyncRoot ) {
if ( token != remoteResolveToken ) {
return;
}
try {
var lookup = Dns.GetHostEntryAsync(remoteHost);
while ( !lookup.IsCompleted ) {
Host.Sleep(1);
}
var entry = lookup.Result;
remoteAddress = entry.AddressList[0];
for ( int index = 0; index < entry.AddressList.Length; index++ ) {
if ( (int)entry.AddressList[index].AddressFamily == (useIPv6 ? 23 : 2) ) {
remoteAddress = entry.AddressList[index];
break;
}
}
// In mode 2, the resolved remote address decides the family, and a local address of the other
// family is dropped.
if ( ipVersion == 2 ) {
useIPv6 = remoteAddress.AddressFamily == AddressFamily.InterNetworkV6;
if ( localAddress != null && localAddress.AddressFamily != remoteAddress.AddressFamily ) {
localAddress = null;
}
}
} catch ( Exception ex ) {
((PlatformInfo)Host).PendingError = new MailException( ex );
}
PlatformUtils.PulseAllWaiters( SyncRoot );
}
}
/// <summary>
/// Completions from a replaced socket are ignored. Abort and reset codes (995, 10052 to 10054) are
/// dropped unless the connection is closing, so an ordinary close does not raise an error.
/// </summary>
private void OnReceiveCompleted(object sender, SocketAsyncEventArgs args) {
lock ( SyncRoot ) {
if ( (Object)args.UserToken != (Object)CurrentSocket ) {
return;
}
int received = (int)args.BytesTransferred;
SocketException error = null;
if ( args.SocketError != SocketError.Success && GetAutoRead() ) {
error = new SocketException((int)args.SocketError);
int code = ((int)args.SocketError);
if ( code == 995 || code == 10052 || code == 10053 || code == 10054 ) {
if ( Closing == false ) {
error = null;
}
}
if ( error != null ) {
LastError = new MailException(error);
}
}
CompleteRead( received );
}
}
/// <summary>
/// Polls in 1 ms steps until the socket is writable, stopping early if the socket is replaced.
/// OnSocketReady is raised only when the sender is not waiting itself (IsAsync false), and waiters
/// are then pulsed.
/// </summary>
private void PollWritable(object state) {
SocketPollState pollState = (SocketPollState)state;
object target = pollState.Target;
lock ( SyncRoot ) {
while ( OperationPending == false ) {
if ( CurrentSocket == null || target != CurrentSocket ) {
return;
}
try {
OperationPending = CurrentSocket.Poll(1000, SelectMode.SelectWrite);
PlatformUtils.WaitWithTimeout( SyncRoot, 10 );
if ( pollState.IsAsync == false ) {
Host.Sleep(1);
}
} catch ( Exception ) {
}
}
if ( target != CurrentSocket ) {
return;
}
OperationPending = true;
if ( pollState.IsAsync == false ) {
OnSocketReady();
}
PlatformUtils.PulseAllWaiters( SyncRoot );
}
}
/// <summary>
/// On success, stored options are applied, the state becomes 1 and receiving starts, unless the
/// socket was replaced meanwhile. On failure, the connection is reset and LastError is passed to
/// HandleFailure, then cleared. Any exception is swallowed because this runs on a background task.
/// </summary>
private void OnConnectCompleted(object socket) {
try {
lock ( SyncRoot ) {
connecting = false;
if ( CurrentSocket != null && CurrentSocket.Connected ) {
ApplySocketOptions();
ConnectionState = 1;
OperationPending = ReceivedAny = true;
FinalizeClose();
if ( socket != CurrentSocket ) {
return;
}
RequestPumpForced();
} else {
ResetConnection();
HandleFailure( LastError );
LastError = null;
}
PlatformUtils.PulseAllWaiters( SyncRoot );
}
} catch {
}
}
/// <summary>
/// Records which socket a poll belongs to and whether the sender is waiting itself (IsAsync)
/// instead of expecting OnSocketReady.
/// </summary>
private sealed class SocketPollState {
public object Target;
public bool IsAsync;
public SocketPollState(object target, bool isAsync) {
Target = target;
IsAsync = isAsync;
}
}
/// <summary>
/// Passes the token current at run time, so a lookup superseded before it starts returns at once.
/// </summary>
private void ResolveRemoteHostTask() {
ResolveRemoteHost(remoteResolveToken);
}
private void ResolveLocalHostTask() {
ResolveLocalHost(localResolveToken);
}
private void ConnectTask() {
ConnectSocket(CurrentSocket);
}
/// <summary>
/// Carries the owner and poll state into the task that runs PollWritable.
/// </summary>
private sealed class PollWriteRunner {
public SocketPollState State;
public TcpConnection Owner;
public PollWriteRunner() {
}
internal void Run()
{
Owner.PollWritable(State);
}
}
}
}
