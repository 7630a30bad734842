/*
 * Moves a file or a directory tree between two paths read from the context, using the file service
 * the context supplies. Exec reads the Path, NewPath and Backup inputs, maps and encodes both
 * paths, and asks the service whether the source exists and whether ReadFileText reports it as
 * "file". A file goes through _doMove once, and anything else goes through _doMoveDir recursively.
 * The helpers read the Context, fileService and Recursive fields that Exec sets, so Exec must run
 * first. Each moved file and each subdirectory sets the source and newpath outputs and pushes an
 * item stamped with the current time.
 */
using System;
using System.IO;
using MelmeTro;
using MelmeTro.core.j2cs;
using DataAccess;


namespace MelmeTro.FileOps
{
	public partial class Move : MIRORELOperation
	{
		public string Info()
		{
			return "Moves a file";
		}

        internal string SourcePath = null;
        /// <summary>
        /// Set true only when the source reads as "file". It selects the single-file branch in
        /// Exec.
        /// </summary>
        internal bool IsDone = false;
        /// <summary>
        /// Taken from the "Backup" input. When it is true, a missing target is passed to MoveFile
        /// with "recursive" instead of raising an error, and _doMove hands "recursive" to
        /// ExecuteFile.
        /// </summary>
        internal bool Recursive = false;
        internal MIRORELContext Context = null;
        internal IFileServiceExtended fileService = null;

        public void Exec(MIRORELContext ctx)
        {
            string info1;
            string info2;
            Context = ctx;
            IsDone = false;
            this.Recursive = MIRORELUtils.GetAsBool(ctx.GetInput("Backup"));
            try {
                info1 = StringHelpers.EncodeText(ctx.MapPath(ctx.GetInput("Path")), "path");
                info2 = StringHelpers.EncodeText(ctx.MapPath(ctx.GetInput("NewPath")), "path");
            } catch (Exception _e) {
                throw new MIRORELException("Failed to check the arguments of FileOps.move. ", StringHelpers.ExceptionText(_e));
            }

            // The check compares the strings after mapping and encoding, so two inputs that map to
            // the same path are rejected.
            if (info1 == info2) {
                StringHelpers.ThrowError("At least one of the input validation of FileOps.move is failed.Please check the input.");
            }
            // This cast sits outside any try block, so a service of another type fails here with
            // an InvalidCastException.
            fileService = (IFileServiceExtended)(RoutingFileService)ctx.GetService("MIRORELFileService");
            SourcePath = info1;

            try {
                //check the source file.
                if (fileService.FileExists(SourcePath, "default") == false) {
                    StringHelpers.ThrowError("The source file specified is not exists. File: " + SourcePath);
                }
                if (fileService.ReadFileText(SourcePath, "default") == "file") {
                    IsDone = true;
                }
            } catch (System.IO.IOException _e) {
                throw new MIRORELException("Failed to check the source. ", StringHelpers.ExceptionText(_e));
            }

            if (IsDone) {
                string _pd = info2;
                // Trims the last segment to get the parent directory, so "a/b/c.txt" becomes "a/b"
                // when the separator is "/". A path without a separator is checked whole.
                int pos = _pd.LastIndexOf(JavaFile.separator);
                if (pos != -1) {
                    _pd = _pd.Substring(0, pos);
                }

                try {
                    //check the target dir.
                    if (fileService.FileExists(_pd, "default") == false) {
                        if (this.Recursive == true) {
                            fileService.MoveFile(_pd, "recursive");
                        } else {
                            StringHelpers.ThrowError("The target dir is not exists. Dir: " + _pd);
                        }
                    }
                    //finally execute the move action
                    _doMove(SourcePath, info2);
                } catch (System.IO.IOException _e) {
                    StringHelpers.RethrowAsMirorelException(_e, "Failed to set source file. Path: " + SourcePath + ", NewPath: " + info2 + ". " + StringHelpers.ExceptionText(_e));
                }
                return;
            }

            try {
                // A folder can't be moved into a path inside itself.
                if (info2.StartsWith(info1 + JavaFile.separator, StringComparison.Ordinal)) {
                    StringHelpers.ThrowError("Do NOT support moving a directory into itself.");
                }
                if (fileService.ReadFileText(info2, "default") == "file" && fileService.FileExists(info2, "default") == true) {
                    StringHelpers.ThrowError("Do NOT support moving a directory to a file.");
                }
                if (fileService.FileExists(info2, "default") == false) {
                    if (this.Recursive == true) {
                        fileService.MoveFile(info2, "recursive");
                    } else {
                        StringHelpers.ThrowError("The target dir is not exists. Dir: " + info2);
                    }
                }
                _doMoveDir(SourcePath, info2);
            } catch (Exception _e) {
                // Any exception from the checks or from the recursive walk is rethrown here with
                // both paths attached.
                StringHelpers.RethrowAsMirorelException(_e, "Failed to do move. from=" + SourcePath + ", to=" + info2 + ", cause=" + StringHelpers.ExceptionText(_e) + ".");
            }
        }

        private void _doMoveDir(String pathFrom, String pathTo)
        {
            fileService.MoveFile(pathTo, "recursive");
            ObjectMetadata[] res = (ObjectMetadata[])fileService.ListFiles(pathFrom, "*", "default");

            for (int i = 0; i < res.Length; i++) {
                ObjectMetadata _fi = res[i];
                // The child's target is pathTo joined with the entry's Catalog, so "/t" and "x"
                // give "/t/x". The entry's Owner is used as the child's source.
                string _ofi = pathTo + JavaFile.separator + _fi.Catalog;
                if (_fi.Hash == "directory")
                {
                    // The recursion runs before this level's outputs are set, so a nested
                    // directory's contents are recorded before the directory itself.
                    _doMoveDir(_fi.Owner, _ofi);
                    Context.SetOutput("source", _fi.Owner);
                    Context.SetOutput("newpath", _ofi);
                    Context.PushItem(_fi.Owner, "source=" + _fi.Owner + ", newpath=" + _ofi + ", time=" + StringHelpers.CurrentTimestamp() + ".");
                }
                else if (_fi.Hash == "file")
                {
                    _doMove(_fi.Owner, _ofi);
                }
            }
            // Runs on pathFrom only after every child has been handled.
            fileService.CopyFile(pathFrom, "default");
        }

        private void _doMove(String args1, String args2)
        {
            fileService.ExecuteFile(args1, args2, this.Recursive ? "recursive" : "default");
            // Each call overwrites the same source and newpath output keys, so after a tree move
            // they hold the last entry processed.
            Context.SetOutput("source", args1);
            Context.SetOutput("newpath", args2);
            Context.PushItem(args1, "source=" + args1 + ", newpath=" + args2 + ", time=" + StringHelpers.CurrentTimestamp() + ".");
        }

        public Move()
        {
        }

	}

}
