namespace DataAccess
{
	/// <summary>
	/// The second (Ⴄ) and third (Ⴗ) DES key schedules of the Triple DES transform
	/// TripleDesTransform, which keeps the first itself.
	/// </summary>
	internal sealed class CipherContext
	{
		internal uint[] Ⴄ;

		internal uint[] Ⴗ;
	}
}
