/*
 * Resolves prefixed names against a stack of scoped record groups and caches the resulting
 * qualified names, and appends characters to the output with position tracking. ReleaseStackValues
 * opens a scope by pushing an empty level, PushVectorIfNeeded adds records to the innermost level,
 * and ClearStack closes it. FindMatchingRecord searches from the innermost level outward, so inner
 * records shadow outer ones. ParseAndGetEntry splits a name, resolves its prefix through those
 * scopes, and reuses or creates entries in entryTable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DataAccess;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using execmodel;
using Community.CsharpSqlite.SQLiteClient;
using MelmeTro.Formatters;
using EvdeFen.Sql;

namespace DataAccess
{
	internal sealed partial class EntityEncoder : DataSourceSettings
	{
		private string ResolveValue(string a)
		{
			ConnectionKey record = this.FindMatchingRecord(a);
			if (record != null)
			{
				return record.BuildToken() as string;
			}
			// On a miss, IsOptionTwo chooses between reporting the error and returning a fallback
			// string, or throwing it.
			ProtocolException error = new ProtocolException(202, DaemonDataSourceFactory.ResolveName('\u001d', 7, 1485112592, typeof(nsoftware.IPWorks.IERESTEvents)));
			if (this.IsOptionTwo())
			{
				this.ReportError(error);
				return (string)ResponseParser.DecodeStringAlternate(8, 333513050, 'U');
			}
			throw error;
		}

		private string ResolveTextValue(string a)
		{
			// Null input, or input for which ParseOrLength yields zero, skips the scope search and
			// returns a fixed string.
			if (a == null || execmodel.ExistsExecutor.ParseOrLength<string>(a, 'ķ', 'ă') == 0)
			{
				return (string)ResponseParser.DecodeStringAlternate(2, 333513040, 'ô');
			}
			object record = this.FindMatchingRecord(a);
			if (record as ConnectionKey != null)
			{
				return (record as ConnectionKey).BuildToken() as string;
			}
			ProtocolException error = new ProtocolException(203, ResponseParser.DecodeStringFromTable(7, 851946098, '\u001b'));
			if (this.IsOptionOne())
			{
				this.ReportError(error);
				return (string)ResponseParser.DecodeStringAlternate(1, 333513043, '¸');
			}
			throw error;
		}

		private QualifiedName FindEntry(string a)
		{
			return (QualifiedName)NetworkHelper.GetValue((IDictionary)this.entryTable, a);
		}

		internal QualifiedName GetOrCreateEntry(string a, string b, string c, string d)
		{
			string key = a;
			// A non-empty d is joined to the key, so the same name under different URIs gets
			// separate cache entries.
			if (d != null && execmodel.ExistsExecutor.ParseOrLength<string>(d, 'ȿ', 'ȋ') > 0)
			{
				key = ConditionNormalizer2.ConcatOrReplace<string, string, string>(key, ResponseParser.DecodeStringFromTable(7, 851956689, '¹'), d, 'ͨ', 770);
			}
			QualifiedName entry = (QualifiedName)NetworkHelper.GetValue((IDictionary)this.entryTable, key);
			if (entry == null)
			{
				entry = new QualifiedName(b, c, d, a);
				NetworkHelper.SetValue(this.entryTable, key, entry);
				// The entry is also stored under the bare name, so a later FindEntry(a) hits it;
				// this replaces any earlier entry under that name.
				if (d != null && execmodel.ExistsExecutor.ParseOrLength<string>(d, 'Έ', 'μ') > 0)
				{
					NetworkHelper.SetValue(this.entryTable, a, entry);
				}
			}
			return entry;
		}

		private ConnectionKey FindMatchingRecord(string a)
		{
			// A null key is replaced by a fixed string before the search.
			if (a == null)
			{
				a = (string)ResponseParser.DecodeStringAlternate(3, 333513041, 'Ñ');
			}
			// Levels are scanned from the top of the stack down, and within a level from index 0
			// up, so the first match in the innermost level wins.
			for (int level = this.groupStack.Size() - 1; level >= 0; level--)
			{
				MelmeTro.core.j2cs.JavaVector group = this.groupStack.Get(level) as MelmeTro.core.j2cs.JavaVector;
				if (group == null)
				{
					continue;
				}
				for (int index = 0; index < group.Size(); index++)
				{
					ConnectionKey record = (ConnectionKey)group.Get(index);
					if (SmpSessionTable.KeysEqual<string, string>(a, record.GetSecondaryValue(), '\\', '2'))
					{
						return record;
					}
				}
			}
			return null;
		}

		private QualifiedName ParseAndGetEntry(string a)
		{
			QualifiedName entry = this.FindEntry(a);
			if (entry != null)
			{
				string namespaceUri = this.ResolveTextValue(entry.Prefix);
				// The prefix may now resolve differently than when the entry was cached; if so, an
				// entry for the new URI is fetched or created.
				if (!LineDecodingStream.TryMatch<string, string>(namespaceUri, entry.NamespaceUri, 864, 840))
				{
					entry = this.GetOrCreateEntry(a, entry.Prefix, entry.LocalName, namespaceUri);
				}
				return entry;
			}
			string localName = a;
			string prefix = (string)ResponseParser.DecodeStringAlternate(6, 333513044, '+');
			int colon = Sha256Variant.IndexOfChar<string>(a, ':', 585, 575);
			// A colon at index 0 or no colon leaves the whole name as the local name; for "x:y",
			// colon is 1, giving prefix "x" and local name "y".
			if (colon > 0)
			{
				prefix = MelmeTro.core.j2cs.Converter.GetSubstring(a, 0, colon);
				if (!SmpSessionTable.KeysEqual<string, string>(prefix, MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'º', 278958205), 'Ǻ', 'Ɣ'))
				{
					localName = MelmeTro.core.j2cs.Converter.GetSubstring(a, colon + 1);
				}
			}
			string resolvedUri = this.ResolveTextValue(prefix);
			return this.GetOrCreateEntry(a, prefix, localName, resolvedUri);
		}

		private void ClearStack()
		{
			// Does nothing on an empty stack.
			if (this.groupStack.Size() > 0)
			{
				this.groupStack.SetSize(this.groupStack.Size() - 1);
			}
		}

		private void ReleaseStackValues()
		{
			// Pushes a null level; its vector is created only when the first record is added.
			MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.groupStack, null, 765, 716);
		}

		private void PushVectorIfNeeded(ConnectionKey a)
		{
			// The stack must be non-empty here, since the top index is used directly.
			int num = this.groupStack.Size() - 1;
			MelmeTro.core.j2cs.JavaVector group = (MelmeTro.core.j2cs.JavaVector)this.groupStack.Get(num);
			if (group == null)
			{
				group = new MelmeTro.core.j2cs.JavaVector();
				this.groupStack.SetElementAt(group, num);
			}
			MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(group, a, 24, 41);
		}

		protected internal void AppendChar(char a)
		{
			if (this.BodyBuffer != null)
			{
				this.BodyBuffer.Append(a);
			}
			if (this.state.OutputBuffer != null)
			{
				this.state.OutputBuffer.Append(a);
			}
			// Each newline increments fetchSize, while Position counts every character.
			if (a == '\n')
			{
				this.fetchSize++;
			}
			this.Position++;
			this.WriteChar(a);
		}
	}
}
