using System.Collections;

namespace App.Messaging
{
	/// <summary>
	/// IReadable over a copy of the values taken when it is made, so the source may change (keys
	/// removed, say) while the walk goes on.
	/// </summary>
	internal sealed class SnapshotReader : IReadable
	{
		private readonly object[] values;
		private int position;

		internal SnapshotReader(ICollection source)
		{
			values = new object[source.Count];
			source.CopyTo(values, 0);
		}

		public bool HasValue()
		{
			return position < values.Length;
		}

		public object GetValueObject()
		{
			return values[position++];
		}
	}
}
