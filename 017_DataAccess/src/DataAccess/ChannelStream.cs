/*
 * Validates and stores the active session and endpoint, and runs a periodic tick. When a
 * keep-alive interval is set, the tick sends a keep-alive packet, or flushes results after too
 * many attempts; it then closes stream buffers whose deadline has passed. Both steps run while
 * holding the lock on Payload, and TryReconnect is reached only through that tick.
 */
using System;
using System.Collections;
using System.Threading;
using MelmeTro.core;

namespace DataAccess
{
	internal abstract partial class ChannelStream : ProtocolSession2
	{
		public void SetActiveSession(ConnectionDescriptor P_0)
		{
			// A null descriptor is accepted and clears the active session; only a non-null one
			// without a private key is rejected.
			bool flag = P_0 != null;
			if (flag)
			{
				flag = !P_0.HasPrivateKey();
				if (flag)
				{
					throw new AppException(223, ConnectionOption.DecodeString(15, 1116075254, 7));
				}
			}
			this.ActiveSession = P_0;
		}

		public void SetEndpoint(string P_0)
		{
			// The endpoint is stored only if ႠႣ accepts it against Filter; the rejected value is
			// appended to the error message.
			bool flag = !ႠႣ(P_0, this.Filter);
			if (flag)
			{
				throw new AppException(1002, StringResolver.DecodeString(6L, null, 994111685, 4) + P_0);
			}
			this.Label8 = P_0;
		}

		public override void InitializeState()
		{
			base.InitializeState();
			this.GetStopRequested();
		}

		internal override void WaitForDelay(int P_0)
		{
			base.WaitForDelay(P_0);
			bool flag = !this.IsReady5() || !this.IsStateComplete();
			if (flag)
			{
				return;
			}
			object tcb;
			flag = this.GetKeepAlive() > 0;
			if (flag)
			{
				Monitor.Enter(tcb = Payload);
				try
				{
					this.TryReconnect();
				}
				finally
				{
					Monitor.Exit(tcb);
				}
			}
			Monitor.Enter(tcb = Payload);
			try
			{
				IEnumerator eco = (IEnumerator)NetworkUtilities.GetDictionaryKeys((IDictionary)this.Handles);
				// Expired buffers are gathered first and closed only after enumeration of Handles
				// ends. A buffer qualifies when its block size and its GetOsMajorVersion time
				// value are both positive and that value is earlier than now.
				ItemList expired = new ItemList();
				long num = TimeHelper.GetUnixTimeMilliseconds();
				while (eco.MoveNext())
				{
					StreamBuffer buffer = NetworkUtilities.GetDictionaryValue((IDictionary)this.Handles, eco.Current) as StreamBuffer;
					if (buffer == null)
					{
						continue;
					}
					bool flag3 = buffer.GetBlockSize() > 0;
					if (flag3)
					{
						bool flag4 = buffer.GetOsMajorVersion() > 0L;
						if (flag4)
						{
							bool flag5 = num > buffer.GetOsMajorVersion();
							if (flag5)
							{
								expired.Add(buffer);
							}
						}
					}
				}
				int i = 0;
				while (i < expired.CountItems())
				{
					try
					{
						this.CloseChannel((StreamBuffer)expired.GetValueAt(i));
					}
					catch (AppException value)
					{
						// A failing close is reported, and the remaining expired buffers are still
						// closed.
						this.AssignError(value);
					}
					i++;
				}
			}
			finally
			{
				Monitor.Exit(tcb);
			}
		}

		private void TryReconnect()
		{
			bool flag = !this.State.IsEnabled && TimeHelper.GetUnixTimeMilliseconds() > this.TimeoutTicks;
			if (flag)
			{
				// The next deadline is in milliseconds, so a keep-alive of 30 gives now + 30000;
				// IsEnabled blocks re-entry until the finally resets it.
				this.TimeoutTicks = TimeHelper.GetUnixTimeMilliseconds() + (long)(this.GetKeepAlive() * 1000);
				this.State.IsEnabled = true;
				this.Attempts++;
				try
				{
					try
					{
						// Once Attempts exceeds a positive GetStatusText limit, results are
						// flushed instead of another packet being sent.
						bool flag2 = this.GetStatusText() > 0 && this.Attempts > this.GetStatusText();
						if (flag2)
						{
							this.FlushResults(false, false);
						}
						else
						{
							ByteBuffer3 packet = this.CreatePacket(80);
							packet.WriteString(ConnectionOption.DecodeString(10, 1116075292, 0));
							packet.WriteBool(true);
							this.SendPacket(packet);
						}
					}
					catch (Exception cb)
					{
						this.FireError(AppException.GetErrorCode(cb), AppException.GetMessage(cb));
					}
				}
				finally
				{
					this.State.IsEnabled = false;
				}
			}
		}
	}
}
