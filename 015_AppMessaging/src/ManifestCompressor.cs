/*
 * Extends ZipArchive so that each saved archive carries a META-INF/ directory entry and a
 * META-INF/MANIFEST.MF entry, and so that the manifest text is read back on scan and used on
 * extract. SaveStreaming inserts any missing entries at the front of fkb and sets two flags that
 * CompressEntry consumes once each. The flags make it write the directory with a fixed extra field
 * and, when the manifest entry's p() text is empty, a default manifest body. ScanArchive fills
 * manifestFile from the archive, and ExtractEntry uses it for the manifest entry.
 */
using System;

namespace App.Messaging
{
    /// <summary>
    /// The combined object for creating and extracting ZIP Archives.
    /// </summary>
    sealed class ManifestCompressor : ZipArchive
    {
        /// <summary>
        /// Built once by InitExtraField in the constructor and attached only to the META-INF/
        /// directory entry.
        /// </summary>
        private byte[] extraField = null;
        /// <summary>
        /// Set by SaveStreaming and cleared when CompressEntry writes the META-INF/ entry, so that
        /// entry is written the special way at most once per save.
        /// </summary>
        private bool writeMetaInfDirectory = false;
        /// <summary>
        /// True when the manifest entry's text was empty at save time; CompressEntry then writes
        /// the default body and clears it.
        /// </summary>
        private bool writeDefaultManifest = false;

        /// <summary>
        /// Initializes the extra field written for the META-INF directory.
        /// </summary>
        private void InitExtraField()
        {
            extraField = new byte[4];

            extraField[0] = unchecked((byte)-2);
            extraField[1] = unchecked((byte)-54);

            extraField[2] = 0;
            extraField[3] = 0;
        }

        /// <summary>
        /// Stores the manifestFile.
        /// </summary>
        private string manifestFile = "";

        /// <summary>
        /// Constructs the JAR component. </summary>
        /// <param name="source">
        ///          base </param>
        /// <param name="closure">
        ///          closure </param>
        public ManifestCompressor(object source, object closure) : base(source, closure)
        {
            // The extra field must exist before any save, and the same j("UTF-8") call is repeated
            // by Reset.
            InitExtraField();

            ((IPartWriter)this).j("UTF-8");
            if (source is IManifestSource)
            {
                U = (IManifestSource)source;
            }
        }

        private byte[] GetDefaultManifest()
        {
            // Latin-1 bytes of a minimal manifest: the version line followed by a blank line.
            return StringUtil2.GetLatin1Bytes("Manifest-Version: 1.0\n\n");
        }

        /// <returns> the ManifestFile </returns>
        public string GetAttributes()
        {
            return manifestFile;
        }

        /// <summary>
        /// Sets the manifestFile.
        /// </summary>
        /// <param name="value">
        ///          the manifest file </param>
        public void SetManifestText(string value)
        {
            // Changes are refused only while fkq == 2.
            if (fkq == 2)
            {
                w(125, "Component is busy.");
            }

            manifestFile = ((IPartWriter)this).k(value);
        }

        protected internal override void AddNewEntry()
        {
            // Entries are always ArchiveEntry4, which the casts in this class rely on.
            fkb.Add(new ArchiveEntry4());
        }

        public override void SaveStreaming()
        {
            if (x())
            {
                w(125, "Component is busy.");
            }

            int directoryIndex = -1;
            int manifestIndex = -1;
            // Names match case-insensitively, with or without a leading slash, and the scan stops
            // early once both entries are found.
            for (int index = 0; index < fkb.F() && (directoryIndex == -1 || manifestIndex == -1); index++)
            {
                string name = ((ArchiveEntry4)fkb.i(index)).i();
                if (name.ToUpper().Equals("META-INF/"))
                {
                    directoryIndex = index;
                }
                else
                {
                    if (name.ToUpper().Equals("/META-INF/"))
                    {
                        directoryIndex = index;
                    }
                    else
                    {
                        if (name.ToUpper().Equals("META-INF/MANIFEST.MF") || name.ToUpper().Equals("/META-INF/MANIFEST.MF"))
                        {
                            manifestIndex = index;
                        }
                    }
                }
            }

            // The manifest is inserted at index 0 first; inserting the directory afterwards also
            // at 0 pushes it down by one.
            if (manifestIndex == -1)
            {
                fkb.JP(0, new ArchiveEntry4());
                ((ArchiveEntry4)fkb.i(0)).y("META-INF/MANIFEST.MF");

                ((ArchiveEntry4)fkb.i(0)).s(manifestFile);
                ((ArchiveEntry4)fkb.i(0)).j(32);
                ((ArchiveEntry4)fkb.i(0)).H("");
                manifestIndex = 0;
            }

            if (directoryIndex == -1)
            {
                fkb.JP(0, new ArchiveEntry4());
                ((ArchiveEntry4)fkb.i(0)).y("META-INF/");

                ((ArchiveEntry4)fkb.i(0)).s("");
                ((ArchiveEntry4)fkb.i(0)).j(16);
                ((ArchiveEntry4)fkb.i(0)).H("");
                // For example, with both missing the directory ends at 0 and the manifest at 1;
                // with the manifest at 3 and no directory it moves to 4.
                manifestIndex++;
            }

            // Non-empty manifest text always replaces the manifest entry's stored text.
            if (!manifestFile.Equals(""))
            {
                ((ArchiveEntry4)fkb.i(manifestIndex)).s(manifestFile);
            }

            writeMetaInfDirectory = true;
            writeDefaultManifest = ((ArchiveEntry4)fkb.i(manifestIndex)).p().Equals("");
            base.SaveStreaming();
        }

