using System;

using System.Security.Cryptography;
using System.IO;

namespace App.Messaging
{
	/// <summary>
	/// Keyed MD5 helper: the key is fed through HmacCalculator.PrepareKey once at construction, and every later hash
	/// reuses that stored result.
	/// </summary>
	internal sealed class Md5Digest : HmacCalculator
	{
                internal byte[] Hash;
                internal HashAlgorithmBase Algorithm;
		
		internal Md5Digest(byte[] key)
		{
			try
			{
                            Algorithm = HashAlgorithmBase.Create("MD5");
			}
			catch(Exception e)
			{
				// Any failure to create the MD5 algorithm is rethrown as a CodedException, so
				// callers only have to handle one exception type.
				throw new CodedException(e);
			}

			Hash = HmacCalculator.PrepareKey(Algorithm, key);
		}

        public byte[] ComputeHash(byte[] data)
		{
                    return HmacCalculator.ComputeMac(Algorithm, Hash, data);
		}
	}
}
