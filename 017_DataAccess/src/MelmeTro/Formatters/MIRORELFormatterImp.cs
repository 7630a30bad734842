/*
 * Two formatters turn a value into a string. sha2hash hashes the value's UTF-8 bytes with SHA-256,
 * SHA-384 or SHA-512, chosen by the first parameter, and returns the digest as Base64 or hex,
 * chosen by the second. snowflake ignores the value and returns an id built by Utilities.Snowflake
 * from a sequence and a worker number taken from the parameters.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using MelmeTro.core;

namespace MelmeTro.Formatters
{
	/// <summary>
	/// Creates a SHA2 digest of the given string.
	/// 
	/// The formatter allows for two optional parameters:
	///     bitsize = 256 | 384 (default) | 512
	///     base64 = true (default) | false (uppercase hex)
	/// </summary>
	public partial class sha2hash : SingleValueNotNullFormatter, MIRORELFormatter
	{
		public string Info()
		{
			return "Formats a string according to the specified type of SHA2.";
		}

		public override String Format(String aval, String[] param)
		{
			String avalString = aval;

			String bitString = "384"; // default
			// An absent or empty first parameter keeps 384, and any value other than 256, 384 or
			// 512 throws MIRORELException.
			if (param.Length > 0 && !Utilities.IsNullOrEmpty(param[0]))
				bitString = param[0];

			HashAlgorithm hashAlg = null;
			if (Utilities.EqualIgnoreCase("256", bitString))
				hashAlg = new SHA256CryptoServiceProvider();
			else if (Utilities.EqualIgnoreCase("384", bitString))
				hashAlg = new SHA384CryptoServiceProvider();
			else if (Utilities.EqualIgnoreCase("512", bitString))
				hashAlg = new SHA512CryptoServiceProvider();
			else
				throw new MIRORELException(Utilities.GetClassName(this),
					"Unsupported sha2 bit size of format option provided:" + bitString + "");

			// A SHA-384 digest is 48 bytes, so its Base64 form is 64 characters with no padding.
			byte[] hash = hashAlg.ComputeHash(Encoding.UTF8.GetBytes(avalString));

			bool useBase64 = true;
			if (param.Length > 1)
				useBase64 = Utilities.GetValueAsBool(param[1], true);

			String result = "";
			if (!useBase64)
            {
				result = Utilities.GetPlatformString(Utilities.HexEncode(hash, true));
			}
			else
			{
				result = Convert.ToBase64String(hash);
			}

			return result;
		}
	}

	public class snowflake : SingleValueFormatter, MIRORELFormatter
	{  
		public String Info()
		{
			return "Generates a unique 64-bit Snowflake Id (Distributed ID)";
		}

		public override String Format(String aval, String[] param)
		{
		    int seq = 0;
		    int worker = 0;
		    // A null or short parameter array leaves seq and worker at 0, and those zeros are also
		    // the fallbacks given to GetValueAsInt.
		    if (param != null) 
            {
		        if (param.Length > 0) 
				{
		            seq = Utilities.GetValueAsInt(param[0], seq);
		        }

		        if (param.Length > 1) 
				{
		            worker = Utilities.GetValueAsInt(param[1], worker);
		        }
		    }

			return Utilities.ToString(Utilities.Snowflake(seq, worker));
		}
	}
}
