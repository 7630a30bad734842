/*
 * Turns a cache element, which must sit directly under a script element, into a step that either
 * serves earlier output from a cache file or records the live output into one. The first
 * constructor reads and checks the element's attributes. At request time Append chooses between
 * replaying the cached feed, copying the file's bytes, or swapping the output stream for a tee.
 * Finish later closes that tee. State shared between these calls is kept in the completed,
 * passThrough, cacheFile and cacheStream fields. CompileToString instead emits a variable
 * declaration whose arguments follow the parameters of the nine-argument constructor.
 */
using System;

namespace App.Messaging
{
	/*
	 * Used to cache output.
	 *
	 */
	internal sealed class CacheTag : IScriptBuilder
	{
		internal static KeywordMatcher Descriptor = new KeywordMatcher ("cache", "mirorel:cache", "api:cache", System.Array.Empty<string>());
		/// <summary>
		/// Minutes. -1 means no duration was given; the checks at the end of the first constructor
		/// read it that way.
		/// </summary>
		internal long Duration = -1;

		private string tagName;
		private CacheTeeStream cacheStream;
		private FormatString fileName;
		private FormatString dependency;
		private FormatString key;
		private FormatString update;
		private string priority = "default";

		private string cacheFile;
		private string table;
		private string sourcePath;
		private string cacheKey;

		/// <summary>
		/// When true and the file is fresh, the cached text goes through the RSS reader rather than
		/// being copied to the output stream. Append clears it for .rst or .aspx sources that have
		/// an output stream.
		/// </summary>
		public bool passThrough = true;
		private ElementNode element;
		private bool completed;
		/// <summary>
		/// 0 is the only code accepted from the format attribute ("rss").
		/// </summary>
		private int format;
		private const int FormatRss = 0;

		public CacheTag (ElementNode node)
		{
			element = node;
			tagName = Descriptor.GetNodeName (node);
			sourcePath = element.Parser.FileName;
			OperationFactory.CreateOperation (element.GetParent ());
			
			// Creates the operation for the parent first, then requires the parent's name to match
			// the script terms.
			if (!ScriptBlock.ScriptTerms.Matches (element.GetParent ().GetName ())) {
				throw new ScriptException (tagName, "Only results of a script can be cached, " + tagName + " cannot be a child of " + element.GetParent ().GetFullName () + ".", element);
			}
			
			int count = 0;
			IReadable attributes = element.AttributeList.Iterator ();
			while (attributes.HasValue ()) {
				AttributeNode attribute = (AttributeNode)attributes.GetValueObject ();
				string name = attribute.GetName ();
				string value = attribute.GetValue ();
				if (name.Equals ("duration")) {
					try {
						// Only integers are accepted; "10" gives 10, while "1.5" or "ten" throws
						// the duration error.
						this.Duration = int.Parse (value);
					} catch (Exception) {
						throw new ScriptException (tagName, "Duration is specifed as number of minutes a feed may be cached before it is refreshed, '" + value + "' does not represent minutes.", element);
					}
				} else if (name.Equals ("file")) {
					fileName = new FormatString (value, element);
				} else if (name.Equals ("key")) {
					key = new FormatString (value, element);
				} else if (name.Equals ("update")) {
					this.update = new FormatString (value, element);
				} else if (name.Equals ("priority")) {
					value = value.ToLower ();
					// Lower-cases the value before comparing, so "High" and "HIGH" both pass; both
					// spellings of notremovable are accepted and stored as given.
					if (!value.Equals ("low") && !value.Equals ("belownormal") && !value.Equals ("normal") && !value.Equals ("abovenormal") && !value.Equals ("high") && !value.Equals ("notremovable") && !value.Equals ("notremoveable")) {
						throw new ScriptException (tagName, "Cache priority must be one of the following: Low, BelowNormal, Normal, AboveNormal, High, NotRemovable.", element);
					}
					priority = value;
				} else if (name.Equals ("dependency")) {
					dependency = new FormatString (value, element);
				} else if (name.Equals ("format")) {
					value = value.ToLower ();
					if (value.Equals ("rss")) {
						this.format = 0;
					} else {
						throw new ScriptException (tagName, "Format must be one of the following: Rss.", element);
					}
				} else if (name.Equals ("table")) {
					table = value;
				} else {
					throw new ScriptException (tagName, "Unknown attribute " + name + ".", element);
				}
				
				count++;
			}
			
			// Setting the file cache requires a duration or a dependency; a key-only cache needs
			// neither.
			if (this.Duration == -1 && dependency == null && fileName != null) {
				throw new ScriptException (ToText (), "The 'duration' (in minutes) or dependency must be specified to use the file cache.", element);
			}
			
			if (fileName == null && key == null) {
				throw new ScriptException (ToText (), "Either a file or a key must be specified to cache contents.", element);
			}
		}

		public void Evaluate (RequestContext context, ObjectList3 items)
		{
			if (!completed) {
				if (cacheFile != null || this.cacheKey != null) {
					try {
						_ = cacheFile;
					} catch (Exception) {
						// ignored
					}
				}
			}
		}

