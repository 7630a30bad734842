namespace DataAccess
{
	partial class ScriptInvoker
	{
		/// <summary>
		/// The 16-byte block decryptor's (WideBlockDecryptor) 1024-word lookup table.
		/// </summary>
		internal sealed class WordBuffer
		{
			internal uint[] words;
		}
	}
}
