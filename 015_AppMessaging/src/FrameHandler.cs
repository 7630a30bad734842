/*
 * Gives frame listeners a base whose callbacks all have empty virtual bodies, so a subclass
 * overrides only the events it handles and the rest are ignored.
 */
namespace App.Messaging
{
	/// <summary>
	/// Abstract and stateless, so it is used only through a subclass.
	/// </summary>
	internal abstract class FrameHandler : FrameListener
	{
		public virtual void OnCodeReceived(int code, string message)
		{
		}

		public virtual void OnRecordReceived(string name, int index, string value)
		{
		}

		public virtual void OnLabelReceived(int id, string label)
		{
		}

		public virtual void OnValueReceived(int id, string value)
		{
		}

		public virtual void OnFullRecordReceived(string name, string type, string source, string target, int offset, int length, int flags, string text, int[] values)
		{
		}

		public virtual void OnRangeReceived(string name, int start, int end, string value)
		{
		}

		public virtual void OnBlockReceived(int id, byte[] buffer, int offset, int count, string name, string type, int flags)
		{
		}

		/// <summary>
		/// Does nothing by default because this class holds no buffered data.
		/// </summary>
		public virtual void Flush()
		{
		}

		public virtual void OnFlagsReceived(byte[] data, string name, string key, string value, bool[] flags)
		{
		}

		public virtual void OnTextReceived(string text)
		{
		}
	}
}
