namespace MelmeTro.Formatters
{
	partial class toalphanum
	{
		internal static int GetFeedbackSize<T0>(T0 algorithm, int key1, int key2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			return algorithm.FeedbackSize;
		}

		internal static int GetBlockSize<T0>(T0 algorithm, int key1, int key2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			return algorithm.FeedbackSize;
		}
	}
}
