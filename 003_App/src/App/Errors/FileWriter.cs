/*
 * Opens a file for writing: every constructor chains to the four-argument one, which defaults to
 * overwriting with FileShare.None and stores what FileOpener.t returns in v.
 */
using System;
using System.IO;

namespace App.Errors
{
    internal sealed class FileWriter:WriterBase
    {
        internal FileWriter(FileOpener opener)
      : this(opener.x(), false)
        {
        }

        internal FileWriter(string path)
          : this(path, false)
        {
        }

        internal FileWriter(string path,bool append)
      : this(path, append, System.IO.FileShare.None)
        {
        }

        internal FileWriter(string path, bool append,System.IO.FileShare share)
        {
            try
            {
                this.v = FileOpener.t(path, append ? System.IO.FileMode.Append : System.IO.FileMode.Create, System.IO.FileAccess.Write, share);
            }
            catch (System.Exception ex)
            {
                // Any failure, even a non-IO exception, surfaces as IOException keeping the
                // original message and inner exception.
                throw new System.IO.IOException(ex.Message, ex);
            }
        }



    }
}
