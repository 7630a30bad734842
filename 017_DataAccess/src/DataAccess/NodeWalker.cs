/*
 * Keeps ChallengeToken objects in a Hashtable keyed by each token's key string, with all reads and
 * writes done under one lock object. AddToken stores a token and runs Purge while still holding
 * the lock once the count passes a limit; FindToken builds the same kind of key from raw bytes.
 */
#region using directives

using System;
using System.Collections;
#endregion

namespace DataAccess
{
	internal sealed class NodeWalker
	{
		internal sealed class OperandSlot
		{
			internal execmodel.IOperand Operand;
			internal int Index;
			internal int Length;
		}

		public void AddToken(ChallengeToken token)
		{
			lock (syncRoot)
			{
				NetworkUtilities.SetDictionaryValue(tokens, token.GetKeyString(), token);
				// With the constructor's limit of 200, Purge runs once the count reaches 201.
				if (NetworkUtilities.GetDictionaryCount(tokens) > maxTokens)
				{
					Purge();
				}
			}
		}

		public ChallengeToken FindToken(byte[] data)
		{
			lock (syncRoot)
			{
				string key = ChallengeToken.ToEncodedString(data);
				ChallengeToken token = (ChallengeToken)NetworkUtilities.GetDictionaryValue(tokens, key);
				if (token != null && !token.IsExpired())
				{
					NetworkUtilities.SetDictionaryValue(tokens, key, null);
					token = null;
				}
				return token;
			}
		}

		/// <summary>
		/// Called only from AddToken while syncRoot is already held.
		/// </summary>
		private void Purge()
		{
			ChallengeToken candidate = null;
			IEnumerator keys = (IEnumerator)NetworkUtilities.GetDictionaryKeys(tokens);
			ItemList staleKeys = new ItemList();

			while (keys.MoveNext())
			{
				string key = (string)keys.Current;
				ChallengeToken token = (ChallengeToken)NetworkUtilities.GetDictionaryValue(tokens, key);
				// Entries cleared earlier hold null and are skipped.
				if (token == null)
					continue;

				if (!token.IsExpired())
					staleKeys.Add(key);

				if (token.EqualsOther(candidate))
					candidate = token;
			}

			if (candidate != null)
				NetworkUtilities.SetDictionaryValue(tokens, candidate.GetKeyString(), null);

			// Keys are gathered first and cleared after the loop, so the table does not change
			// while its keys are being enumerated.
			for (int i = 0; i < staleKeys.CountItems(); i++)
			{
				NetworkUtilities.SetDictionaryValue(tokens, (string)staleKeys.GetValueAt(i), null);
			}
		}

		public NodeWalker()
		{
			tokens = new Hashtable();
			syncRoot = new object();
			maxTokens = 200;
		}

		private Hashtable tokens;
		private object syncRoot;
		private int maxTokens;
	}
}
