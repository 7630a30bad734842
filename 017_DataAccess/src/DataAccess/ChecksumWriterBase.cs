/*
 * Base for checksum writers: bytes pass through a CipherStream into an inner compressing stream.
 * Subclasses hook OnBeforeFinish, which runs once before the first write or at close, and
 * OnAfterFinish, which runs at close. CloseStream drains the writer, flushes and resets the inner
 * stream, then marks the stream closed, after which Write and Flush throw IOException.
 */
using System;
using System.IO;

namespace DataAccess
{
	internal class ChecksumWriterBase : ByteStream
	{
		protected internal CipherStream writer;

		protected internal IStreamOperations digest;

		protected internal bool IsInitialized;

		/// <summary>
		/// Starts true, but both constructors clear it, so a new instance is open.
		/// </summary>
		internal bool IsClosed = true;

		internal string Name;

		internal Crc322 Algorithm;

		public ChecksumWriterBase()
		{
			// Leaves both streams null, which is why Finish checks digest for null.
			digest = null;
			writer = null;
			IsClosed = false;
		}

		public ChecksumWriterBase(ByteStream a)
		{
			digest = new ZlibCompressStream(a, null);
			writer = new CipherStream(digest);
			IsInitialized = false;
			IsClosed = false;
		}

		internal void Finish(bool a)
		{
			if (digest != null)
			{
				digest.SetStreamFlag(a);
			}
		}

		internal void SetLevel(int a)
		{
			writer.ApplyLevel(a);
		}

		internal void WriteInt(int a)
		{
			writer.WriteHeader(a);
		}

		protected internal virtual void OnBeforeFinish()
		{
		}

		protected internal virtual void OnAfterFinish()
		{
		}

		public override void WriteByte(int a)
		{
			byte[] array = new byte[1];
			array[0] = (byte)a;
			// Only the low 8 bits of a are written.
			Write(array, 0, 1);
		}

		public override void Write(byte[] a)
		{
			Write(a, 0, a.Length);
		}

		/// <summary>
		/// Rejects writes after CloseStream has closed the stream and offsets that overrun the array.
		/// </summary>
		public override void Write(byte[] a, int b, int c)
		{
			if (IsClosed)
			{
				throw new IOException(DaemonDataSourceFactory.ResolveName('8', 4, 1485146775, typeof(PoolEntryLoader)));
			}
			if (b < 0 || b + c > a.Length)
			{
				throw new Exception(nsoftware.IPWorks.ECertMgr.Ⴍ(6, 7, 675223600));
			}
			// The start hook runs just once, on the first write.
			if (!IsInitialized)
			{
				OnBeforeFinish();
				IsInitialized = true;
			}
			writer.WriteChunked(a, b, c);
		}

		public override void CloseStream()
		{
			// A second close returns without effect.
			if (IsClosed)
			{
				return;
			}
			if (!IsInitialized)
			{
				OnBeforeFinish();
			}
			writer.CopyFromStream();
			OnAfterFinish();
			digest.FlushStream();
			digest.ResetStream();
			IsClosed = true;
		}

		public override void Flush()
		{
			if (IsClosed)
			{
				throw new IOException(DaemonDataSourceFactory.ResolveName('\u0092', 1, 1485146770, typeof(EvdeFen.Sql.ISupportConnection)));
			}
			writer.FlushAll();
			digest.FlushStream();
		}

		protected internal void WriteValue(int a)
		{
			writer.WriteInt32(a);
		}

		internal static System.Version GetVersion<T0>(T0 os, int key1, int key2) where T0 : class
		{
			// Throws InvalidCastException unless os is an OperatingSystem.
			return ((System.OperatingSystem)(object)os).Version;
		}
	}
}
