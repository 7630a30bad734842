using System;

namespace DataAccess {
	/// <summary>
	/// Queues outgoing data in the settings buffer and incoming data in outBuffer, each drained in
	/// blocks; crossing BlockSize throttles the producer through ApplyFlowControl or the transport.
	/// </summary>
	internal abstract class BufferedChannel2 : ProtocolSession2 {
		private ByteBuffer7 outBuffer;
		int keepAliveTime;
		bool isCancel;
		bool drainEnabled;
		bool sendEnabled;
		int mode;
		MelmeTro.core.ClusterDataConnection.ConnectionSettings settings;

		protected internal abstract void ApplyFlowControl(bool p0);
		protected internal abstract void SendPayload(byte[] p0);

		/// <summary>
		/// 	<para>
		/// 	Constructor for this class.
		/// 	</para>
		/// </summary>
		public BufferedChannel2(object a, object b) : base(a, b) {
			settings = new MelmeTro.core.ClusterDataConnection.ConnectionSettings();

			outBuffer = new ByteBuffer7();

			var sendBuffer = new ByteBuffer7();
			settings.Buffer = sendBuffer;

			// Default block limit is 16 * 1024 * 1024 = 16,777,216 bytes, the threshold for both
			// flow-control checks.
			var blockSize = (16 * 1024) * 1024;
 			settings.BlockSize = blockSize;
			keepAliveTime = 60;
			isCancel = false;
			sendEnabled = true;
			this.drainEnabled = true;
			mode = 0;
		}

		public void SetKeepAlive4(bool a) {
			if (a) {
				mode = 1;
			} else {
				mode = 0;
			}
		}

		public bool GetStatusDetail() {
			var result = mode == 1;

			return result;
		}

		/// <summary>
		/// 	<para>
		/// 	Set the maximum amount of raw data to transmit per block.
		/// 	</para>
		/// </summary>
		public void SetThreshold2(int a) {
			settings.BlockSize = a;
		}
		/// <summary>
		/// 	<para>
		/// 	Set client keep-alive time.
		/// 	</para>
		/// </summary>
		public void SetTimeout(int a) {
			this.keepAliveTime = a;
		}

		public void SetStreamFlag(bool a) {
			lock (Payload) {
				drainEnabled = a;
			}
		}

		public void SetConnected4(bool a) {
			sendEnabled = a;
		}

		/// <summary>
		/// 	<para>
		/// 	Send a block of data.
		/// 	</para>
		/// </summary>
		private void EnqueueSend(byte[] a) {
			lock (settings.Buffer) {
				settings.Buffer.WriteBuffer(a);
			}
		}

		/// <summary>
		/// 	<para>
		/// 	Receive a block of data.
		/// 	</para>
		/// </summary>
		private void EnqueueReceived(byte[] a) {
			lock (outBuffer) {
				this.outBuffer.WriteBuffer(a);
			}
		}

		protected internal virtual void GetWorkerThread() {
			// isCancel stops a nested call from sending the same snapshot twice; it is reset in
			// the finally block even when the write throws.
			if (isCancel || !IsStateComplete() || !sendEnabled)
				return;
			isCancel = true;
			object obj = null;
			// Snapshot under the lock so HandleData can keep appending while the write runs
			// unlocked.
			lock (settings.Buffer) {
				obj = settings.Buffer.ToArray();
			}
			try {
				try {
					if (obj is byte[] && (obj as byte[]).Length > 0)
					{
						this.WriteBytes3((byte[])obj);
					}
				} catch (AppException ex) {
					// Only code 135 is absorbed, and it disables further sends until OnReadyToSend
					// sets sendEnabled again; any other code propagates.
					if (ex.GetCode() != 135)
						throw;
					sendEnabled = false;
				}
			} finally {
				isCancel = false;
			}
			// Drop only what was written; bytes appended after the snapshot stay queued.
			int count = ReadAvailable();
			lock (settings.Buffer) {
				if (count == settings.Buffer.GetPosition())
				{
					settings.Buffer.Trim();
				}
				else
				{
					settings.Buffer.RemoveRange(0, count);
				}
			}
			// Passes true while fewer than BlockSize bytes remain queued, so senders resume once
			// the backlog shrinks.
			ApplyFlowControl((settings.Buffer.GetPosition() < settings.BlockSize));
		}

		protected internal virtual void DrainBuffer() {
			if (!drainEnabled)
				return;
			object obj = null;
			int num = -1;
			try {
				lock (outBuffer) {
					obj = outBuffer.ToArray();
					// num keeps the snapshot length so only those bytes are removed, even if
					// SendPayload fails with code 135.
					num = (obj as byte[]).Length;
				}
				if (obj != null && (obj as byte[]).Length > 0)
				{
					SendPayload((byte[])obj);
				}
			} catch (AppException ex) {
				if (ex.GetCode() != 135)
					throw;
				drainEnabled = false;
			}
			lock (outBuffer) {
				outBuffer.RemoveRange(0, num);
			}
			// Re-enables reading only after the backlog falls below BlockSize, the counterpart of
			// OnDataIn pausing it.
			if (outBuffer.GetPosition() < settings.BlockSize && IsStateComplete() && !IsTransportEnabled())
			{
				SetTransportEnabled(true);
			}
		}

		public void StopThreads() {
			// The direction with the smaller queue is flushed first; on a tie, incoming data goes
			// first.
			if (settings.Buffer.GetPosition() <= outBuffer.GetPosition())
			{
				DrainBuffer();
				GetWorkerThread();
			}
			else
			{
				GetWorkerThread();
				DrainBuffer();
			}
		}

		/// <summary>
		/// 	<para>
		/// 	Send a block of data.
		/// 	</para>
		/// </summary>
		public void HandleData(byte[] a) {
			if (IsStateComplete() || IsStateActive())
			{
				EnqueueSend(a);
				ApplyFlowControl((settings.Buffer.GetPosition() < settings.BlockSize));
			}
		}

		/// <summary>
		/// 	<para>
		/// 	Returns true if the Send Buffer is empty.
		/// 	</para>
		/// </summary>
		public bool GetStatusText() {
			var result = settings.Buffer.GetPosition() == 0;

			return result;
		}

		/// <summary>
		/// 	<para>
		/// 	Returns true if the Out Buffer is empty.
		/// 	</para>
		/// </summary>
		public bool GetKeepAlive() {
			var result = outBuffer.GetPosition() == 0;

			return result;
		}

		/// <summary>
		/// 	<para>
		/// 	This method is called for every packet received by the component.
		/// 	</para>
		/// </summary>
		public override void OnDataIn(byte[] a, bool b) {
			EnqueueReceived(a);

			// Reading pauses once incoming data exceeds BlockSize, so a slow sink cannot make
			// outBuffer grow without bound.
			if (outBuffer.GetPosition() > settings.BlockSize && IsStateComplete() && IsTransportEnabled())
			{
				SetTransportEnabled(false);
			}
			base.OnDataIn(a, b);
		}

		public override void OnReadyToSend() {
			SetConnected4(true);
			base.OnReadyToSend();
		}

		internal override void WaitForDelay(int a) {
			base.WaitForDelay(a);
			StopThreads();
		}
	}
}
