using DataAccess;

namespace EvdeFen.Functions
{
	internal partial class LEAST
	{
		internal sealed class LeastState
		{
			internal string SchemaName;
			internal ParserOptions ColumnInfo;
			internal string TableName;
			internal string AliasName;
			internal PathTokenizer LeftOperand;
			internal PathTokenizer RightOperand;
			internal PathTokenizer ResultOperand;
			internal PathTokenizer MinOperand;
			internal PathTokenizer MaxOperand;

			internal LeastState()
			{
			}
		}
	}
}
