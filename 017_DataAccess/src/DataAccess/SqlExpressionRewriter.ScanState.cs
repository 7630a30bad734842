using System;
using EvdeFen.Sql;
namespace DataAccess
{
	internal abstract partial class SqlExpressionRewriter
	{
		// Nested Types
		internal sealed class ScanState
		{
			// Variables
			internal ValueResolver Kind;
			internal string Label;
			internal bool IsActive;
			internal int Depth;

			internal ScanState()
			{
			}
		}
	}
}
