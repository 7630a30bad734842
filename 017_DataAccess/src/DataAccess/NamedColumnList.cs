/*
 * A column list adding nothing to its base except DefaultLabel, which the static constructor fills
 * after registering the resource resolver.
 */
namespace DataAccess
{
	internal sealed class NamedColumnList : execmodel.ColumnList
	{
		public static string DefaultLabel;

		public NamedColumnList(string name, execmodel.IOperator parent) : base(name, parent)
		{
		}

		static
		NamedColumnList()
		{
			QueryNormalizer2.RegisterResourceResolver();
			DefaultLabel = ReturnValueCommand.DecodeTableEntry(1079493553, 11, 2, 0L);
		}
	}

}
