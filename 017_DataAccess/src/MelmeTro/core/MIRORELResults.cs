using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// Collects the items a script pushes.
	/// </summary>
	public class MIRORELResults : MIRORELCallback
	{
		private JavaArrayList<MIRORELItem> items = new JavaArrayList<MIRORELItem>();

		public void FireItem(MIRORELItem item)
		{
			items.Add(item);
		}

		/// <summary>
		/// The items pushed so far.
		/// </summary>
		public JavaArrayList<MIRORELItem> GetItems()
		{
			return items;
		}
	}
}
