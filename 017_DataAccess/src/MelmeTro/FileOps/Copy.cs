/*
 * Copies a file, or the matching contents of a folder, from a source path to a destination path,
 * both read from the context and mapped through it. Exec resolves the source either as a wildcard
 * pattern, split into a folder in SourcePath and a name pattern in FileName, or as a plain path,
 * and the IsDone flag picks the single-file or the folder branch. CopyFile and CopyFolder rely on
 * Exec having set the shared fields first (Context, Files, Overwrite, CreateFolders, FileName).
 * IOExceptions from the file service are reported as MIRORELExceptions that carry both paths.
 */
using System;
using System.IO;

using MelmeTro;
using MelmeTro.core.j2cs;
using DataAccess;

namespace MelmeTro.FileOps
{
    public class Copy : MIRORELOperation
    {
        public string Info()
        {
            return "Copy a file from one place to another";
        }

        /// <summary>
        /// The order matters: the flags and Context are set before any path work, and Files is
        /// fetched before the first check that calls it, because CopyFile and CopyFolder read these
        /// fields rather than taking parameters.
        /// </summary>
        public void Exec(MIRORELContext ctx)
        {
            string destPath = null;
            string filepath = null;

            Context = ctx;
            IsDone = false;
            // Overwrite comes from the "forcedelete" input and CreateFolders from the
            // "ignore_error" input.
            Overwrite = MIRORELUtils.GetAsBool(ctx.GetInput("forcedelete"));
            CreateFolders = MIRORELUtils.GetAsBool(ctx.GetInput("ignore_error"));

            try
            {
                // Mapping failures in either path are reported as a generic MIRORELException carrying
                // the original message.
                filepath = StringHelpers.EncodeText(ctx.MapPath(ctx.GetInput("file")), "");
                destPath = StringHelpers.EncodeText(ctx.MapPath(ctx.GetInput("destination")), "");
            }
            catch (Exception ex)
            {
                throw new MIRORELException(MIRORELException.MIROREL_ERROR_GENERIC, StringHelpers.ExceptionText(ex));
            }

            FileName = ctx.GetInput("");

            //get our FileSystem service:
            Files = (RoutingFileService)ctx.GetService("file");

            // The comparison is ordinal and runs on the mapped, encoded forms, so two spellings
            // that map to the same text are rejected.
            if (string.Equals(filepath, destPath))
            {
                StringHelpers.ThrowError("source file and destination can't be same");
            }

            // A single '*' or '?' anywhere in the path makes it a pattern, and a pattern can't be
            // combined with a non-blank FileName input.
            if (filepath.IndexOf('*') != -1 || filepath.IndexOf('?') != -1)
            {
                if (FileName != null && !string.Equals(FileName, ""))
                {
                    StringHelpers.ThrowError("");
                }

                SourcePath = filepath;
                int x = SourcePath.LastIndexOf(JavaFile.separator);
                if (x != -1)
                {
                    SourcePath = Converter.GetSubstring(SourcePath, 0, x);
                }
                try
                {
                    // This branch never sets IsDone, so a wildcard source always goes to the
                    // folder copy, filtered by this FileName.
                    FileName = Files.GetFileName(filepath);
                }
                catch (IOException)
                {
                    throw new MIRORELException(MIRORELException.MIROREL_ERROR_GENERIC, "");
                }
            }
            else
            {
                SourcePath = filepath;
                try
                {
                    // A missing source is raised as an IOException so the catch below reports it
                    // through ThrowError, naming SourcePath.
                    if (!Files.FileExists(SourcePath, ""))
                    {
                        throw new IOException();
                    }
                    if (string.Equals(Files.ReadFileText(SourcePath, ""), ""))
                    {
                        // This is the only place IsDone becomes true, and it alone routes the call
                        // to the single-file branch.
                        IsDone = true;
                    }
                }
                catch (IOException)
                {
                    StringHelpers.ThrowError("" + SourcePath + "");
                }
            }

            if (IsDone)
            {
                // The folder that must exist is destPath cut at its last separator. It is checked,
                // and handed to MoveFile when CreateFolders is set, before the copy starts.
                string destfolder = destPath;
                int x = destfolder.LastIndexOf(JavaFile.separator);
                if (x != -1)
                {
                    destfolder = Converter.GetSubstring(destfolder, 0, x);
                }
                try
                {
                    if (!Files.FileExists(destfolder, ""))
                    {
                        if (!CreateFolders)
                        {
                            StringHelpers.ThrowError("" + destfolder + "");
                        }
                        Files.MoveFile(destfolder, "");
                    }
                    CopyFile(SourcePath, destPath);
                }
                catch (IOException ex)
                {
                    // Any IOException from the folder check or from CopyFile, including the
                    // overwrite refusal, is rethrown with both paths in the message.
                    StringHelpers.RethrowAsMirorelException(ex, "Copying  files failed, filepath: " + SourcePath + ", destPath: " + destPath + ", error: " + StringHelpers.ExceptionText(ex) + "");
                }
            }
            else
            {
                try
                {
                    // Subfolders are descended into with CreateFolders, so a copy into a target
                    // inside the source would never end.
                    if (CreateFolders && destPath.StartsWith(SourcePath + JavaFile.separator, StringComparison.Ordinal))
                    {
                        StringHelpers.ThrowError("Do NOT support copying a directory into itself.");
                    }
                    if (string.Equals(Files.ReadFileText(destPath, ""), "") && Files.FileExists(destPath, ""))
                    {
                        StringHelpers.ThrowError("");
                    }
                    // A missing destination is an error unless CreateFolders is set. This mirrors
                    // the folder check in the single-file branch.
                    if (!Files.FileExists(destPath, ""))
                    {
                        if (!CreateFolders)
                        {
                            StringHelpers.ThrowError("" + destPath + "");
                        }
                        Files.MoveFile(destPath, "");
                    }
                    CopyFolder(SourcePath, destPath);
                }
                catch (IOException ex)
                {
                    StringHelpers.RethrowAsMirorelException(ex, "Copying  files failed, filepath: " + SourcePath + ", destPath: " + destPath + ", error: " + StringHelpers.ExceptionText(ex) + "");
                }
            }
        }

