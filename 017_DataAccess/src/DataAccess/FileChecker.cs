/*
 * Checks whether a file exists behind a char-keyed switch, and declares FileEntry, a holder that
 * pairs a path with a ByteBuffer7 owner.
 */
namespace DataAccess
{
	using System.IO;
	
	internal sealed class FileChecker : StreamFormatter
	{
		public FileChecker()
		{
			this.ConfigureWithFlag(24, 1, false);
			this.Depth = 3;
		}

		static FileChecker()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static bool CheckFileExists<T0>(T0 t, char c, char d) where T0 : class
		{
			int num = 0;
			bool flag;
			// Only d ^ c == 15 consults File.Exists. Any other pair returns true without touching
			// the disk.
			switch (((d ^ c) - 15 ^ num))
			{
			case 0:
				flag = File.Exists(((string)(object)t));
				break;
			default:
				flag = true;
				break;
			}
			return flag;
		}

		internal sealed class FileEntry
		{
			internal string Path;

			internal ByteBuffer7 Owner;

			internal FileEntry()
			{
			}
		}
	}
}
