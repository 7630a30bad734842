/*
 * When the stream closes, an 8-byte trailer is read and its first four bytes, as a big-endian
 * unsigned value, must equal the transform's expected size. Otherwise ProtocolException 127 is
 * thrown.
 */
namespace DataAccess
{
	internal sealed class FileDecoder : DecryptingStream3
	{
		protected internal override void OnClosing()
		{
			byte[] a = this.ReadBytes(8);
			// The mask keeps the low 32 bits as a non-negative value, so a read of -1 becomes
			// 4294967295.
			long num = ReadBigEndianInt(a, 0, 4) & 4294967295L;
			bool flag = !(num == this.Transform.GetExpectedSize());
			if (flag)
			{
				throw new ProtocolException(127, "Corrupted client message");
			}
		}

		public override void Close()
		{
			bool flag = !base.IsClosed;
			if (flag)
			{
				bool flag2 = this.Limit != 0 && this.Transform != null;
				if (flag2)
				{
					// The uint cast makes a negative Limit compare as a large unsigned value.
					bool flag3 = (long)((uint)this.Limit) == this.Transform.GetExpectedSize();
					if (!flag3)
					{
						throw new ProtocolException(127, "Unexpected stream length");
					}
				}
				// If not finished, the base stream is left open.
				if (this.IsFinished)
				{
					this.BaseStream.Close();
				}
				base.IsClosed = true;
			}
		}
	}
}