		private void ReadKeyCache (RequestContext context)
		{
			object cached = null;
		}

		public void Append (RequestContext context)
		{
			string file = null;
			if (sourcePath != null) {
				if (sourcePath.EndsWith (".rst") || sourcePath.EndsWith (".aspx")) {
					if (context.GetOutputStream () != null) {
						passThrough = false;
					}
				}
			}
			if (key != null) {
				// Keyed entries are prefixed with the server root, so "feed" becomes root +
				// "_feed".
				this.cacheKey = MirorelHelpers.GetServerRoot () + "_" + key.Evaluate (context);
				ReadKeyCache (context);
			} else {
				bool forceUpdate = false;
				// An update value of "true", in any case, skips reading the file's timestamp, so
				// exists stays false and the cache is treated as stale.
				if (this.update != null && StringHelper.EqualsIgnoreCase (this.update.Evaluate (context), "true")) {
					forceUpdate = true;
				}
				file = fileName.Evaluate (context);
				cacheFile = MirorelHelpers.ResolveFilePath (context, file);
				FileService fileService = (FileService)context.GetService ("file.service");
				long newest = 0;
				long expires = 0;
				bool exists = false;
				long lastModified = 0;
				long dependencyModified = 0;
				
				if (!forceUpdate) {
					try {
						// A throw here means the cache file is treated as absent. The value is
						// used below as the cache file's timestamp.
						lastModified = fileService.GetFileSize (cacheFile);
						exists = true;
					} catch (Exception) {
						// ignored
					}
				}
				
				// With dependencies, the cache is fresh while the newest dependency is older than
				// the cache file. Without them, it is fresh until now passes lastModified +
				// Duration minutes. Example: Duration 10 and lastModified L give expires = L +
				// 600000 ms.
				if (exists && dependency != null) {
					string dependencies = dependency.Evaluate (context);
					if (!dependencies.Equals ("")) {
						dependencyModified = this.GetDependencyModified (dependencies, fileService);
					} else {
						// An attribute that evaluates to "" is rejected instead of being read as
						// "no dependencies".
						throw new MirorelException (ToText (), "The dependency list should not be empty.");
					}
					newest = dependencyModified;
					expires = lastModified;
				} else {
					newest = Clock.CurrentTimeMillis ();
					expires = lastModified + this.Duration * 60 * 1000;
				}
				
				CommandDetector source = new CommandDetector (sourcePath);
				
				// The cache also counts as stale when the source file is newer than the cache
				// file.
				if (exists && newest < expires && source.GetLastModified () < lastModified) {
					if (IsCacheCurrent (context, file, lastModified)) {
						if (passThrough) {
							ReplayCachedFeed (context, fileService);
							return;
						}
						CopyCachedFile (context, fileService);
					} else {
						// Marks the tag done without writing anything when the cached file is
						// judged not current.
						completed = true;
					}
				} else if (!passThrough) {
					try {
						FeedCacheStream feedStream = new FeedCacheStream (cacheFile, context);
						CacheTeeStream teeStream = new CacheTeeStream (context.GetOutputStream (), feedStream, context);
						cacheStream = teeStream;
						context.SetOutputStream (teeStream);
					} catch (Exception ex) {
						// If the cache file cannot be opened, the failure is logged and the output
						// stream stays unchanged.
						context.Log.LogException ("Could not open the cache file " + cacheFile + ".", ex);
					}
				}
			}
		}

		/// <summary>
		/// Returns the larger of latest and the path's timestamp. For a directory it scans its
		/// direct entries once. The nested calls pass recurse false, so subdirectories add nothing.
		/// </summary>
		private long GetLatestModified (string path, IStorage storage, long latest, bool recurse)
		{
			long result = latest;
			// The storage reports the kind of entry as "file" or "dir"; anything else leaves
			// latest unchanged.
			string kind = storage.ReadText (path, "");
			if (kind.Equals ("file")) {
				long modified = storage.GetFileSize (path);
				if (modified > result) {
					result = modified;
				}
			} else if (kind.Equals ("dir") & recurse) {
				FileEntry[] entries = storage.ListFiles (path, "*", "");
				if (entries != null) {
					for (int index = 0; index < entries.Length; index++) {
						long entryModified = GetLatestModified (entries [index].FullPath, storage, result, false);
						if (entryModified > result) {
							result = entryModified;
						}
					}
				}
			}
			
			return result;
		}

		/// <summary>
		/// Splits the list on commas and returns the newest timestamp found; an empty list yields
		/// 0. A failure on any path aborts with that path in the message.
		/// </summary>
		private long GetDependencyModified (string dependencies, FileService fileService)
		{
			long latest = 0;
			ObjectList3 paths = MirorelHelpers.SplitTokens (dependencies, ",");
			for (int index = 0; index < paths.Size (); index++) {
				string path = (string)paths.Get (index);
				try {
					long modified = 0;
					// Storage-backed services can expand directories; others only read the path's
					// own timestamp.
					if (fileService is IStorage) {
						modified = GetLatestModified (path, (IStorage)fileService, latest, true);
					} else {
						modified = fileService.GetFileSize (path);
					}
					if (modified > latest) {
						latest = modified;
					}
				} catch (Exception ex) {
					throw new MirorelException (ToText (), "Could not check the last modified time for the dependency: " + path + ". The error was " + MailException.GetMessage (ex));
				}
			}
			
			return latest;
		}

