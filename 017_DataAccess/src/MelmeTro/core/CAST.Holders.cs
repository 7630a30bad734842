namespace MelmeTro.core
{
	internal partial class CAST
	{
		/// <summary>
		/// BufferedWriter's state: how many times each name is in use.
		/// </summary>
		internal sealed class NameTable
		{
			internal MelmeTro.core.j2cs.JavaHashtable<string, int> Counts;
		}
	}
}
