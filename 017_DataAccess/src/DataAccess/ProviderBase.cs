/*
 * Keeps a list of ConnectionContext2 entries in Entries, decides for each whether to skip it, and
 * walks the list calling the subclass's ProcessItem on every entry that is not skipped.
 * RunTransfer drives a batch: BeginBatch when State is not 1, then ResetCounters, a length total,
 * TransferEntries and FinishBatch. If anything throws, it clears Entries and passes the exception
 * to HandleException. StateFlags is a bit mask (1, 2, 4, 32) that ParseAttributes fills from text
 * and BuildConnectionString renders back. Most setters first call base.BuildConnectionString() and
 * raise error 125 when it returns true.
 */
using System;

namespace DataAccess
{
	internal abstract class ProviderBase : FileTransferBase
	{
		/// <summary>
		/// Prefix that TryProcessFile puts before each name; ResolvePath sets it.
		/// </summary>
		protected internal string ResolvedPath;

		protected internal MelmeTro.core.j2cs.JavaVector Entries;

		/// <summary>
		/// Per-entry selection, indexed like Entries. CloseFile and RunTransfer only grow it, so
		/// its length can exceed Entries.Size(), and stale tail values are ignored.
		/// </summary>
		protected internal bool[] ItemFlags;

		protected internal string SourcePath;

		/// <summary>
		/// Bit mask: 1, 2, 4 and 32 come from the letters R, H, S and A in ParseAttributes. Entries
		/// whose GetRetryCount() shares any bit with it are skipped.
		/// </summary>
		protected internal int StateFlags;

		/// <summary>
		/// When true, TryFindFile also accepts a wildcard pattern whose folder is a prefix of the
		/// path's folder, not just an equal folder.
		/// </summary>
		protected internal bool IsInitialized2;

		protected internal static int DefaultBufferSize;

		/// <summary>
		/// Its Enabled flag is what GetVerbose returns. While it is true, TransferEntries replaces
		/// each entry's user name with its relative path before ProcessItem.
		/// </summary>
		private FormatterStateHolder.ConnectionStateFlags sessionState;

		internal int HasError;

		protected internal abstract void ProcessItem(int index);

		public abstract void Prepare();

		public abstract void BeginBatch();

		protected internal abstract void ResetCounters();

		protected internal abstract void FinishBatch();

		static ProviderBase()
		{
			QueryNormalizer2.RegisterResourceResolver();
			// Set once per type, after the resolver registration above.
			DefaultBufferSize = 256;
		}

		public ProviderBase(object owner) : base(owner)
		{
			// Must exist before the Enabled assignment below.
			sessionState = new FormatterStateHolder.ConnectionStateFlags();
			ResolvedPath = ResponseParser.DecodeStringAlternate(0, 333513042, 'L');
			Entries = new MelmeTro.core.j2cs.JavaVector();
			ItemFlags = new bool[0];
			SourcePath = ResponseParser.DecodeStringAlternate(5, 333513047, '\u0091');
			StateFlags = 0;
			sessionState.Enabled = false;
			KeepSource = true;
			IsInitialized2 = true;
		}

		public override void SetTarget(string path)
		{
			// Guard shared by most setters: when the base check returns true, error 125 is raised
			// instead of changing state.
			if (base.BuildConnectionString())
			{
				ThrowTransferError(125, ResponseParser.DecodeStringFromTable(3, 851919349, 'I'));
			}
			try
			{
				// Entry limits are cleared and any pending exception fetched before the base call.
				// An IOException from any of these goes to HandleException instead of propagating.
				ThrowPending();
				GetException();
				base.SetTarget(path);
			}
			catch (System.IO.IOException ex)
			{
				HandleException(ex);
			}
		}

		protected internal void ThrowPending()
		{
			// Sets both the length limit and the max size of every entry to -1. Each element is
			// cast to ConnectionContext2, so any other element type throws InvalidCastException.
			for (int i = 0; i < Entries.Size(); i++)
			{
				((ConnectionContext2)Entries.ElementAt(i)).SetLengthLimit(-1L);
				((ConnectionContext2)Entries.ElementAt(i)).SetMaxSize(-1L);
			}
		}

