/*
 * Opens a path for writing and stores the result of ocI.c in Q; shorter constructors default to
 * overwriting with no sharing.
 */
namespace so190b
{

	internal sealed class FileOutputStream : FIq
	{

		internal FileOutputStream(ocI file) : this(file.F(), false)
		{
		}

		internal FileOutputStream(string path) : this(path, false)
		{
		}

		internal FileOutputStream(string path, bool append) : this(path, append, System.IO.FileShare.None)
		{
		}

		internal FileOutputStream(string path, bool append, System.IO.FileShare share)
		{
			try
			{
				Q = ocI.c(path, append ? System.IO.FileMode.Append : System.IO.FileMode.Create, System.IO.FileAccess.Write, share);
			}
			catch (System.Exception ex)
			{
				// Every opening failure surfaces as IOException, keeping the original exception as
				// inner.
				throw new System.IO.IOException(ex.Message, ex);
			}
		}
	}

}
