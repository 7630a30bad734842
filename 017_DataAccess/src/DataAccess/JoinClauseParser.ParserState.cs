using System.Runtime.InteropServices;
namespace DataAccess;

internal sealed partial class JoinClauseParser
{
	[StructLayout(LayoutKind.Auto)]
	internal struct ParserState
	{
		internal OutputStream cursor;
	}
}
