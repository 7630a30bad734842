using System.IO;

namespace MelmeTro
{
	/// <summary>
	/// File access for scripts, over the local disk or a remote store named by the path.
	/// </summary>
	public interface MIRORELFileService
	{
		Stream Open(string path, string mode, bool flag);

		Stream OpenWrite(string path, string mode, bool flag);

		void Move(string source, string destination);

		void Delete(string path);

		void CreateDir(string path);

		string GetFileName(string path);

		long GetLastModified(string path);
	}
}