		public void SetSourcePath(string path)
		{
			if (base.BuildConnectionString())
			{
				ThrowTransferError(125, ResponseParser.DecodeStringFromTable(3, 851919349, '\u001A'));
			}
			SourcePath = path;
		}

		private void SetStateFlags(int flags)
		{
			if (base.BuildConnectionString())
			{
				ThrowTransferError(125, ResponseParser.DecodeStringFromTable(1, 851919351, '\u008C'));
			}
			StateFlags = flags;
		}

		private void ParseAttributes(string value)
		{
			try
			{
				// The value is first tried as input to ExistsChecker.CheckExists. Any exception
				// sends it to the letter parser below.
				SetStateFlags(ExistsChecker.CheckExists(value));
			}
			catch (Exception)
			{
				int flags = 0;
				// After ToUpperText, each letter found adds one bit. For example, text containing
				// H and R yields 2 | 1 = 3, and text with none of the four letters yields 0.
				value = MelmeTro.core.InfoConsts.ToUpperText<string>(value, 68, '}');
				if (Sha256Variant.IndexOfChar<string>(value, 'H', 411, 493) != -1)
				{
					flags |= 2;
				}
				if (Sha256Variant.IndexOfChar<string>(value, 'S', 939, 989) != -1)
				{
					flags |= 4;
				}
				if (Sha256Variant.IndexOfChar<string>(value, 'A', 721, 679) != -1)
				{
					flags |= 32;
				}
				if (Sha256Variant.IndexOfChar<string>(value, 'R', 962, 948) != -1)
				{
					flags |= 1;
				}
				SetStateFlags(flags);
			}
		}

		public string BuildConnectionString()
		{
			// Starts from a fixed base string and appends one piece per set bit, in the order 2,
			// 4, 32, 1. StateFlags 3 therefore appends the piece for 2, then the piece for 1.
			string result = ResponseParser.DecodeStringAlternate(8, 333513050, 'ß');
			if ((StateFlags & 2) == 2)
			{
				result = QueryPreparationStatement.ConcatenateValues<string, string>(result, StringResolver.DecodeString(8L, null, 994137559, 3), 463, 473);
			}
			if ((StateFlags & 4) == 4)
			{
				result = QueryPreparationStatement.ConcatenateValues<string, string>(result, MelmeTro.core.ConnectionOption.DecodeString(12, 1116021751, 7), 539, 525);
			}
			if ((StateFlags & 32) == 32)
			{
				result = QueryPreparationStatement.ConcatenateValues<string, string>(result, MelmeTro.Formatters.toitalic.DecodeString(991559520, '\u0006', 4), 54, 32);
			}
			if ((StateFlags & 1) == 1)
			{
				result = result + MelmeTro.core.ConnectionOption.DecodeString(10, 1116022046, 4);
			}
			return result;
		}

		public bool GetVerbose()
		{
			return sessionState.Enabled;
		}

		public void SetSessionActive(bool value)
		{
			sessionState.Enabled = value;
		}

		public void SetAutoCommit(bool value)
		{
			KeepSource = value;
		}

		public void SetInitialized(bool value)
		{
			if (base.BuildConnectionString())
			{
				ThrowTransferError(125, ResponseParser.DecodeStringFromTable(6, 851919344, 'ã'));
			}
			IsInitialized2 = value;
		}

		public virtual void ResolvePath(string path)
		{
			// The separator check below tests the original argument, not the normalized
			// ResolvedPath. Paths that already end in / or \, or that equal the special value, get
			// no extra PathSeparator.
			ResolvedPath = base.NormalizeSeparators(path);
			if (!SmpSessionTable.KeysEqual<string, string>(path, ResponseParser.DecodeStringAlternate(7, 333513045, 'u'), 'ɧ', 'ȉ') && !HasPathSeparator(path))
			{
				ResolvedPath = string.Concat(ResolvedPath, PathSeparator);
			}
		}

