/*
 * Integer constants naming command kinds: text, table and procedure.
 */
namespace MelmeTro.core
{
	public class CCmdTypes
	{
		public const int TEXT = 1;
		public const int TABLE = 512;
		public const int PROCEDURE = 4;
	}
}
