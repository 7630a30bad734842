using System;
using System.Text;
using System.Security.Cryptography;

using EvdeFen.Functions;
using MelmeTro.core;

namespace EvdeFen.Functions {
  /// <summary>
  /// A simple function hashing a plaintext string provided as input
  /// returning the hash value of the input using
  /// the hash function provided as the first argument.
  /// 
  /// METHOD	    An expression that specifies the hashing algorithm that is used. 
  ///             Valid values include MD5,SHA1,SHA2_256, and SHA2_512.
  /// INPUT	      An expression of type string or byte[].   
  /// HASH	      The hash value, or null for an unknown algorithm.
  /// </summary>
  internal class HASHBYTES : DbFunction {
    /// <summary>
    /// Takes at least and at most two arguments: the algorithm name, then the input.
    /// </summary>
    public HASHBYTES()
        : base("HASHBYTES", 1, 2, 2){}

    public override object Evaluate(object[] parameters) {
      string findAlgorithm;
      byte[] value;
      object hash = null;

      CheckParameters(parameters);

      // A null in either argument yields null rather than an error, as a SQL function is expected
      // to.
      if (IsNullParameter(parameters[0]) || IsNullParameter(parameters[1]))
      {
        return hash;
      }

      // convert to upper case to allow function caller to vary case
      findAlgorithm = ((string)parameters[0]).ToUpper();

			// Any input that is neither text nor bytes is an error, while an unknown algorithm
			// only returns null.
			if (!(parameters[1] is string) && !(parameters[1] is byte[])) {
        throw FunctionExceptions.Exception(GetName(), FunctionExceptions.LocalizedMessage("N for second argument needs to be a byte array."));
      }

      // Text is turned into bytes first, so the same text always hashes the same way however it
      // arrives.
      value = (parameters[1] is string) ? Utilities.GetBytes((string) parameters[1]) : (byte[])parameters[1];

			if (findAlgorithm == "MD5") {
				hash = Utilities.GetHash("md5", value);
			}
			else if (findAlgorithm == "SHA1") {
				hash = Utilities.GetHash("sha", value);
			}
			else if (findAlgorithm == "SHA2_256") {
				hash = Utilities.GetHash("sha256", value);
			}
			else if (findAlgorithm == "SHA2_512") {
				hash = Utilities.GetHash("sha512", value);
			}
			else {
				// An unrecognised algorithm name yields null, matching the documented result.
				hash = null;
			}
			return hash;
		}

  }
}
