using System.Collections;
using System.Security.Cryptography;

namespace DataAccess
{
	/// <summary>
	/// Collects one ColumnReader per numbered "-hk" host-key entry, counting from 1 until the first
	/// missing index.
	/// </summary>
	internal class ResultListBase : ClientBase
	{
		private QueryEvaluationResult2.TipCache tipCache;

		internal ItemList Results;

		public ItemList GetHeaderSeparator()
		{
			return this.tipCache.Tips as ItemList;
		}

		public ResultListBase(string target, FileTransfer settings, int mode) : base(target, settings, mode)
		{
			this.tipCache.Tips = new ItemList();
			object prefix = settings.GetPendingText2();
			int index = 1;
			// Numbering must be contiguous: a gap at index n stops the scan, and later entries are
			// never read.
			while (settings.TryLoadEntry(ArrayJoiner.JoinValues(new object[]
			{
				prefix as string,
				"-hk",
				index,
				StringResolver.DecodeString(4L, null, 994157577, 4)
			}, 'Ͼ', 'Δ')))
			{
				MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(this.tipCache.Tips, new ColumnReader(this.GetTarget(), settings, mode), 885, 836);
				index++;
			}
			// Called with the same prefix after the host-key scan ends.
			settings.ValidateInput((string)prefix);
		}

		internal static HashAlgorithm CreateHasher<T0>(T0 name, short key1, char key2) where T0 : class
		{
			if (((key2 ^ key1) - 92) == 0)
			{
				return HashAlgorithm.Create(name as string);
			}
			return null;
		}
	}
}