		/// <summary>
		/// Handles three settings. A query returns the current value as text; otherwise the value
		/// is applied and a fixed reply string is returned. All other settings go to the base
		/// class.
		/// </summary>
		protected internal override string ReadSettingValue(MelmeTro.core.ConfigSetting setting)
		{
			object value;
			if (setting.Matches(nsoftware.IPWorks.ECertMgr.DecodeString(12, 7, 675233260)))
			{
				if (setting.IsQuery())
				{
					value = BuildConnectionString() ?? ResponseParser.DecodeStringAlternate(0, 333513042, 'Õ');
				}
				else
				{
					ParseAttributes(setting.GetValueAsString());
					value = ResponseParser.DecodeStringAlternate(6, 333513044, '\u0001');
				}
			}
			else if (setting.Matches(MelmeTro.Formatters.toitalic.DecodeString(991541589, 'Ï', 5)))
			{
				if (setting.IsQuery())
				{
					value = SubExpressionWrapper.ToText<object>(IsEndOfData(), '\u0085', 198);
				}
				else
				{
					OnStateChanged(setting.GetValueAsBoolean());
					value = ResponseParser.DecodeStringAlternate(4, 333513046, '\u0012');
				}
			}
			else if (setting.Matches(ReturnValueCommand.DecodeTableEntry(1079443313, 28, 0, 11L)))
			{
				if (setting.IsQuery())
				{
					value = SubExpressionWrapper.ToText<object>(GetVerbose(), '˝', 670);
				}
				else
				{
					SetSessionActive(setting.GetValueAsBoolean());
					value = ResponseParser.DecodeStringAlternate(6, 333513044, '&');
				}
			}
			else
			{
				value = base.ReadSettingValue(setting);
			}
			// The as cast yields null if a branch produced a non-string object.
			return value as string;
		}

