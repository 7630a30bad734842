/*
 * Reads a document through a shared FileTransfer and reports what it finds as callbacks on an
 * optional IOpmlEvents sink. OpenDocument resets the transfer, loads the content and walks it.
 * Items under one section are reported one by one as header name/value pairs. Each matching child
 * of another section is passed to ProcessOutline, which recurses with depth plus one and raises
 * one outline callback per visited element. The EventsHolder field carries both the sink and the
 * FileTransfer, so every method relies on the constructor having set Shared, and disposal releases
 * it.
 */
namespace DataAccess
{
	using System;
	using nsoftware.IPWorks;

	internal sealed class OpmlEventForwarder : ConnectionHandler2
	{
		/// <summary>
		/// Holds the callback sink, which may stay null, and the FileTransfer that every parsing
		/// method uses as its cursor.
		/// </summary>
		private DefaultEFTPEvents.EventsHolder opmlParser;

		public OpmlEventForwarder(object events, object owner) : base(owner)
		{
			// Events is first set from a null object, so it stays null unless the events argument
			// implements IOpmlEvents; any other argument is ignored and no callbacks fire.
			object obj = null;
			opmlParser = new DefaultEFTPEvents.EventsHolder();
			opmlParser.Shared = null;
			opmlParser.Events = obj as nsoftware.core.IOpmlEvents;
			if (events is nsoftware.core.IOpmlEvents)
			{
				opmlParser.Events = (nsoftware.core.IOpmlEvents) events;
			}
			// Shared is created only after the sink is chosen, so it is null until this line.
			opmlParser.Shared = new FileTransfer(null, owner);
		}

		public override void OnDisposing(bool disposing)
		{
			if (opmlParser.Shared != null)
			{
				// The shared transfer is disposed before the base class runs its own disposal.
				opmlParser.Shared.Dispose();
			}
			base.OnDisposing(disposing);
		}

		public void OpenDocument(string document)
		{
			// The transfer is reset and its flags set before reading, so each call starts its walk
			// from a freshly loaded record.
			ResetParser();
			opmlParser.Shared.SetFlags(true);
			opmlParser.Shared.ReadContent(document);
			ParseOutlines();
		}

		public string ReadText(string name)
		{
			// The cast throws InvalidCastException if ReadValue returns a non-string object; a
			// null result is returned as null.
			string text = (string) opmlParser.Shared.ReadValue(name);
			return text;
		}

		public void GetKeepAlive()
		{
			// Only resets the transfer; nothing is read and no callbacks are raised.
			ResetParser();
		}

		private void ResetParser()
		{
			opmlParser.Shared.LoadRecord();
			opmlParser.Shared.SetFlags(true);
			opmlParser.Shared.SetReady(true);
		}

