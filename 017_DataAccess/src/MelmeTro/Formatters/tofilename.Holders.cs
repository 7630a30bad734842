namespace MelmeTro.Formatters
{
	partial class tofilename
	{
		/// <summary>
		/// The third DES key schedule of a triple DES transform (TripleDesDecryptor).
		/// </summary>
		internal struct KeyHolder
		{
			internal uint[] Keys;
		}
	}
}
