/*
 * Wraps two page providers, one fed page tokens directly and one fed tokens generated here, and
 * routes each call to one of them by the useTokenProvider flag. Generated tokens come from the
 * Flags and Rank counters in the shared state, and a prefetching provider gets only as many as its
 * pool has room for. The first GetResults call on the generated-token path inspects the SELECT
 * statement's schema to collect key columns. Later pages drop rows whose key hash matches one
 * recorded from the previous page's leading or trailing rows.
 */
using System;
using System.Collections;
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;

namespace DataAccess
{
	sealed class CompositePageProvider : IPageProvider, IPageTokens
	{
		private static readonly string tokenFormat;
		
		private static readonly int DefaultPageSize;
		
		static CompositePageProvider()
		{
			QueryNormalizer2.RegisterResourceResolver();
			tokenFormat = TDS.Core.TDS_Token.DecodeCachedString(typeof(UniqueItemList<>), 1, 1094180185);
			DefaultPageSize = 100;
		}
		
		/// <summary>
		/// Set when a prefetch pool had no free slot, so that GetResults retries adding tokens
		/// after the next page is read.
		/// </summary>
		private bool tokensPending;
		
		PageProvider providerWithTokens;
		PageProvider providerWithoutTokens;
		
		//processed
		private JavaArrayList<string> keyColumns;
		
		private bool useTokenProvider = false;
		
		/// <summary>
		/// Shared state: Flags and Rank drive token numbering, Columns records that schema
		/// inspection ran, Options keeps the previous page's row hashes, and Step sets how many
		/// edge rows are checked.
		/// </summary>
		private ArrayJoiner.ConnectionContext state = new ArrayJoiner.ConnectionContext();

		public CompositePageProvider(EvdeFenConnection conn, PageProvider tokens, PageProvider withouttokens)
		{
			state.Flags = 0;
			state.Rank = -1;
			
			providerWithTokens = tokens;
			// Registers this instance in each wrapped provider's context under a decoded key.
			providerWithTokens.context.SetObject(TDS.Core.TDS_Token.DecodeCachedString(typeof(dayofweek), 4, 1094180267), this);

			providerWithoutTokens = withouttokens;
			providerWithoutTokens.context.SetObject(TDS.Core.TDS_Token.DecodeCachedString(typeof(INodeCollection), 3, 1094180268), this);
			
			state.Connection = conn;
			state.Options = new JavaHashtable<string,string>();
			
			// Step comes from a connection property, with DefaultPageSize (100) passed as the
			// fallback value.
			state.Step = Utilities.GetValueAsInt(state.Connection.GetConnectionProperty(ResponseParser.DecodeStringAlternate(2, 333527873, '\u0090')), CompositePageProvider.DefaultPageSize);
		}
		
		public void AddPageToken(string token)
		{
			if (! Utilities.IsNullOrEmpty(token))
			{
				// On the generated-token path the incoming token text is not passed on; the
				// presence of a token only triggers generating new ones.
				if (useTokenProvider) providerWithTokens.AddPageToken(token); else AddTokenToProvider(providerWithoutTokens);
			}
		}

		public void Close()
		{
			providerWithTokens.Close();
			providerWithoutTokens.Close();
		}

		public bool NextPage()
		{
			return useTokenProvider ? providerWithTokens.NextPage() : providerWithoutTokens.NextPage();
		}

		public string GetToken()
		{
			return (useTokenProvider) ? providerWithTokens.GetToken() : providerWithoutTokens.GetToken();
		}

		public JavaArrayList<MIRORELItem> GetResults()
		{
			JavaArrayList<MIRORELItem> retVal = (useTokenProvider) ? providerWithTokens.GetResults() : providerWithoutTokens.GetResults();
			// Schema inspection runs at most once, because CheckRows sets state.Columns when it
			// gets past its early return.
			if (state.Columns == null && ! useTokenProvider)
				CheckRows();
			
			if (tokensPending)
			{
				AddTokenToProvider(useTokenProvider ? providerWithTokens : providerWithoutTokens);
				tokensPending = false;
			}
			
			ReduceToUniqueItems(retVal);
			
			return retVal;
		}

		public JavaArrayList<MIRORELItem> GetSchema()
		{
			return (useTokenProvider) ? providerWithTokens.GetSchema() : providerWithoutTokens.GetSchema();
		}
		
		public ColumnCollection GetProcedureSchema()
		{
			return (useTokenProvider) ? providerWithTokens.GetProcedureSchema() : providerWithoutTokens.GetProcedureSchema();
		}

		private void AddTokenToProvider(PageProvider provider)
		{
			if (providerWithoutTokens is PrefetchPageProvider)
			{
				PrefetchPageProvider prefetch = (PrefetchPageProvider) provider;
				// The matching call in the finally block runs even if adding tokens throws.
				QueryParser3.Release<object>(prefetch, 247, 211);
				try
				{
					// Fills only the free pool slots: with PoolSize 4 and one active token, three
					// tokens are added.
					int free = prefetch.PoolSize - prefetch.ActiveTokens.Count;
					if (free <= 0)
					{
						tokensPending = true;
					}
					else
					{
						for (int i = 0; i < free; i++)
						{
							AddToken(provider);
						}
					}
				}
				finally
				{
					QueryParser3.Release<object>(prefetch, 544, 517);
				}
			}
			else
			{
				AddToken(provider);
			}
		}

