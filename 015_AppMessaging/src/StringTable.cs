using System.Collections.Generic;
using System.Text;

namespace App.Messaging
{
	/// <summary>
	/// Keeps one string per distinct name, so the names a parser reads again and again are the
	/// same objects.
	/// </summary>
	internal sealed class StringTable
	{
		private readonly Dictionary<string, string> names = new Dictionary<string, string>();

		/// <summary>
		/// The text of the buffer from start up to end, as the table's string.
		/// </summary>
		public string Intern(StringBuilder buffer, int start, int end)
		{
			string name = buffer.ToString(start, end - start);
			string known;
			if (names.TryGetValue(name, out known))
			{
				return known;
			}
			names.Add(name, name);
			return name;
		}
	}
}
