/*
 * Wraps one IPv4 TCP socket created along with the object. The constructors bind it and start
 * listening, defaulting to a backlog of 50 and the any-address from IpAddressConverter. Accept
 * waits up to the set timeout and throws SocketInterruptedException when no connection arrives.
 * The async accept pair throws NotSupportedException.
 */
namespace App.Messaging {


using System;
using System.Net;
using System.Net.Sockets;

internal sealed class ServerSocket {

    private int timeout;
    private readonly Socket socket = 
        new Socket(AddressFamily.InterNetwork, 
           SocketType.Stream, ProtocolType.Tcp);


    internal ServerSocket(int port, int backlog, IPAddress localIP) {
        var localEndPoint = new IPEndPoint(localIP, port);
        socket.Bind(localEndPoint);
        socket.Listen(backlog);
    }


    internal ServerSocket(int port, int backlog, String localIP) : this(port, backlog, IpAddressConverter.GetByName(localIP)) { }


    internal ServerSocket(int port, int backlog) : this(port, backlog, IpAddressConverter.GetAnyAddress()) { }


    internal ServerSocket(int port) : this(port, 50, IpAddressConverter.GetAnyAddress()) { }

    /// <summary>
    /// Creates the socket without binding it; Bind and Listen must be called before Accept.
    /// </summary>
    internal ServerSocket() {}

    internal void SetTimeout(int to) { timeout = to; }


    internal IPAddress GetLocalAddress() {
        return ((IPEndPoint)socket.LocalEndPoint).Address;
    }


    internal int GetLocalPort() {
        return ((IPEndPoint)socket.LocalEndPoint).Port;
    }


    internal Socket Accept() {
        // timeout is in milliseconds while Poll takes microseconds, so SetTimeout(250) waits
        // 250000. Left at 0, Poll checks once and returns at once, so Accept throws unless a
        // connection is already queued.
        if (socket.Poll(timeout * 1000, SelectMode.SelectRead)) {
            return socket.Accept();
        }
        throw new SocketInterruptedException();
    }

    internal IAsyncResult BeginAccept(AsyncCallback callback, Object state) {
        throw new NotSupportedException("BeginAccept is not supported on CoreCLR");
    }

    internal Socket EndAccept(IAsyncResult result) {
        throw new NotSupportedException("BeginAccept is not supported on CoreCLR");
    }

    internal void Close() { socket.Close(); }

    internal void SetOption(SocketOptionLevel level, SocketOptionName option, int optionValue) {
        socket.SetSocketOption(level, option, optionValue);
    }


    internal void Bind(int port, IPAddress localIP) {
        var localEndPoint = new IPEndPoint(localIP, port);
        socket.Bind(localEndPoint);
    }

    internal void Listen(int backlog) { socket.Listen(backlog); }

}

internal sealed class SocketInterruptedException : Exception {
    internal SocketInterruptedException() : base("Socket IO interrupted.") {}
}

}
