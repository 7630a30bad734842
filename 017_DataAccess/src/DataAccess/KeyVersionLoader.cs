/*
 * Reads four length-prefixed byte arrays from a ByteBuffer3 into P, InverseQ, D and Exponent,
 * leaving Q null, then runs LoadComponents with the key name.
 */
namespace DataAccess
{

	using System;
	using System.Security.Cryptography;

	internal sealed class KeyVersionLoader : KeyComponentsBase
	{

		static KeyVersionLoader()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public KeyVersionLoader(ByteBuffer3 reader, string keyName)
		{
			try
			{
				this.P = new BigNumber(1, reader.ReadPrefixedBytes());
				this.InverseQ = new BigNumber(1, reader.ReadPrefixedBytes());
				this.D = new BigNumber(1, reader.ReadPrefixedBytes());
				this.Exponent = new BigNumber(1, reader.ReadPrefixedBytes());
			}
			catch (Exception)
			{
				System.Collections.IEnumerable message;
				message = MelmeTro.Formatters.toitalic.Ⴃ(991517203, '\\', 6);
				throw new AppException(280, message as string);
			}
			this.LoadComponents(keyName);
		}

		/// <summary>
		/// Returns the running CLR version from Environment.Version; key1 and key2 do not affect
		/// the result.
		/// </summary>
		internal static System.Version GetRuntimeVersion(char key1, int key2)
		{
			return System.Environment.Version;
		}
	}
}
