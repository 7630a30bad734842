namespace DataAccess
{
	/// <summary>
	/// The second (secondKeySchedule) and third (thirdKeySchedule) DES key schedules of the Triple DES transform
	/// TripleDesTransform, which keeps the first itself.
	/// </summary>
	internal sealed class CipherContext
	{
		internal uint[] secondKeySchedule;

		internal uint[] thirdKeySchedule;
	}
}
