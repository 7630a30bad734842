namespace App.Messaging
{
	/// <summary>
	/// The socket behind a ChannelHost (TcpSocketConnection): endpoints, socket options, sends and
	/// the read buffer the host pumps.
	/// </summary>
	internal interface IConnection
	{
		void ApplyConnectionState(bool connect, bool blocking);
		void ApplyKeepAlive(bool value);
		void ApplyReceiveBufferSize(int value);
		void ApplySendBufferSize(int value);
		void BindReader(IStreamHandler reader);
		IStreamHandler GetActiveReader();
		bool GetAppendMode();
		bool GetAutoReconnect();
		bool GetBlocking();
		bool GetDebug();
		int GetIPVersion();
		bool GetIsCopying();
		bool GetIsRecording();
		bool GetKeepAlive2();
		int GetKeepAliveInterval();
		int GetKeepAliveTime();
		bool GetKeepOpen();
		bool GetLingerEnabled();
		int GetMaxReadLength();
		int GetLingerTime();
		string GetLocalHost();
		int GetLocalPort();
		bool GetOutOfBandInline();
		byte[] GetPendingBytes();
		int GetReceiveBufferSize();
		bool GetReconnectEnabled();
		string GetRemoteHost();
		int GetSendBufferSize();
		int GetSendChannel();
		object GetSocket();
		bool GetSuppressEvents();
		long GetTimeoutValue();
		bool GetUseIPv6();
		void OnReadable();
		void PumpReadsNow();
		void Send(byte[] data);
		void SendOutOfBandData(byte[] buffer);
		void SendRange(byte[] data, int offset, int length);
		void SendWithFlags(byte[] data, int offset, int length, int flags);
		void SetAppendMode(bool value);
		void SetAutoReconnect(bool value);
		void SetBlocking(bool value);
		void SetDebug(bool value);
		void SetHasReceived(bool value);
		void SetIPVersion(int value);
		void SetIsAsync(bool value);
		void SetIsCopying(bool value);
		void SetIsRecording(bool value);
		void SetKeepAliveInterval(int value);
		void SetKeepAliveTime(int value);
		void SetKeepOpen(bool value);
		void SetLingerEnabled(bool value);
		void SetLingerTime(int value);
		void SetLocalHost(string value);
		void SetLocalPort(int value);
		void SetMaxChunkSize(int value);
		void SetMaxReadLength(int value);
		void SetOutOfBandInline(bool value);
		void SetPendingBytes(byte[] value);
		void SetReadEnabled(bool enabled);
		void SetReconnectEnabled(bool value);
		void SetRemoteHost(string value);
		void SetRemotePort(int value);
		void SetSuppressEvents(bool value);
		void SetTimeoutValue(long value);
		void SetUseIPv6(bool value);
		void SwapSocket(object newSocket);
		void UnbindReader();
	}
}
