/*
 * A column list that adds nothing to its base, plus a static helper returning a path's parent
 * directory and a nested plain holder of SQL objects.
 */
using System.IO;

namespace DataAccess
{
	internal sealed class ParentDirectoryColumnList : execmodel.ColumnList
	{
		public ParentDirectoryColumnList(string name, execmodel.IOperator parent) : base(name, parent)
		{
		}

		static
		ParentDirectoryColumnList()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static DirectoryInfo GetParentDirectory<T>(T path, char first, char second) where T : class
		{
			// T must be a string at run time or the cast throws, and a root path yields null.
			return Directory.GetParent((string)(object)path);
		}

		internal sealed class SourceBuildState
		{
			internal string Text;

			internal global::EvdeFen.Sql.SqlJoin Join;

			internal global::EvdeFen.Sql.SqlTable Table;

			internal global::EvdeFen.Sql.SqlQueryStatement Query;

			internal global::EvdeFen.Sql.SqlFormulaColumn FormulaColumn;

			internal global::EvdeFen.Sql.SqlCrossApply CrossApply;
		}
	}

}
