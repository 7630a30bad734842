using System;
using System.Security.Cryptography;

namespace App.Messaging
{
	/// <summary>
	/// A Random whose numbers and bytes come from the platform's cryptographic generator, for
	/// key generation.
	/// </summary>
	internal sealed class SecureRandomSource : Random
	{
		private readonly RandomNumberGenerator source = RandomNumberGenerator.Create();

		protected override double Sample()
		{
			byte[] bytes = new byte[8];
			source.GetBytes(bytes);
			return (BitConverter.ToUInt64(bytes, 0) >> 11) * (1.0 / (1UL << 53));
		}

		public override void NextBytes(byte[] buffer)
		{
			source.GetBytes(buffer);
		}
	}
}