		private void ParseOutlines()
		{
			opmlParser.Shared.ValidateInput(ResponseParser.DecodeStringAlternate(8, 333515560, 's'));
			// If the current label does not match after the first step, AppException 800 is thrown
			// before any callback fires.
			if (!IsCurrentElement(nsoftware.IPWorks.ECertMgr.DecodeString(11, 0, 675236272)))
			{
				throw new AppException(800, MelmeTro.core.ConnectionOption.DecodeString(13, 1116066159, 2));
			}
			// This section is optional; when TryResolve fails, no header callbacks fire.
			if (opmlParser.Shared.TryResolve(DaemonDataSourceFactory.ResolveName('2', 4, 1485139712, typeof(EntryStruct))))
			{
				opmlParser.Shared.ValidateInput(DaemonDataSourceFactory.ResolveName('!', 5, 1485139713, typeof(prirolor.RealDbDataAccess.ReferenceColumn)));
				ItemList headers = opmlParser.Shared.CreateItem();
				int i = 0;
				// Each item is reported in list order, with ReadContent as the name and ToText as
				// the value.
				while (i < headers.CountItems())
				{
					CacheNode node = (CacheNode) headers.GetValueAt(i);
					RaiseOpmlHeader(node.ReadContent(), node.ToText());
					checked
					{
						i++;
					}
				}
				// Stepping back out here comes before the second section is tried.
				opmlParser.Shared.ValidateInput(ResponseParser.DecodeStringFromTable(0, 851954057, 'P'));
			}
			if (opmlParser.Shared.TryResolve(StringResolver.DecodeString(1L, null, 994171251, 4)))
			{
				opmlParser.Shared.ValidateInput(StringResolver.DecodeString(9L, null, 994171249, 6));
				// Children are addressed from 1, and CreateItem is called on each pass, so the
				// bound is the current item count; with three children the loop visits 1, 2 and 3.
				int child = 1;
				while (child <= opmlParser.Shared.CreateItem().CountItems())
				{
					opmlParser.Shared.ValidateInput(SqlExpression2.JoinStrings<object, object, object>(MelmeTro.Formatters.toitalic.DecodeString(991545746, 'á', 8), child, StringResolver.DecodeString(1L, null, 994157573, 8), 469, 450));
					// A child whose label does not match is skipped, but the step back out below
					// still runs.
					if (IsCurrentElement(ResponseParser.DecodeStringFromTable(6, 851910650, 'Ó')))
					{
						// Top-level outlines are reported at depth 0.
						ProcessOutline(0);
					}
					opmlParser.Shared.ValidateInput(ResponseParser.DecodeStringFromTable(0, 851954057, 'ð'));
					checked
					{
						child++;
					}
				}
				opmlParser.Shared.ValidateInput(ResponseParser.DecodeStringFromTable(7, 851954062, 'å'));
			}
		}

