using System;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public
{
	/// <summary>
	/// A native structure in unmanaged memory, as the IP Helper calls fill it: either a buffer of
	/// the structure's Size that this object allocates (zeroed) and frees on Dispose, or a view over
	/// memory at a given address that belongs to another buffer. Offsets are in bytes; subclasses
	/// compute them from PTR_SIZE.
	/// </summary>
	internal class StructBase : IDisposable
	{
		public static readonly int PTR_SIZE = IntPtr.Size;

		protected IntPtr BufferPointer;

		private bool allocated;

		/// <summary>
		/// A new zeroed buffer of Size bytes.
		/// </summary>
		protected StructBase(bool force, bool docopy)
			: this(force, docopy, IntPtr.Zero)
		{
		}

		/// <summary>
		/// A view over the memory at ptr; with a zero ptr, a new zeroed buffer of Size bytes.
		/// </summary>
		protected StructBase(bool force, bool docopy, IntPtr ptr)
		{
			if (ptr == IntPtr.Zero)
			{
				AllocateBuffer(Size);
			}
			else
			{
				BufferPointer = ptr;
			}
		}

		protected virtual int Size
		{
			get { return 0; }
		}

		protected IntPtr Pointer
		{
			get { return BufferPointer; }
		}

		/// <summary>
		/// Replaces the buffer with a new zeroed one of size bytes.
		/// </summary>
		protected void AllocateBuffer(int size)
		{
			Free();
			BufferPointer = Marshal.AllocHGlobal(Math.Max(size, 1));
			allocated = true;
			for (int i = 0; i < size; i++)
			{
				Marshal.WriteByte(BufferPointer, i, 0);
			}
		}

		/// <summary>
		/// Grows the buffer to size bytes for a native call that reported it needs more; the
		/// buffer may move.
		/// </summary>
		protected void Resize(int size)
		{
			AllocateBuffer(size);
		}

		/// <summary>
		/// The address of the structure embedded at offset.
		/// </summary>
		protected IntPtr ReadStruct(int offset, int size)
		{
			return BufferPointer + offset;
		}

		protected IntPtr ReadIntPtr(int offset)
		{
			return Marshal.ReadIntPtr(BufferPointer, offset);
		}

		protected int ReadInt32(int offset)
		{
			return Marshal.ReadInt32(BufferPointer, offset);
		}

		/// <summary>
		/// The zero-terminated text at offset, read within maxBytes bytes: one byte a character
		/// (ansi), else UTF-16.
		/// </summary>
		protected string ReadCString(int offset, int maxBytes, bool ansi = true)
		{
			byte[] bytes = new byte[maxBytes];
			Marshal.Copy(BufferPointer + offset, bytes, 0, maxBytes);
			if (ansi)
			{
				int end = Array.IndexOf(bytes, (byte)0);
				return System.Text.Encoding.Default.GetString(bytes, 0, end < 0 ? maxBytes : end);
			}
			string text = System.Text.Encoding.Unicode.GetString(bytes, 0, maxBytes - maxBytes % 2);
			int stop = text.IndexOf('\0');
			return stop < 0 ? text : text.Substring(0, stop);
		}

		public virtual void Dispose()
		{
			Free();
		}

		private void Free()
		{
			if (allocated)
			{
				Marshal.FreeHGlobal(BufferPointer);
				allocated = false;
			}
			BufferPointer = IntPtr.Zero;
		}
	}
}
