/*
 * Pairs the done token of a database change with the tokens gathered as errors, storing both
 * references as given without checks.
 */
namespace TDS.Core
{
	public sealed class TDS_ChangeDatabaseResponse
	{
		public readonly TDS_DONE done;
		public readonly MelmeTro.core.j2cs.JavaArrayList<TDS_Token> Errors;

		public TDS_ChangeDatabaseResponse(TDS_DONE done, MelmeTro.core.j2cs.JavaArrayList<TDS_Token> Errors)
		{
			this.done = done;
			this.Errors = Errors;
		}
	}
}
