using EvdeFen.Sql;

namespace TDS.Core
{
	/// <summary>
	/// A parameter term that the TDS dialect writes as its name (TDSSDialect.WriteTerm). The
	/// dialect reads parameters as ROW_NUMBER() formulas, so nothing here creates one; a metadata
	/// listing also names it as a decoder type key.
	/// </summary>
	public class TDSParameterColumn : SqlGeneralColumn
	{
	}
}
