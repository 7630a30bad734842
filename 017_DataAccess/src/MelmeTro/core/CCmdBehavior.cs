namespace MelmeTro.core
{
	/// <summary>
	/// The command behavior flags a statement runs with: 015's ResultFlags under 017's names, the
	/// bits numbered as System.Data's CommandBehavior (schema only 2, single row 8).
	/// </summary>
	internal class CCmdBehavior : App.Messaging.ResultFlags
	{
		public static bool IsSchemaOnly(int behavior)
		{
			return IsStrict(behavior);
		}

		public static bool IsSingleRow(int behavior)
		{
			return IsNullable(behavior);
		}
	}
}