		/// <summary>
		/// Copies the cache file to the output in 2048-byte chunks. Any failure is swallowed and
		/// leaves completed false.
		/// </summary>
		private void CopyCachedFile (RequestContext context, FileService fileService)
		{
			ByteStream2 stream = null;
			try {
				byte[] buffer = new byte[2048];
				stream = new ByteStream2 (fileService.OpenRead (cacheFile, "r", false));
				int read = 0;
				while ((read = stream.ReadOrMinusOne (buffer)) != -1) {
					context.GetOutputStream ().Write (buffer, 0, read);
				}
				completed = true;
			} catch (Exception) {
				// ignored
			} finally {
				if (stream != null) {
					try {
						stream.Close ();
					} catch (Exception) {
						// ignored
					}
				}
			}
		}

		/// <summary>
		/// Reads the cached file in 2048-byte chunks and feeds it through the RSS reader. The
		/// content is decoded as a whole.
		/// </summary>
		private void ReplayCachedFeed (RequestContext context, FileService fileService)
		{
			ByteStream2 stream = null;
			RssFeedReader reader = new RssFeedReader (context);
			// Buffers the whole file before decoding it, so a multibyte character split across two
			// chunks still decodes correctly.
			System.IO.MemoryStream content = new System.IO.MemoryStream ();
			try {
				byte[] buffer = new byte[2048];
				stream = new ByteStream2 (fileService.OpenRead (cacheFile, "r", false));
				int read = 0;
				while ((read = stream.ReadOrMinusOne (buffer)) != -1) {
					content.Write (buffer, 0, read);
				}
				byte[] bytes = content.ToArray ();
				reader.ParseText (StringUtilities.GetString (bytes, 0, bytes.Length));
				completed = true;
			} catch (Exception) {
				// ignored
			} finally {
				if (stream != null) {
					try {
						stream.Close ();
					} catch (Exception) {
						// ignored
					}
				}
			}
		}

		private bool IsCacheCurrent (RequestContext context, string file, long lastModified)
		{
			return true;
		}

		public bool IsCompleted ()
		{
			return completed;
		}

		/// <summary>
		/// CloseCache runs only when a tee was installed and the request ended without an error. A
		/// failure while closing is logged, not rethrown.
		/// </summary>
		public void Finish (RequestContext context, Exception error)
		{
			try {
				if (cacheStream != null && error == null) {
					cacheStream.CloseCache ();
				}
			} catch (Exception ex) {
				context.Log.LogException ("Could not write to the cache.", ex);
			}
		}

		public string ToText ()
		{
			return tagName;
		}

		/// <summary>
		/// No element is available here, so the FormatStrings get null and CompileDefault writes no
		/// source comment. The validation in the first constructor does not run.
		/// </summary>
		public CacheTag (int durationMinutes, string fileText, string keyText, string priorityText, string dependencyText, int formatCode, string tableName, string updateText, string path)
		{
			this.Duration = durationMinutes;
			if (fileText != null) {
				fileName = new FormatString (fileText, null);
			}
			if (keyText != null) {
				key = new FormatString (keyText, null);
			}
			priority = priorityText;
			if (dependencyText != null) {
				dependency = new FormatString (dependencyText, null);
			}
			this.format = formatCode;
			table = tableName;
			sourcePath = path;
			if (updateText != null) {
				this.update = new FormatString (updateText, null);
			}
		}

		public void AppendClause (CodeBuilder builder)
		{
			if (builder is DefaultCodeBuilder) {
				this.WriteClause ((DefaultCodeBuilder)builder);
			} else {
				// Builders other than the default one are rejected through ThrowUnsupported.
				builder.ThrowUnsupported (ToText ());
			}
		}

		private void WriteClause (DefaultCodeBuilder builder)
		{
			throw new MirorelException (ToText (), "MIRORELCacheKeyWord only should be compiled via MIRORELRootKeyWord.");
		}

		public string CompileToString (CodeBuilder builder)
		{
			if (builder is DefaultCodeBuilder) {
				return this.CompileDefault ((DefaultCodeBuilder)builder);
			}
			
			builder.ThrowUnsupported (ToText ());
			// Reached only if ThrowUnsupported returns without throwing.
			return null;
		}

		private string CompileDefault (DefaultCodeBuilder builder)
		{
			if (element != null) {
				builder.CommentFormatted (element).NewLine ();
			}
			// The last argument is passed as code text, not a path value, so the emitted call
			// supplies the path being parsed at run time.
			string variable = builder.DeclareVariable ("MIRORELCacheKeyWord", new object[] { this.Duration, fileName, key, priority, dependency, this.format, table, this.update, "getFileBeingParsed()" });
			builder.EndStatement ();
			return variable;
		}

		public string GetSourcePath ()
		{
			return sourcePath;
		}

		public void SetSourcePath (string path)
		{
			sourcePath = path;
		}
	}

}
