namespace DataAccess
{
	/// <summary>
	/// The WHEN/THEN branches of a CASE formula and its ELSE (MembershipFormula).
	/// </summary>
	internal sealed class LinkState
	{
		internal MelmeTro.core.j2cs.JavaArrayList<ConditionalFormula> Conditions;

		internal MelmeTro.core.IFormulaEx ElseFormula;
	}
}
