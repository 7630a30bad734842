using System;
using System.Collections;
using System.Configuration.Install;
using System.Management;
using System.ServiceProcess;
using System.Windows.Forms;
using DataAccess;
namespace DataAccess
{
	internal sealed partial class KeyExporter
	{
		/// <summary>
		/// Picks one of two readers by testing the text against a fixed marker, then fills instance
		/// from the resulting session.
		/// </summary>
		public static void ParseKeyBlob(KeyBlob instance, string SMTPAuth_val)
		{
			object session = null;
			if (EvdeFen.Functions.ACOS.Ⴈ<string, string>(SMTPAuth_val, MelmeTro.core.ConnectionOption.DecodeString(15, 1116069368, 4), 'ͷ', 771))
			{
				session = ႷႭႣ(SMTPAuth_val);
			}
			else
			{
				session = ႷႭႠ(SMTPAuth_val);
			}
			ႰႤႰ(instance, (SessionBase2)session);
		}
		/// <summary>
		/// Parses data into a new KeyBlob and returns the wrapped key as a string using the given
		/// transfer encoding and charset.
		/// </summary>
		public static string ProcessKeyText(string data, string contenttransferencoding, string charset)
		{
			KeyBlob blob = new KeyBlob();
			ParseKeyBlob(blob, data);
			return (string)StringDecoder.DecodeAll(WrapKey(blob, contenttransferencoding, charset));
		}
		/// <summary>
		/// Drops one leading zero byte, so a value such as 00 A1 B2 becomes A1 B2. Data must hold
		/// at least one byte, or the index throws.
		/// </summary>
		private static byte[] TrimLeadingZero(byte[] data)
		{
			if (data[0] == 0)
			{
				return StringDecoder.SliceBytes(data, 1, data.Length - 1);
			}
			return data;
		}
		public static string TryReadText(byte[] str)
		{
			// Any exception while reading is caught, so callers always get a string and never an
			// exception from this method.
			string result;
			try
			{
				ByteBuffer4 buffer = new ByteBuffer4(str);
				// These calls run in a fixed order and advance the buffer, so the string is read
				// from the position they leave.
				buffer.ႠႥ();
				buffer.ႭႰႭ();
				buffer.ႠႥ();
				result = (string)buffer.ႭႰႨ();
			}
			catch (Exception)
			{
				return ResponseParser.DecodeStringAlternate(2, 333513040, '¹');
			}
			return result;
		}
	}
}