		protected internal bool TryProcessFile(string name, string mode, MelmeTro.core.j2cs.CoreStream stream, long modified, int attributes)
		{
			// The special name, or ShouldContinue being false, bypasses the existence check and
			// goes straight to CopyFile.
			if (!SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringAlternate(3, 333513041, '<'), 'Ŗ', 'ĸ') && ShouldContinue)
			{
				name = QueryPreparationStatement.ConcatenateValues<string, string>(ResolvedPath, name, 630, 608);
				ProcessEntry(name);
				// An existing target is never overwritten here. Unless mode equals the accepted
				// value it raises ProtocolException 112; otherwise it may copy the timestamp and
				// reports success without copying.
				if (FileExists(name))
				{
					if (!StringMatcher3.AreEqual<string, string>(mode, ResponseParser.DecodeStringAlternate(6, 333515558, 'Â'), 'ϒ', 'γ'))
					{
						throw new ProtocolException(112, ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.ConnectionOption.DecodeString(attributes, 1116051727, 7), name, MelmeTro.Formatters.toitalic.DecodeString(991511799, '-', 0), '¼', 214));
					}
					if (base.IsEnabled9)
					{
						new MelmeTro.core.j2cs.JavaFile(name).SetLastModified(modified);
					}
					return true;
				}
			}
			try
			{
				// IOException is handled and reported as false. Other exceptions propagate.
				return CopyFile(name, mode, stream, modified, attributes, false);
			}
			catch (System.IO.IOException ex)
			{
				HandleException(ex);
				return false;
			}
		}

		/// <summary>
		/// Returns true when the entry should be skipped; CloseFile stores the negation in
		/// ItemFlags. Checks run in order: a special user name is never skipped, overlapping
		/// StateFlags bits skip, a user name whose canonical path equals TargetPath skips, and
		/// otherwise a match against the SourcePath patterns skips.
		/// </summary>
		protected internal bool SetPriority(int index)
		{
			if (SmpSessionTable.KeysEqual<string, string>(((ConnectionContext2)Entries.ElementAt(index)).GetUserName(), ResponseParser.DecodeStringAlternate(4, 333513046, '\r'), '˪', 'ʄ'))
			{
				return false;
			}
			if ((StateFlags & ((ConnectionContext2)Entries.ElementAt(index)).GetRetryCount()) != 0)
			{
				return true;
			}
			if (!SmpSessionTable.KeysEqual<string, string>(TargetPath, ResponseParser.DecodeStringAlternate(2, 333513040, 'n'), '̝', 'ͳ'))
			{
				string sourceFile = new MelmeTro.core.j2cs.JavaFile(((ConnectionContext2)Entries.ElementAt(index)).GetUserName()).GetCanonicalPath();
				string targetFile = new MelmeTro.core.j2cs.JavaFile(TargetPath).GetCanonicalPath();
				if (SmpSessionTable.KeysEqual<string, string>(sourceFile, targetFile, 'Z', '4'))
				{
					return true;
				}
			}
			return TryFindFile(((ConnectionContext2)Entries.ElementAt(index)).GetUserName(), SourcePath, true);
		}

		protected internal bool CheckFileAccess(string path, int index)
		{
			// An entry backed by a stream needs a non-empty password, else ProtocolException 124.
			// Streamed entries never report an access problem.
			if (((ConnectionContext2)Entries.ElementAt(index)).GetOrCreateStream() != null)
			{
				if (execmodel.ExistsExecutor.LengthOf<string>(((ConnectionContext2)Entries.ElementAt(index)).GetPassword(), 'q', 'E') == 0)
				{
					throw new ProtocolException(124, TDS.Core.TDS_Token.DecodeCachedString(typeof(ValueFormatter), 4, 1094133804));
				}
				return false;
			}
			if (SmpSessionTable.KeysEqual<string, string>(path, ResponseParser.DecodeStringAlternate(4, 333513046, 'h'), 'Ò', '¼'))
			{
				return false;
			}
			if (new MelmeTro.core.j2cs.JavaFile(path).Exists())
			{
				return false;
			}
			// Opening and closing the file is only a readability probe. Only an IOException here
			// reports error 111 for the entry and returns true.
			try
			{
				FileReadStream stream = new FileReadStream(path);
				stream.Close();
			}
			catch (System.IO.IOException)
			{
				ReportError(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.arraysum), 1, 1094134244), 111, index, path);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Rebuilds ItemFlags and TotalLength for the current Entries and returns true whenever it
		/// completes without throwing.
		/// </summary>
		protected internal bool CloseFile()
		{
			if (base.BuildConnectionString())
			{
				ThrowTransferError(125, ResponseParser.DecodeStringFromTable(1, 851919351, '°'));
			}
			GetException();
			BytesTransferred = 0L;
			TotalLength = 0L;
			if (ItemFlags.Length < Entries.Size())
			{
				ItemFlags = new bool[Entries.Size()];
			}
			for (int i = 0; i < Entries.Size(); i++)
			{
				// An entry whose password equals the special value gets its user name's relative
				// path as password before the skip test.
				if (SmpSessionTable.KeysEqual<string, string>(((ConnectionContext2)Entries.ElementAt(i)).GetPassword(), ResponseParser.DecodeStringAlternate(5, 333513047, '>'), 'ˬ', 'ʂ'))
				{
					((ConnectionContext2)Entries.ElementAt(i)).SetPassword(GetRelativePath(((ConnectionContext2)Entries.ElementAt(i)).GetUserName()));
				}
				bool skip = SetPriority(i);
				ItemFlags[i] = !skip;
				if (!skip)
				{
					// Entries without a stream add their declared length. Streamed entries add the
					// length of the underlying stream.
					if (((ConnectionContext2)Entries.ElementAt(i)).GetOrCreateStream() == null)
					{
						TotalLength += ((ConnectionContext2)Entries.ElementAt(i)).GetLength();
					}
					else
					{
						TotalLength += ExceptionHelper.GetStreamLength<System.IO.Stream>(((ConnectionContext2)Entries.ElementAt(i)).GetOrCreateStream().BaseStream, 'ʨ', 'ˉ');
					}
				}
			}
			return true;
		}

		protected internal override bool TryTransfer()
		{
			if (base.BuildConnectionString())
			{
				ThrowTransferError(125, ResponseParser.DecodeStringFromTable(4, 851919346, 'd'));
			}
			GetException();
			// CloseFile runs only after the base transfer succeeds, so the selection is computed
			// once the target is ready.
			if (!base.TryTransfer())
			{
				return false;
			}
			return CloseFile();
		}

		private void TransferEntries(bool selectedOnly)
		{
			// State is 3 while entries are processed and 1 afterwards. It is also 1 briefly while
			// an error is reported.
			base.State = 3;
			for (int i = 0; i < Entries.Size(); i++)
			{
				// Cancellation is checked only between entries, so the current ProcessItem always
				// runs to completion.
				if (base.Cancelled)
				{
					break;
				}
				// A one-element array lets SetFlags change the skip decision in place.
				bool[] skip = new bool[1];
				skip[0] = selectedOnly && !ItemFlags[i];
				SetFlags(i, skip);
				if (skip[0])
				{
					continue;
				}
				// Entries whose retry bits overlap StateFlags are skipped even when selected. They
				// get neither OnItemSelected nor SetDelay.
				if ((((ConnectionContext2)Entries.ElementAt(i)).GetRetryCount() & StateFlags) != 0)
				{
					continue;
				}
				OnItemSelected(i);
				try
				{
					if (GetVerbose())
					{
						((ConnectionContext2)Entries.ElementAt(i)).SetUserName(GetRelativePath(((ConnectionContext2)Entries.ElementAt(i)).GetUserName()));
					}
					ProcessItem(i);
				}
				catch (ProtocolException ex)
				{
					base.State = 1;
					ReportError(ex.GetMessageText(), ex.GetCode(), i, ((ConnectionContext2)Entries.ElementAt(i)).GetUserName());
					base.State = 3;
				}
				// Runs after each entry that reached processing, whether or not it failed.
				SetDelay(i);
			}
			base.State = 1;
		}

		protected internal virtual void OnItemSelected(int index)
		{
		}

		private void RunTransfer(bool usePattern, string pattern)
		{
			try
			{
				base.Cancelled = false;
				if (base.BuildConnectionString())
				{
					ThrowTransferError(125, ResponseParser.DecodeStringFromTable(1, 851919351, 'ñ'));
				}
				if (base.State != 1)
				{
					BeginBatch();
				}
				ResetCounters();
				BytesTransferred = 0L;
				TotalLength = 0L;
				if (usePattern)
				{
					if (ItemFlags.Length < Entries.Size())
					{
						ItemFlags = new bool[Entries.Size()];
					}
					for (int i = 0; i < Entries.Size(); i++)
					{
						// In pattern mode an entry is selected when its password matches pattern
						// and does not match SourcePath. Only selected entries count toward
						// TotalLength.
						ItemFlags[i] = TryFindFile(((ConnectionContext2)Entries.ElementAt(i)).GetPassword(), pattern, false) && !TryFindFile(((ConnectionContext2)Entries.ElementAt(i)).GetPassword(), SourcePath, false);
						if (ItemFlags[i])
						{
							TotalLength = TotalLength + ((ConnectionContext2)Entries.ElementAt(i)).GetLength();
						}
					}
				}
				else
				{
					// Without a pattern, every entry counts toward TotalLength, and
					// TransferEntries ignores ItemFlags.
					for (int i = 0; i < Entries.Size(); i++)
					{
						TotalLength = TotalLength + ((ConnectionContext2)Entries.ElementAt(i)).GetLength();
					}
				}
				TransferEntries(usePattern);
				FinishBatch();
			}
			catch (Exception ex)
			{
				// Any failure discards the whole entry list before the exception is handled.
				NextMonthRange2.ClearList<System.Collections.ArrayList>(Entries, '\u0094', 229);
				GetException();
				HandleException(ex);
			}
		}

		public virtual void UpdateTimeout()
		{
			// The pattern argument is ignored because usePattern is false.
			RunTransfer(false, ResponseParser.DecodeStringAlternate(1, 333513043, '_'));
		}

		public virtual void NormalizeSeparators(string pattern)
		{
			RunTransfer(true, pattern);
		}

		protected internal virtual void ClearEntries()
		{
			// Appends one new, default ConnectionContext2 to Entries.
			MelmeTro.core.ValueResultSet.AddItem<object, System.Collections.ArrayList>(Entries, new ConnectionContext2(), 72, 121);
		}

		/// <summary>
		/// Restores defaults through the guarded setters, so the 125 guard can fire here too.
		/// </summary>
		public virtual void Reset()
		{
			SetTarget(ResponseParser.DecodeStringAlternate(2, 333513040, 'v'));
			NextMonthRange2.ClearList<System.Collections.ArrayList>(Entries, 'ǹ', 392);
			SetStateFlags(0);
			SetOverwrite(false);
			SetSealed(false);
			SetSourcePath(ResponseParser.DecodeStringAlternate(8, 333513050, '\u0015'));
			ResolvePath(ResponseParser.DecodeStringAlternate(7, 333513045, 'à'));
			SetAutoCommit(true);
			SetInitialized(true);
			SetRootPath(ResponseParser.DecodeStringAlternate(0, 333513042, 'j'));
			base.Cancelled = false;
		}

		public override void DisposeManaged(bool disposing)
		{
			// Reset runs first, so entries and flags are cleared before base disposal.
			Reset();
			base.DisposeManaged(disposing);
		}

		protected internal bool TryFindFile(string path, string patterns, bool canonical)
		{
			// Patterns is a delimited list. Each token is cleaned, empty tokens are skipped, and
			// the first token that matches returns true.
			StringEnumeration tokens = new StringEnumeration(patterns, ResponseParser.DecodeStringFromTable(0, 851951762, '!'));
			while (tokens.HasPendingElement())
			{
				string pattern = EvdeFen.Functions.UPPER.CleanToken<string>(tokens.ReadNextElement(), 27, 91);
				if (execmodel.ExistsExecutor.LengthOf<string>(pattern, 'ǈ', 'Ǽ') == 0)
				{
					continue;
				}
				// Canonical mode rewrites the parent folders of both the pattern and the path to
				// canonical form, keeping their name parts. An IOException drops only that token.
				// Because path is reassigned, later tokens see the canonicalized path.
				if (canonical)
				{
					if (!SmpSessionTable.KeysEqual<string, string>(GetParentPath(pattern), ResponseParser.DecodeStringAlternate(8, 333513050, '\u001D'), '-', 'C'))
					{
						try
						{
							string parent = new MelmeTro.core.j2cs.JavaFile(GetParentPath(pattern)).GetCanonicalPath();
							if (!HasPathSeparator(parent))
							{
								parent = MelmeTro.core.SQLBrokerSettingsBuilder.AppendValue<object, object>(parent, PathSeparator, '̐', 834);
							}
							pattern = QueryPreparationStatement.ConcatenateValues<string, string>(parent, GetRelativePath(pattern), 50, 36);
						}
						catch (System.IO.IOException)
						{
							continue;
						}
					}
					if (!SmpSessionTable.KeysEqual<string, string>(GetParentPath(path), ResponseParser.DecodeStringAlternate(7, 333513045, '\u009B'), 'ʰ', '˞'))
					{
						try
						{
							string parent = new MelmeTro.core.j2cs.JavaFile(GetParentPath(path)).GetCanonicalPath();
							if (!HasPathSeparator(parent))
							{
								parent = MelmeTro.core.SQLBrokerSettingsBuilder.AppendValue<object, object>(parent, PathSeparator, 'ʤ', 758);
							}
							path = QueryPreparationStatement.ConcatenateValues<string, string>(parent, GetRelativePath(path), 991, 969);
						}
						catch (System.IO.IOException)
						{
							continue;
						}
					}
				}
				if (IsSamePath(path, pattern))
				{
					return true;
				}
				// A pattern ending in a separator acts as a folder prefix. For example, pattern
				// "logs/" (length 5) matches path "logs/a.txt" because its first 5 characters are
				// the same path.
				if (HasPathSeparator(pattern)
					&& execmodel.ExistsExecutor.LengthOf<string>(pattern, 'ɟ', 'ɫ') <= execmodel.ExistsExecutor.LengthOf<string>(path, 'Ϳ', '͋')
					&& IsSamePath(MelmeTro.core.j2cs.Converter.GetSubstring(path, 0, execmodel.ExistsExecutor.LengthOf<string>(pattern, 'ʘ', 'ʬ')), pattern))
				{
					return true;
				}
				// A path without a trailing separator is also tried with two fixed suffixes
				// appended.
				if (!HasPathSeparator(path))
				{
					if (IsSamePath(QueryPreparationStatement.ConcatenateValues<string, string>(path, TDS.Core.TDS_Token.DecodeCachedString(typeof(IntegerMessage), 4, 1094167587), 439, 417), pattern)
						|| IsSamePath(QueryPreparationStatement.ConcatenateValues<string, string>(path, ResponseParser.DecodeStringAlternate(4, 333515556, '\u0092'), 650, 668), pattern))
					{
						return true;
					}
				}
				string patternName = GetRelativePath(pattern);
				// The pattern's name part is tried against the path only when the folders agree.
				// That is when GetRelativePath leaves the pattern unchanged, when both parents are
				// the same path, or, with IsInitialized2, when a wildcard pattern's parent
				// prefixes the path's parent.
				bool sameFolder = SmpSessionTable.KeysEqual<string, string>(patternName, pattern, 'Ɉ', 'Ȧ')
					|| IsSamePath(GetParentPath(pattern), GetParentPath(path))
					|| (IsInitialized2 && PathStartsWith(GetParentPath(path), GetParentPath(pattern)) && HasWildcard(pattern));
				if (!sameFolder)
				{
					continue;
				}
				string name = GetRelativePath(path);
				if (execmodel.ExistsExecutor.LengthOf<string>(name, 'Ǭ', 'ǘ') > 0)
				{
					if (ArePathsEqual(name, patternName))
					{
						return true;
					}
				}
				else if (HasWildcard(pattern) && ArePathsEqual(GetRelativePath(path), pattern))
				{
					return true;
				}
			}
			return false;
		}

		protected internal bool IsSamePath(string first, string second)
		{
			// PathSeparator becomes '/' on both sides, and case is folded when UsesForwardSlash is
			// false. With PathSeparator '\', "C:\Data" and "c:/data" both become the same
			// upper-case text.
			first = TableAliasNormalizer.ReplaceChars<string>(first, PathSeparator, '/', 'ɇ', 'ɏ');
			second = TableAliasNormalizer.ReplaceChars<string>(second, PathSeparator, '/', '̘', '̐');
			if (!UsesForwardSlash)
			{
				first = MelmeTro.core.InfoConsts.ToUpperText<string>(first, 375, 'Ŏ');
				second = MelmeTro.core.InfoConsts.ToUpperText<string>(second, 996, 'ϝ');
			}
			return first.Equals(second);
		}

		protected internal bool PathStartsWith(string path, string prefix)
		{
			// Case is folded as in IsSamePath, but separators are not unified, so '/' and '\'
			// prefixes differ.
			if (!UsesForwardSlash)
			{
				path = MelmeTro.core.InfoConsts.ToUpperText<string>(path, 715, '˲');
				prefix = MelmeTro.core.InfoConsts.ToUpperText<string>(prefix, 738, '˛');
			}
			return path.StartsWith(prefix);
		}

		protected internal bool ArePathsEqual(string text, string pattern)
		{
			if (!UsesForwardSlash)
			{
				text = MelmeTro.core.InfoConsts.ToUpperText<string>(text, 549, 'Ȝ');
				pattern = MelmeTro.core.InfoConsts.ToUpperText<string>(pattern, 69, '|');
			}
			// Despite its name, this is a wildcard match of text against pattern, not an equality
			// test.
			return PatternMatcher.IsPatternMatch(text, pattern);
		}

		protected internal bool HasWildcard(string value)
		{
			for (int i = 0; i < execmodel.ExistsExecutor.LengthOf<string>(value, 'û', 'Ï'); i++)
			{
				char c = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(value, i, 'Π', 974);
				// Treats '?', '*' and '<' as wildcard characters.
				if (c == '?' || c == '*' || c == '<')
				{
					return true;
				}
			}
			return false;
		}

		protected internal bool FileExists(string path)
		{
			return new MelmeTro.core.j2cs.JavaFile(path).Exists();
		}

		protected internal bool HasPathSeparator(string path)
		{
			// Only the last character is checked, and an empty string is never treated as ending
			// in a separator.
			if (execmodel.ExistsExecutor.LengthOf<string>(path, '˹', 'ˍ') == 0)
			{
				return false;
			}
			char last = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(path, execmodel.ExistsExecutor.LengthOf<string>(path, 'ǧ', 'Ǔ') - 1, 'ʭ', 707);
			return last == '/' || last == '\\';
		}

		protected internal override bool CheckComplete()
		{
			return true;
		}
	}
}
