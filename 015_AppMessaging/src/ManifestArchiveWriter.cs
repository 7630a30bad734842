/*
 * Makes every saved archive hold a META-INF/ directory entry and a META-INF/MANIFEST.MF entry, and
 * keeps the manifest as text. Scan copies the manifest entry's text out after scanning, and
 * SetManifestText sets it for the next save. Save inserts whichever of the two entries is missing
 * at the front of the entry list, then sets two one-shot flags that SaveEntry consumes while the
 * base Save writes each entry, building the directory entry with jarMarker and writing default
 * manifest content when the entry holds none. ExtractEntry hands a set manifest text to k instead
 * of the base extraction.
 */
namespace App.Messaging {
	internal sealed class ManifestArchiveWriter : ArchiveComponent
	{
		/// <summary>
		/// Four marker bytes, set by InitializeJarMarker and handed to the META-INF/ entry that
		/// SaveEntry builds.
		/// </summary>
		private byte[] jarMarker;
		/// <summary>
		/// Set by Save and cleared by SaveEntry on first use, so only the first matching entry gets
		/// special handling.
		/// </summary>
		private bool writeManifestDirectory;
		private bool writeDefaultManifest;

		private void InitializeJarMarker()
		{
			jarMarker = new byte[4];
			jarMarker[0] = 254;
			jarMarker[1] = 202;
			jarMarker[2] = 0;
			jarMarker[3] = 0;
		}

		private string manifestText = "";

		public ManifestArchiveWriter(object owner, object listener) : base(owner, listener)
		{
			InitializeJarMarker();
			this.SetTextEncoding("UTF-8");
			// An ArchiveSource owner also becomes the progress listener.
			if (owner is ArchiveSource)
			{
				ProgressListener = (ArchiveSource)owner;
			}
		}

		private byte[] GetDefaultManifest() {
            return StringUtilities.ToBytes("Manifest-Version: 1.0\n\n");
        }

        public string GetManifest()
		{
			return manifestText;
		}

		public void SetManifestText(string text)
		{
			if (State == 2)
			{
				this.ThrowError(125, "Component is busy.");
			}
			manifestText = this.FromArchivePath(text);
		}

		protected internal override void CreateEntry()
		{
			iqg.Add(new ArchiveEntry2());
		}

		public override void Save()
		{
			if (IsBusy())
			{
				this.ThrowError(125, "Component is busy.");
			}
			int directoryIndex = -1;
			int manifestIndex = -1;
			// Stops once both entries are found; names are compared upper-cased, with or without a
			// leading slash, so meta-inf/Manifest.mf also counts as the manifest.
			for (int index = 0; index < iqg.v() && (directoryIndex == -1 || manifestIndex == -1); index++)
			{
				string name = ((ArchiveEntry2)iqg.E(index)).u();
				if (name.ToUpper().Equals("META-INF/"))
				{
					directoryIndex = index;
					continue;
				}
				if (name.ToUpper().Equals("/META-INF/"))
				{
					directoryIndex = index;
					continue;
				}
				if (name.ToUpper().Equals("META-INF/MANIFEST.MF") || name.ToUpper().Equals("/META-INF/MANIFEST.MF"))
				{
					manifestIndex = index;
				}
			}
			// Missing entries go in at index 0, manifest first, so when both are missing the
			// directory ends up at 0 and the manifest at 1.
			if (manifestIndex == -1)
			{
				iqg.k(0, new ArchiveEntry2());
				((ArchiveEntry2)iqg.E(0)).d("META-INF/MANIFEST.MF");
				((ArchiveEntry2)iqg.E(0)).c(manifestText);
				((ArchiveEntry2)iqg.E(0)).g(32);
				((ArchiveEntry2)iqg.E(0)).Q("");
				manifestIndex = 0;
			}
			if (directoryIndex == -1)
			{
				iqg.k(0, new ArchiveEntry2());
				((ArchiveEntry2)iqg.E(0)).d("META-INF/");
				((ArchiveEntry2)iqg.E(0)).c("");
				((ArchiveEntry2)iqg.E(0)).g(16);
				((ArchiveEntry2)iqg.E(0)).Q("");
				// Inserting at 0 shifts every entry down one, so a manifest found at 3 is now at
				// 4.
				manifestIndex++;
			}
			if (!manifestText.Equals(""))
			{
				((ArchiveEntry2)iqg.E(manifestIndex)).c(manifestText);
			}
			writeManifestDirectory = true;
			// An empty ge() value on the manifest entry makes SaveEntry write the built-in
			// Manifest-Version text in its place.
			writeDefaultManifest = ((ArchiveEntry2)iqg.E(manifestIndex)).ge().Equals("");
			base.Save();
		}

		public override void Scan()
		{
			base.Scan();
			manifestText = "";
			for (int index = 0; index < iqg.v(); index++)
			{
				string name = ((ArchiveEntry2)iqg.E(index)).u().ToUpper();
				if (name.Equals("META-INF/MANIFEST.MF") || name.Equals("/META-INF/MANIFEST.MF"))
				{
					manifestText = ((ArchiveEntry2)iqg.E(index)).ge();
					break;
				}
			}
		}

		protected internal override void SaveEntry(int index, IZipEntryWriter writer)
		{
			string name = ((ArchiveEntry2)iqg.E(index)).u().ToUpper();
			// Only names without a leading slash match here; /META-INF/ entries fall through to
			// base.SaveEntry.
			if (writeManifestDirectory && name.Equals("META-INF/"))
			{
				ConfirmCode(index, new bool[1]);
				writeManifestDirectory = false;
				IZipEntry directory = new IZipEntry("META-INF/");
				directory.yq(jarMarker);
				directory.O(8);
				directory.mg();
				directory.yK(16);
				writer.RDK(directory);
				writer.SW();
				NotifyEntry(index);
			}
			else if (writeDefaultManifest && name.Equals("META-INF/MANIFEST.MF"))
			{
				ConfirmCode(index, new bool[1]);
				writeDefaultManifest = false;
				IZipEntry manifest = new IZipEntry("META-INF/MANIFEST.MF");
				manifest.O(8);
				manifest.mg();
				writer.RDK(manifest);
				byte[] content = GetDefaultManifest();
				writer.fU(content, 0, content.Length);
				writer.SW();
				NotifyEntry(index);
			}
			else
			{
				base.SaveEntry(index, writer);
			}
		}

		protected internal override void ExtractEntry(int index)
		{
			string name = ((ArchiveEntry2)iqg.E(index)).u().ToUpper();
			if (name.Equals("META-INF/MANIFEST.MF") || name.Equals("/META-INF/MANIFEST.MF"))
			{
				// With manifest text set and no cancel, the entry is handed to k with that text
				// and the base extraction is skipped; an IOException goes through ThrowWrapped.
				if (!manifestText.Equals("") && !IsCancelled)
				{
					try
					{
						k(manifestText, manifestText, EntryStore.Ru(index), EntryStore.y(index).mE(), index);
					}
					catch (System.IO.IOException ex)
					{
						ThrowWrapped(ex);
					}
					return;
				}
			}
			base.ExtractEntry(index);
		}

		public override void Reset()
		{
			base.Reset();
			// After the base reset, the manifest text is emptied and UTF-8 text encoding restored.
			SetManifestText("");
			this.SetTextEncoding("UTF-8");
		}

		public void WriteBytes(byte[] data)
		{
			SetArchiveBytes(data);
		}
	}
}
