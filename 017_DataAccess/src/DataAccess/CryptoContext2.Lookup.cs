/*
 * Reports a context's state from its blockIndex value and searches the shared contextList and
 * cachedValues. BuildIndexArray starts from every registered context, may narrow that to names
 * parsed from a string, drops finalized contexts unless includeAll is set, filters them by
 * revision, and returns each remaining context's settings.First.
 */
using System;
using System.Collections;
using MelmeTro.core;

namespace DataAccess;

internal sealed partial class CryptoContext2
{
	public bool IsInitialized()
	{
		// blockIndex 6 counts as both initialized and finalized.
		return blockIndex == 3 || blockIndex == 5 || blockIndex == 6;
	}

	public bool IsFinalized()
	{
		return blockIndex == 2 || blockIndex == 8 || blockIndex == 6 || blockIndex == 10;
	}

	public bool IsComplete()
	{
		// True for blockIndex 11 through 15.
		return IsPrepared() || IsSealed();
	}

	public bool IsSealed()
	{
		return blockIndex == 13 || blockIndex == 14 || blockIndex == 15;
	}

	public bool IsPrepared()
	{
		return blockIndex == 11 || blockIndex == 12;
	}

	public bool MatchesPrefix(string cipher)
	{
		return IndexEncoder.IndexOfSequence<string, string>(cipher, InfoConsts.ToUpperText<string>(settings.Label, 887, '\u034E'), 440, 423) >= 0;
	}

	public int MapStatusCode(int algId)
	{
		int result;
		// Only algId 771, or a value whose low 16 bits IsTls13Version accepts, yields
		// settings.First; any other value yields 0.
		if (algId != 771 && !TlsSessionState.IsTls13Version((short)(algId & 0xFFFF)))
		{
			result = 0;
		}
		else
		{
			result = settings.First;
		}
		return result;
	}

	public int GetPosition()
	{
		return KeyedLookup;
	}

	public static int FindIndexByKey(string name)
	{
		bool flag = false;
		int i = 0;
		while (true)
		{
			if (i < contextList.CountItems())
			{
				// A linear case-insensitive scan, so with duplicate labels the first match wins;
				// an empty list or no match gives -1.
				flag = StringDecoder.EqualsIgnoreCase(((CryptoContext2)contextList.GetValueAt(i)).settings.Label, name);
				if (!flag)
				{
					i++;
					continue;
				}
				return ((CryptoContext2)contextList.GetValueAt(i)).settings.First;
			}
			return -1;
		}
	}

	public static int[] BuildIndexArray(string names, int maxVersion, bool includeAll, int protocolMask)
	{
		ItemList list = new ItemList();
		for (int i = 0; i < contextList.CountItems(); i++)
		{
			ValueResultSet.AddItem<object, ArrayList>(list, contextList.GetValueAt(i), 269, 316);
		}
		// When names lacks the decoded sequence, the full list is replaced by the contexts found
		// for each split name, in the order given; names LookupByName can't resolve are skipped.
		if (IndexEncoder.IndexOfSequence<string, string>(names, ResponseParser.DecodeStringFromTable(3, 851956683, '\u0091'), 329, 342) == -1)
		{
			System.Array array = StringDecoder.SplitStringNoEmpty(names, ReturnValueCommand.DecodeTableEntry(1079453874, 23, 3, 2L), true);
			list = new ItemList();
			for (int i = 0; i < array.Length; i++)
			{
				CryptoContext2 context = LookupByName(((string[])array)[i]);
				if (context != null)
				{
					ValueResultSet.AddItem<object, ArrayList>(list, context, 494, 479);
				}
			}
		}
		if (!includeAll)
		{
			ItemList all = list;
			list = new ItemList();
			for (int i = 0; i < all.CountItems(); i++)
			{
				CryptoContext2 item = (CryptoContext2)all.GetValueAt(i);
				if (!item.IsFinalized())
				{
					ValueResultSet.AddItem<object, ArrayList>(list, item, 718, 767);
				}
			}
		}
		// Walks backwards so RemoveIndex doesn't shift items not yet visited. Example: with
		// protocolMask 12288, a revision-771 item is removed even if it is at or below maxVersion.
		for (int num = list.CountItems() - 1; num >= 0; num--)
		{
			CryptoContext2 item = (CryptoContext2)list.GetValueAt(num);
			if (item.revision > maxVersion)
			{
				list.RemoveIndex(num);
			}
			else if (protocolMask == 12288 && item.revision < 772)
			{
				list.RemoveIndex(num);
			}
		}
		int[] array2 = new int[list.CountItems()];
		for (int k = 0; k < array2.Length; k++)
		{
			array2[k] = ((CryptoContext2)list.GetValueAt(k)).settings.First;
		}
		return array2;
	}

	public static CryptoContext2 LookupByKey(int id, bool create)
	{
		// An id with no cached entry gives null; otherwise the caller gets what Duplicate(create)
		// returns for the cached context.
		CryptoContext2 obj = (CryptoContext2)NetworkUtilities.GetDictionaryValue(cachedValues, id);
		CryptoContext2 result;
		if (obj == null)
		{
			result = null;
		}
		else
		{
			result = obj.Duplicate(create);
		}
		return result;
	}
}
