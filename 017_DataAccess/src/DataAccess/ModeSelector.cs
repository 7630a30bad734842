/*
 * Stores a mode number that must be 3 or 4 and returns it from GetMode. For example, new
 * ModeSelector(4).GetMode() gives 4, while 5 throws AppException 280.
 */
namespace DataAccess
{
	internal sealed class ModeSelector
	{
		private NetworkUtilities.ParseState state;

		static ModeSelector()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public ModeSelector(int mode)
		{
			if (!((mode == 3) || (mode == 4)))
			{
				throw new AppException(280, MelmeTro.Formatters.toitalic.Ⴃ(991498666, 'u', 5));
			}
			this.state.Value = mode;
		}
		public int GetMode()
		{
			return this.state.Value;
		}
	}
}
