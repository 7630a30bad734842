/*
 * Turns reply lines into listing events and forwards connection, transfer, status and error
 * callbacks to an optional event sink. ProcessReply tries its parsers in a fixed order, and the
 * first one that applies fills the fields for one RaiseDirectoryListing call. The transfer
 * callbacks work differently when IsTemporary is set and they run on a thread other than dns. In
 * that case the event first goes to session.Source and handles are released, and the sink is still
 * notified after that.
 */
using nsoftware;
using nsoftware.core;
using MelmeTro;
using MelmeTro.core;
using System;
using System.Runtime.CompilerServices;
using System.Timers;

namespace DataAccess;

internal sealed partial class CommandExecutor : SocketTransfer
{
	/// <summary>
	/// Hands back session.Target as is, with nothing built here.
	/// </summary>
	public ItemList GetDirectory()
	{
		return session.Target;
	}

	/// <summary>
	/// b selects the parse path. When no path assigns a field, it keeps the default set below, and
	/// f keeps 0.
	/// </summary>
	public void ProcessReply(string a, int b)
	{
		for (int c = 0; c < session.Aliases.Length; c++)
		{
			// Both sides are converted the same way before comparison, so a line matching any
			// alias returns without raising any event.
			if (StringMatcher3.Matches<string, string>(StringConverter2.ToLowerOrFullPath<string>(a, 'ʤ', 'ʾ'), StringConverter2.ToLowerOrFullPath<string>(session.Aliases[c], '\u008A', '\u0090'), 'Ɏ', 'Ȯ'))
			{
				return;
			}
		}
		try
		{
			// This line is dropped only while isCanceled is set; otherwise it is parsed like any
			// other.
			if (StringMatcher3.Matches<string, string>(StringConverter2.ToLowerOrFullPath<string>(a, 'Ņ', 'ş'), ResponseParser.DecodeStringFromTable(0, 851946956, '\u0012'), 'ʲ', '˒') && isCanceled)
			{
				return;
			}
			string d = ResponseParser.DecodeStringAlternate(6, 333513044, ':');
			string e = ResponseParser.DecodeStringAlternate(2, 333513040, '\u0082');
			long f = 0L;
			bool g = false;
			MatchCursor h = null;
			// With b == 4 the whole line becomes the second event argument, and nothing else is
			// parsed.
			if (b == 4)
			{
				d = a;
			}
			else if (b == 6)
			{
				string i = a;
				int j = -1;
				// Each pass cuts the text before the next separator into a key/value pair. Parsing
				// stops when no separator remains or the rest starts with a space, and the rest
				// minus its first character becomes d.
				do
				{
					j = IndexEncoder.IndexOfSequence<string, string>(i, ReturnValueCommand.DecodeTableEntry(1079453872, 5, 1, 4L), 882, 877);
					if (j < 0 || EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(i, 0, ':', 84) == ' ')
					{
						d = StringDecoder.SubstringFrom(i, 1);
						break;
					}
					string k = StringDecoder.Substring(i, 0, j);
					i = StringDecoder.SubstringFrom(i, j + 1);
					int l = IndexEncoder.IndexOfSequence<string, string>(k, ResponseParser.DecodeStringAlternate(5, 333513750, '*'), 741, 762);
					// l > 0 requires a non-empty key, so an entry starting with the inner
					// separator is skipped.
					if (l > 0)
					{
						string m = StringDecoder.Substring(k, 0, l);
						string n = StringDecoder.SubstringFrom(k, l + 1);
						m = StringConverter2.ToLowerOrFullPath<string>(m, 'u', 'o');
						n = StringConverter2.ToLowerOrFullPath<string>(n, 'Ĩ', 'Ĳ');
						// Keys that match none of the three comparisons are ignored.
						if (SmpSessionTable.KeysEqual<string, string>(m, TDS.Core.TDS_Token.DecodeCachedString(typeof(StdevAggregate), 0, 1094170407), 'ǀ', 'Ʈ'))
						{
							g = SmpSessionTable.KeysEqual<string, string>(n, MelmeTro.core.ConnectionOption.DecodeString(10, 1116040187, 1), 'ɛ', 'ȵ');
						}
						else if (SmpSessionTable.KeysEqual<string, string>(m, nsoftware.IPWorks.ECertMgr.Ⴍ(13, 5, 675246149), 'ȭ', 'Ƀ'))
						{
							e = n;
						}
						else if (SmpSessionTable.KeysEqual<string, string>(m, nsoftware.IPWorks.ECertMgr.Ⴍ(b, 5, 675227267), 'E', '+'))
						{
							f = LongParseTask.ParseLong<string>(n, 466, 508);
						}
					}
				}
				while (j >= 0);
			}
			else if (session.Grouping != null && (h = session.Grouping.Match(a)).IsExhausted())
			{
				// A group index of -1 means that field is not taken from the match.
				if (resumeOffset != -1)
				{
					g = SmpSessionTable.KeysEqual<string, string>(h.GetGroupValue(resumeOffset), this.currentPath, '|', '\u0012');
				}
				if (session.Offset != -1)
				{
					string o = h.GetGroupValue(session.Offset);
					// Null or empty text leaves f at 0; otherwise a pattern replacement runs
					// before parsing.
					if (o != null && execmodel.ExistsExecutor.ParseOrLength<string>(o, 'ʥ', 'ʑ') > 0)
					{
						f = LongParseTask.ParseLong<string>(PatternMatcher3.ReplacePattern(o, nsoftware.IPWorks.ECertMgr.Ⴍ(b, 7, 675265677), ResponseParser.DecodeStringAlternate(1, 333513043, 'Ô')), 861, 883);
					}
				}
				if (errorIndex != -1)
				{
					e = h.GetGroupValue(errorIndex);
				}
				if (session.Limit != -1)
				{
					d = h.GetGroupValue(session.Limit);
				}
			}
			else if (session.Ordering != null)
			{
				// The line must be fed with ႠႨ before the four results are read back.
				session.Ordering.ႠႨ(a);
				g = session.Ordering.ႠႠ();
				f = session.Ordering.ႠႥ();
				e = session.Ordering.ႠႳ();
				d = session.Ordering.ႠႷ();
			}
			else if ((h = dataSocket.Match(a)).IsExhausted())
			{
				g = StringDecoder.EqualsIgnoreCase(h.GetGroupValue(1), MelmeTro.core.MIMEPart.Ⴃ(null, 1, '\u0016', 278967475));
				f = LongParseTask.ParseLong<string>(h.GetGroupValue(2), 853, 891);
				e = h.GetGroupValue(3);
				d = h.GetGroupValue(4);
			}
			else if ((h = session.Having.Match(a)).IsExhausted())
			{
				e = h.GetGroupValue(1);
				g = StringDecoder.EqualsIgnoreCase(h.GetGroupValue(2), MelmeTro.Formatters.toitalic.Ⴃ(991499619, 'Z', 1));
				// The second group fills either the flag or the number, so the number is parsed
				// only when the flag is false.
				if (!g)
				{
					f = LongParseTask.ParseLong<string>(PatternMatcher3.ReplacePattern(h.GetGroupValue(2), nsoftware.IPWorks.ECertMgr.Ⴍ(4, 4, 675265678), ResponseParser.DecodeStringAlternate(7, 333513045, '¼')), 647, 681);
				}
				d = h.GetGroupValue(3);
			}
			else if ((h = session.Filter.Match(a)).IsExhausted())
			{
				d = h.GetGroupValue(3);
				string o = h.GetGroupValue(1);
				if (o != null && execmodel.ExistsExecutor.ParseOrLength<string>(o, '©', '\u009D') > 0)
				{
					// Parse errors here go to the catch below, as any exception in the try does.
					f = long.Parse(PatternMatcher3.ReplacePattern(o, nsoftware.IPWorks.ECertMgr.Ⴍ(8, 6, 675265676), ResponseParser.DecodeStringAlternate(6, 333513044, 'ñ')));
				}
				e = h.GetGroupValue(2);
				g = false;
			}
			this.RaiseDirectoryListing(a, d, g, f, e);
		}
		catch (Exception)
		{
			// After any exception an event is still raised, with the raw line as the second
			// argument, false and 0.
			this.RaiseDirectoryListing(a, a, false, 0L, ResponseParser.DecodeStringAlternate(8, 333513050, '¾'));
		}
	}

