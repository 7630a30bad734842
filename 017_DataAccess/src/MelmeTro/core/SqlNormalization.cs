namespace MelmeTro.core
{
	/// <summary>
	/// Switches for the SQL normalizer.
	/// </summary>
	public static partial class SqlNormalization
	{
		/// <summary>
		/// When set, the normalizer writes each statement before and after every step.
		/// </summary>
		public static bool ToTrace;
	}
}