		private void ProcessOutline(int depth)
		{
			// Collects the names that match none of the eight known names, with a separator
			// between entries but none before the first.
			TextBuffer otherAttributes = new TextBuffer();
			// Each value starts from a default, so an attribute that is absent still passes a
			// value to the callback.
			string value1 = ResponseParser.DecodeStringAlternate(4, 333513046, 'U');
			string value2 = ResponseParser.DecodeStringAlternate(2, 333513040, 'Á');
			string value3 = ResponseParser.DecodeStringAlternate(7, 333513045, '\u0099');
			string value4 = ResponseParser.DecodeStringAlternate(5, 333513047, 'È');
			string value5 = ResponseParser.DecodeStringAlternate(2, 333513040, 'Å');
			string value6 = ResponseParser.DecodeStringAlternate(4, 333513046, '\u008E');
			string value7 = ResponseParser.DecodeStringAlternate(0, 333513042, ')');
			string value8 = ResponseParser.DecodeStringAlternate(6, 333513044, '.');
			int i = 0;
			while (i < opmlParser.Shared.Context.CountItems())
			{
				ConnectionEntry3 attribute = (ConnectionEntry3) opmlParser.Shared.Context.GetItem(i);
				// Only the first matching branch assigns; if a name appears twice, the later value
				// overwrites the earlier one.
				if (SmpSessionTable.KeysEqual<string, string>(attribute.GetCrLf(), MelmeTro.Formatters.toitalic.DecodeString(991544977, '[', 1), '̍', 'ͣ'))
				{
					value1 = attribute.GetOsMajorVersion();
				}
				else if (SmpSessionTable.KeysEqual<string, string>(attribute.GetCrLf(), TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.WherePlan._u), 6, 1094170401), '͂', '̬'))
				{
					value2 = attribute.GetOsMajorVersion();
				}
				else if (SmpSessionTable.KeysEqual<string, string>(attribute.GetCrLf(), DaemonDataSourceFactory.ResolveName('T', 7, 1485114250, typeof(EvdeFen.Sql.DbOption)), 'Ǯ', 'ƀ'))
				{
					value3 = attribute.GetOsMajorVersion();
				}
				else if (SmpSessionTable.KeysEqual<string, string>(attribute.GetCrLf(), TDS.Core.TDS_Token.DecodeCachedString(typeof(ConditionNormalizer2), 3, 1094166568), 'ɯ', 'ȁ'))
				{
					value4 = attribute.GetOsMajorVersion();
				}
				else if (SmpSessionTable.KeysEqual<string, string>(attribute.GetCrLf(), nsoftware.IPWorks.ECertMgr.DecodeString(12, 0, 675236283), '˩', 'ʇ'))
				{
					value5 = attribute.GetOsMajorVersion();
				}
				else if (SmpSessionTable.KeysEqual<string, string>(attribute.GetCrLf(), MelmeTro.core.ConnectionOption.DecodeString(depth, 1116066184, 6), 'ʻ', '˕'))
				{
					value6 = attribute.GetOsMajorVersion();
				}
				else if (SmpSessionTable.KeysEqual<string, string>(attribute.GetCrLf(), ReturnValueCommand.DecodeTableEntry(1079433136, 10, 6, 0L), 'Ž', 'ē'))
				{
					value7 = attribute.GetOsMajorVersion();
				}
				else if (SmpSessionTable.KeysEqual<string, string>(attribute.GetCrLf(), ResponseParser.DecodeStringFromTable(5, 851960559, '°'), 'ǡ', 'Ə'))
				{
					value8 = attribute.GetOsMajorVersion();
				}
				else
				{
					if (otherAttributes.GetLength() > 0)
					{
						otherAttributes.Append(nsoftware.IPWorks.ECertMgr.DecodeString(depth, 3, 675265673));
					}
					// Only the name from GetCrLf is kept here, not the value from
					// GetOsMajorVersion.
					otherAttributes.Append(attribute.GetCrLf());
				}
				checked
				{
					i++;
				}
			}
			// The element is reported before its children, so callbacks arrive in pre-order: depth
			// 0 for top-level outlines, 1 for their children, and so on.
			RaiseOpmlOutline(depth, value1, value2, value3, value4, value5, value6, value7, value8, otherAttributes.ToText());
			int child = 1;
			while (child <= opmlParser.Shared.CreateItem().CountItems())
			{
				opmlParser.Shared.ValidateInput(SqlExpression2.JoinStrings<object, object, object>(MelmeTro.Formatters.toitalic.DecodeString(991545753, '\'', 3), child, StringResolver.DecodeString(11L, null, 994157577, 4), 24, 15));
				if (IsCurrentElement(ResponseParser.DecodeStringFromTable(6, 851910650, 'Ø')))
				{
					// No depth limit is applied, so deep nesting grows the call stack by one frame
					// per level.
					ProcessOutline(depth + 1);
				}
				opmlParser.Shared.ValidateInput(ResponseParser.DecodeStringFromTable(8, 851954049, ' '));
				checked
				{
					child++;
				}
			}
		}

		private bool IsCurrentElement(string name)
		{
			// Compares the label at the cursor's current position with the given name.
			return SmpSessionTable.KeysEqual<string, string>(opmlParser.Shared.ReadLabel(), name, 'Ø', '¶');
		}

		protected internal void RaiseOpmlHeader(string name, string value)
		{
			// Without a sink the header is dropped silently.
			if (opmlParser.Events != null)
			{
				opmlParser.Events.FireOPMLHeader(name, value);
			}
		}

		protected internal void RaiseOpmlOutline(int level, string value1, string value2, string value3, string value4, string value5, string value6, string value7, string value8, string otherAttributes)
		{
			if (opmlParser.Events != null)
			{
				opmlParser.Events.FireOPMLOutline(level, value1, value2, value3, value4, value5, value6, value7, value8, otherAttributes);
			}
		}

		static OpmlEventForwarder()
		{
			// Runs once, before the first use of this type.
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static string GetUriScheme<T0>(T0 uri, char key1, char key2) where T0 : Uri
		{
			// A null uri throws NullReferenceException here.
			return uri.Scheme;
		}

		internal static bool IsAbstractType<T0>(T0 type, int key1, short key2) where T0 : Type
		{
			return type.IsAbstract;
		}
	}
}