        public override void ScanArchive()
        {
            base.ScanArchive();
            // manifestFile stays empty when the archive has no manifest entry; otherwise it takes
            // the text of the first one found.
            manifestFile = "";
            for (int index = 0; index < fkb.F(); index++)
            {
                string name = ((ArchiveEntry4)fkb.i(index)).i().ToUpper();
                if (name.Equals("META-INF/MANIFEST.MF") || name.Equals("/META-INF/MANIFEST.MF"))
                {
                    manifestFile = ((ArchiveEntry4)fkb.i(index)).p();
                    return;
                }
            }
        }

        protected internal override void CompressEntry(int index, IArchiveWriter writer)
        {
            string name = ((ArchiveEntry4)fkb.i(index)).i().ToUpper();
            // The directory entry is written with no data, the fixed extra field and method 8.
            if (writeMetaInfDirectory && name.Equals("META-INF/"))
            {
                bool[] cancel = new bool[1];
                E(index, cancel);
                writeMetaInfDirectory = false;
                ZipEntry directory = new ZipEntry("META-INF/");
                directory.SetExtra(extraField);
                directory.SetMethod(8);
                directory.GW();
                directory.SetExternalAttributes(16);
                writer.AppendEntry(directory);
                writer.EndEntry();
                ((IPartWriter)this).O(index);
            }
            else
            {
                // Only an empty manifest gets the default body; manifest entries with text go
                // through the base class.
                if (writeDefaultManifest && name.Equals("META-INF/MANIFEST.MF"))
                {
                    bool[] cancel = new bool[1];
                    E(index, cancel);
                    writeDefaultManifest = false;
                    ZipEntry manifest = new ZipEntry("META-INF/MANIFEST.MF");
                    manifest.SetMethod(8);
                    manifest.GW();

                    // Write out the manifest file.
                    writer.AppendEntry(manifest);

                    byte[] content = GetDefaultManifest();
                    writer.Write(content, 0, content.Length);
                    writer.EndEntry();

                    ((IPartWriter)this).O(index);
                }
                else
                {
                    base.CompressEntry(index, writer);
                }
            }
        }

        protected internal override void ExtractEntry(int index)
        {
            string name = ((ArchiveEntry4)fkb.i(index)).i().ToUpper();
            // A manifest entry is handled here only when manifestFile is non-empty and J is clear;
            // IO failures go to r, and all other cases fall to the base class.
            if (name.Equals("META-INF/MANIFEST.MF") || name.Equals("/META-INF/MANIFEST.MF"))
            {
                if (!manifestFile.Equals(""))
                {
                    if (!J)
                    {
                        try
                        {
                            c(manifestFile, manifestFile, Reader.ar(index), Reader.M(index).GetDosTime(), index);
                        }
                        catch (System.IO.IOException ex)
                        {
                            r(ex);
                        }
                        return;
                    }
                }
            }
            base.ExtractEntry(index);
        }

        public override void Reset()
        {
            base.Reset();
            // Clearing the manifest goes through SetManifestText, so it is subject to the same fkq
            // == 2 check.
            SetManifestText("");
            ((IPartWriter)this).j("UTF-8");
        }

        public void SetInMemoryArchive(byte[] data)
        {
            base.SetInMemoryArchive(data);
        }
    }
}
