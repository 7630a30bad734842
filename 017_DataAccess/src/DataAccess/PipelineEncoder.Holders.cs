namespace DataAccess
{
	/// <summary>
	/// The key schedule CbcCipher (6a9e66e1….cs) keeps in a nested holder of PipelineEncoder
	/// (PipelineEncoders.cs, left out).
	/// </summary>
	internal sealed partial class PipelineEncoder
	{
		internal sealed class WordTable
		{
			internal uint[] Words = null;
		}
	}
}