		private void AddToken(PageProvider provider)
		{
			string format = QueryPreparationStatement.ConcatenateValues<string, string>(tokenFormat, ReturnValueCommand.DecodeTableEntry(1079453182, 17, 6, 7L), 293, 307);
			String newToken = Utilities.FormatString(format, new string[]{
				SubExpressionWrapper.ToText<object>(state.Flags, '\u0180', 451),
				SubExpressionWrapper.ToText<object>(state.Rank, '\u0320', 867)});
			provider.AddPageToken(newToken);
			// Flags starts at 0 and Rank at -1, so the first token carries 0 and -1 and the next
			// one -1 and -1.
			state.Flags = state.Flags + state.Rank;
		}

		private void CheckRows()
		{
			SqlStatement query = providerWithoutTokens.sqlQuery.GetQuery().GetStatement() as SqlStatement;

			// Non-SELECT statements and passthrough connections skip inspection, so keyColumns
			// stays null and no rows are removed.
			if (!(query is SqlSelectStatement) || state.Connection.GetQueryPassthrough())
			{
				return;
			}
			
			// Execute Test Queries and process schema
			state.Columns = state.Connection.BuildSchemas(query);

			JavaEnumeration itr = state.Columns.Keys();
			bool allFound = true;
			while (allFound && itr.HasMoreElements())
			{
				String key = (String) itr.NextElement();
				ColumnCollection columns = state.Columns.Get(key);
				JavaVector<string> names = new JavaVector<string>();

				for (int i = 0; i < columns.GetCount(); i++)
				{
					if (columns.GetIsKey(i))  
					{
						if (keyColumns == null)
						{
							keyColumns = new JavaArrayList<string>();
						}
						names.Add(columns.GetColumnName(i));
					}
				}

				for (int h = 0; h < names.Size(); h++)
				{
					bool found = false;
					string name = names.Get(h);
					SqlCollection<SqlColumn> selected = query.GetColumns();
					for (int l = 0; l < selected.Size(); l++)
					{
						SqlColumn column = selected.Get(l);
						// A wildcard selects every column, so any key column counts as present.
						if (column is SqlWildcardColumn)
						{
							found = true;
							break;
						}
						if (column is SqlGeneralColumn && Utilities.EqualIgnoreCase(name, column.GetColumnName()))
						{
							if (state.Connection.GetDbOptionAsBoolean(DbOptions.SourceResolvesAliases))
							{
								// When the source resolves aliases, the alias is stored because
								// result attributes are looked up under that name.
								name = column.GetAlias();
							}
							found = true;
							break;
						}
					}

					if (!found)
					{
						keyColumns = null;
						allFound = false;
						break;
					}
					keyColumns.Add(name);
				}
			}
		}

		private void ReduceToUniqueItems(JavaArrayList<MIRORELItem> r)
		{
			// we check for non-null
			if (keyColumns == null || r == null) {
				return;
			}

			JavaHashtable<string, string> tempHash = new JavaHashtable<string,string>();
			
			int i = 0;
			// Checks the first Step/2 rows; after a removal, i is stepped back so the row that
			// moved into slot i is checked too.
			for (; i < r.Size() && i < state.Step / 2; i++)
			{
				int before = r.Size();
				ClearDuplicatesInternal(r, i, tempHash);
				if (r.Size() < before) i--;
			}

			// Then checks the last Step/2 rows. With Step 100 and 120 rows this covers indices
			// 0–49 and 70–119; with 30 rows only the first loop runs.
			i = state.Step / 2;
			if (r.Size() >= i)
			{
				for (i = r.Size() - i; i < r.Size(); i++)
				{
					int before = r.Size();
					ClearDuplicatesInternal(r, i, tempHash);
					if (r.Size() < before) i--;
				}
			}

			// Hashes recorded on this page replace the earlier set, so each page is compared only
			// with the one before it.
			state.Options = tempHash;
		}

		private void ClearDuplicatesInternal(JavaArrayList<MIRORELItem> tempBuffer, int b, JavaHashtable<string,string> includeInList)
		{
			MIRORELItem item = tempBuffer.Get(b);
			
			// Rows whose decoded attribute reads as true are never hashed or removed.
			if (!Utilities.GetValueAsBool(item.GetAttr(ReturnValueCommand.DecodeTableEntry(1079450821, 11, 1, 5L)), false))
			{
				bool flag = false;
				MurmurHash3 hash = new MurmurHash3();
				for (int j = 0; j < keyColumns.Size(); j++)
				{
					Object val  = item.GetAttr(keyColumns.Get(j));
					
					// Only non-empty string values feed the hash; a row with none of them is kept
					// and not recorded.
					if (! Utilities.IsNullOrEmpty(val as string))
					{
						flag = true;
						hash.Add(val as string);
					}
				}
				
				if (flag)
				{
					Object hv = hash.FinalHash();
					
					// Matches are checked against state.Options, the previous page's hashes, while
					// new hashes go into includeInList.
					if (ShellChannel.ContainsKeyOf<Hashtable, object>(state.Options, hv as string, 741, 759)) 
					{
						tempBuffer.Remove(item);
					}
					includeInList.Put((string) hv, hv as string);
				}
			}
		}
	}
}