	public override void OnConnectionStatus(string a, int b, string c, string d)
	{
		// The fourth argument d is not forwarded.
		if (eventSink != null)
		{
			eventSink.FireConnectionStatus(a, b, c);
		}
	}

	public override void OnProgress(int a)
	{
		// When the relay condition holds, the event is passed on and handles are released before
		// the sink is notified.
		if (IsTemporary && dns != null && NetworkUtilities.GetCurrentThread() != dns)
		{
			session.Source.ႠႤ(a);
			this.ReleaseHandles();
		}
		if (eventSink != null)
		{
			eventSink.FireStartTransfer(a);
		}
	}

	public override void OnData(int a, long b, byte[] c)
	{
		if (IsTemporary && dns != null && NetworkUtilities.GetCurrentThread() != dns)
		{
			session.Source.ႠႣ(a, b, c);
			this.ReleaseHandles();
		}
		if (eventSink != null)
		{
			// The slot value is read only when ownsConnection is set; otherwise 0 is passed.
			eventSink.FireTransfer(a, b, ownsConnection ? base.Slots[a].ႠႥ(b) : 0, c);
		}
	}

	public override void OnEnd(int a)
	{
		if (IsTemporary && dns != null && NetworkUtilities.GetCurrentThread() != dns)
		{
			session.Source.ႠႰ(a);
			this.ReleaseHandles();
		}
		if (eventSink != null)
		{
			eventSink.FireEndTransfer(a);
		}
	}

	public override void FireError(int a, string b)
	{
		if (eventSink != null)
		{
			eventSink.FireError(a, b);
		}
	}

	public override void OnStatus(int a, string b)
	{
		if (eventSink != null)
		{
			eventSink.FirePITrail(a, b);
		}
	}
}
