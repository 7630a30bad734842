/*
 * Supplies empty virtual callbacks for notices, counts, labels, titles, status, payloads,
 * warnings, indexes and progress, so a derived handler overrides only the ones it needs.
 */
namespace App.Messaging
{
	internal abstract class MessageHandlerBase2 : MessageSource
	{
		public virtual void OnNotice(string message, int code, string source)
		{
		}

		public virtual void OnCount(int count)
		{
		}

		public virtual void OnLabel(int index, string label)
		{
		}

		public virtual void OnTitle(string title)
		{
		}

		public virtual void OnStatus(int code, string text)
		{
		}

		/// <summary>
		/// Empty by default, so a payload sent to a handler that does not override this is
		/// discarded.
		/// </summary>
		public virtual void OnPayload(byte[] data, string name, string kind, string info, bool[] flags)
		{
		}

		public virtual void OnWarning(string message)
		{
		}

		public virtual void OnIndex(int index)
		{
		}

		public virtual void OnProgress(int current, long total, int step)
		{
		}
	}
}
