using System;

namespace DataAccess
{
	partial class PushPatternMocker
	{
		/// <summary>
		/// The two extra arguments are not used; the call is a plain character replace. The value
		/// must be a string, or the cast throws.
		/// </summary>
		internal static String ReplaceCharacters<T0>(T0 value, char oldChar, char newChar, short checkA, int checkB)
			where T0: class
		{
			return ((string)(object)value).Replace(oldChar, newChar);
		}
		/// <summary>
		/// Forwards one block to the hash algorithm and returns its byte count; the last two
		/// arguments are not used.
		/// </summary>
		internal static int TransformHashBlock<T0>(T0 hash, byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset, char checkA, int checkB)
			where T0: System.Security.Cryptography.HashAlgorithm
		{
			return hash.TransformBlock(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
		}
	}
}
