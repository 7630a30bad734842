/*
 * Holds the fields describing one archive entry together with an eight-byte header buffer, which
 * the constructor fills from a three-byte value through SessionHandler3.WriteFrameHeader before
 * MarkFlags adjusts it.
 */
using System;
using System.Security.Cryptography;
using Microsoft.VisualBasic;
using System.Media;
using System.Windows.Forms;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Management;
using System.Security.Principal;
using nsoftware.IPWorksSSH;
namespace DataAccess
{
	internal sealed class ArchiveHeader
	{
		public string FileName;
		public string Label = ResponseParser.DecodeStringAlternate(0, 333513042, '\'');
		public string Tag = ResponseParser.DecodeStringAlternate(1, 333513043, '\u0002');
		public long Offset;
		public long Length;
		public long Position;
		public long HeaderSize;
		public bool IsFinal = false;
		public bool IsValid = false;
		public byte[] HeaderBytes;
		public ArchiveHeader()
		{
			HeaderBytes = new byte[8];
			byte[] version = new byte[3];
			version[0] = 54;
			version[1] = 52;
			version[2] = 52;
			SetHeader(version);
		}
		internal void SetHeader(byte[] header)
		{
			SessionHandler3.WriteFrameHeader(header, HeaderBytes);
		}
		/// <summary>
		/// Bytes 4 to 6 are read as offsets from 48, and any offset above zero gets its low bit
		/// set, so 52 (offset 4) becomes 53, while 48 or lower stays unchanged.
		/// </summary>
		internal void MarkFlags()
		{
			if (HeaderBytes[4] - 48 > 0) HeaderBytes[4] = (byte)(48 + (HeaderBytes[4] - 48 | 1));
			if (HeaderBytes[5] - 48 > 0) HeaderBytes[5] = (byte)(48 + (HeaderBytes[5] - 48 | 1));
			if (HeaderBytes[6] - 48 > 0) HeaderBytes[6] = (byte)(48 + (HeaderBytes[6] - 48 | 1));
		}
		/// <summary>
		/// Returns the smaller length only when key1 XOR key2 equals 38, for example 0 and 38; any
		/// other pair returns first as it is.
		/// </summary>
		internal static long MinimumLength(long first, long second, short key1, short key2)
		{
			long result = first;
			if (((key2 ^ key1) - 38) == 0)
			{
				result = Math.Min(first, second);
			}
			return result;
		}
	}
}
