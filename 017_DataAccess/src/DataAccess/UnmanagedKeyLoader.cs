/*
 * Skips two leading Int32 values in a key blob and reads five bit-fields into P, D, InverseQ,
 * Exponent and Q, then runs LoadComponents with the key name.
 */
namespace DataAccess
{

	using System;
	using System.Security.Cryptography;

	internal sealed class UnmanagedKeyLoader : KeyComponentsBase
	{

		static UnmanagedKeyLoader()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public UnmanagedKeyLoader(byte[] keyBlob, string keyName)
		{
			object byteData = new ByteBuffer3(keyBlob);
			try
			{
				((ByteBuffer3)byteData).ReadInt32();
				((ByteBuffer3)byteData).ReadInt32();
				this.P = new BigNumber(1, ((ByteBuffer3)byteData).ReadBitField());
				// D is read before InverseQ here, the reverse of the order the DSA loaders use.
				this.D = new BigNumber(1, ((ByteBuffer3)byteData).ReadBitField());
				this.InverseQ = new BigNumber(1, ((ByteBuffer3)byteData).ReadBitField());
				this.Exponent = new BigNumber(1, ((ByteBuffer3)byteData).ReadBitField());
				this.Q = new BigNumber(1, ((ByteBuffer3)byteData).ReadBitField());
			}
			catch (Exception)
			{
				System.Collections.Generic.IEnumerable<char> message;
				message = MelmeTro.Formatters.toitalic.Ⴃ(991517201, '\u0003', 4);
				throw new AppException(280, message as string);
			}
			this.LoadComponents(keyName);
		}

		/// <summary>
		/// Returns the byte at pointer plus offset through Marshal.ReadByte; key1 and key2 do not
		/// affect the result.
		/// </summary>
		internal static byte ReadUnmanagedByte(System.IntPtr pointer, int offset, char key1, int key2)
		{
			return System.Runtime.InteropServices.Marshal.ReadByte(pointer, offset);
		}
	}
}
