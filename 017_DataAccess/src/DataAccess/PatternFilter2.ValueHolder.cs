namespace DataAccess
{
	internal partial class PatternFilter2
	{
		/// <summary>
		/// CipherEncryptor's keyed RC4 generator, set in place in its constructor (CipherDecryptor
		/// keeps the same generator as a plain field).
		/// </summary>
		internal struct ValueHolder
		{
			internal Rc4RandomGenerator State;
		}
	}
}