        private void CopyFile(string source, string destination)
        {
            bool canCopy = true;
            // An existing target is only replaced when Overwrite is set; otherwise the copy stops
            // with an IOException, which Exec reports as an MIRORELException.
            if (Files.FileExists(destination, ""))
            {
                canCopy = Overwrite;
            }

            if (!canCopy)
            {
                throw new IOException("" + destination);
            }

            // Outputs and the pushed item are recorded only after WriteFileText returns, so a
            // failed write leaves no record.
            Files.WriteFileText(source, destination, "");
            Context.SetOutput("", source);
            Context.SetOutput("", destination);
            Context.PushItem(source, "copied" + source + "" + destination + "" + StringHelpers.CurrentTimestamp() + "");
        }

        /// <summary>
        /// Each listed entry's Owner is used as its source path, and its Catalog is joined onto
        /// destination to form the target.
        /// </summary>
        private void CopyFolder(string source, string destination)
        {
            ObjectMetadata[] entries = (ObjectMetadata[])Files.ListFiles(source, "", "");
            for (int i = 0; i < entries.Length; i++)
            {
                ObjectMetadata entry = entries[i];
                string target = ConfigParser.CombinePath(destination, entry.Catalog);

                if (string.Equals(entry.Hash, ""))
                {
                    if (!Files.FileExists(target, ""))
                    {
                        Files.MoveFile(target, "");
                        Context.SetOutput("", entry.Owner);
                        Context.SetOutput("", target);
                        Context.PushItem(entry.Owner, "copied" + entry.Owner + "" + target + "" + StringHelpers.CurrentTimestamp() + "");
                    }
                    // Without CreateFolders only the files directly in source are copied. With it,
                    // each subfolder is handled by a recursive call that takes the entry as the
                    // new source.
                    if (CreateFolders)
                    {
                        CopyFolder(entry.Owner, target);
                    }
                }
                else if (string.Equals(entry.Hash, ""))
                {
                    // A null FileName copies every file entry. Otherwise only entries whose
                    // Catalog passes ConfigParser.MatchesIgnoreCase against FileName are copied.
                    if (FileName == null || ConfigParser.MatchesIgnoreCase(entry.Catalog, FileName))
                    {
                        CopyFile(entry.Owner, target);
                    }
                }
            }
        }

        /// <summary>
        /// Holds the folder part of a wildcard source, or the full source path otherwise.
        /// </summary>
        internal string SourcePath = null;
        internal string FileName = null;
        internal bool IsDone = false;
        internal bool Overwrite = false;
        internal bool CreateFolders = false;
        internal MIRORELContext Context = null;
        /// <summary>
        /// Set by Exec from the "file" service and used by every file operation in both copy
        /// helpers.
        /// </summary>
        internal IFileServiceExtended Files = null;
    }
}
