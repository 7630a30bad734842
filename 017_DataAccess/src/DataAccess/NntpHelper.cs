/*
 * Holds NntpState, a mutable set of fields for one news-server session: connection, server and
 * credential settings, article headers and body, an event sink, header and body item lists, a
 * retry count and flags. Its constructor sets nothing, so every field starts at its default.
 */
using System.ComponentModel;
using nsoftware.core;

namespace DataAccess;

[EditorBrowsable(EditorBrowsableState.Never)]
internal sealed class NntpHelper {
	public NntpHelper() {
	}

	static NntpHelper() {
		QueryNormalizer2.RegisterResourceResolver();
	}

	internal sealed class NntpState {
		internal long ConnectionId;

		internal int Port;

		internal long TimeoutMs;

		internal string Host;

		internal string User;

		internal string Password;

		internal string Group;

		internal string Subject;

		internal string Body;

		internal TextBuffer Message;

		internal string From;

		internal string Sender;

		internal string Newsgroups;

		internal string References;

		internal string Organization;

		internal string ReplyTo;

		internal string Path;

		internal bool UseSsl;

		internal string Filename;

		internal INntpEvents EventSink;

		internal ItemList ArticleHeaders;

		internal ItemList BodyParts;

		internal int Retries;

		internal int Flags;

		internal NntpState() {
		}
	}
}
