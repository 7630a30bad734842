namespace DataAccess
{
	partial class ConditionRewriter
	{
		/// <summary>
		/// The expanded key schedule AesTransform keeps for its block calls.
		/// </summary>
		internal sealed class HashBuffer
		{
			internal uint[] Words;
		}
	}
}
