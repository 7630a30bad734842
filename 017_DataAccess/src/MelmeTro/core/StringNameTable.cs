/*
 * Interns substrings of a ByteBuffer. Add hashes the range with one of three functions chosen at
 * construction, walks that bucket's chain, and returns the stored string if an equal key exists;
 * otherwise it creates a new string and inserts it. fields.Start serves as the bucket mask,
 * RowCount as the hash kind, Flags as the compare direction and Limit as a hash seed. The table
 * doubles when its item count reaches the mask. The seed comes from the clock, so hash values
 * differ per instance, and only the returned strings are meaningful.
 */
using System;
using MelmeTro.core;
using MelmeTro.core.j2cs;
namespace MelmeTro.core
{
	public class StringNameTable
	{
		public const int HASH_SIMPLE = 0;
		public const int HASH_REVERSEHALF = 1;
		public const int HASH_SIMPLE2 = 2;
		public const int COMPARE_FORWARDS = 0;
		public const int COMPARE_BACKWARDS = 1;
		private Entry[] lookups;
		private int lookupItems;
		/// <summary>
		/// Defaults to the simple hash with forward comparison.
		/// </summary>
		public StringNameTable() : this(0, 0)
		{
		}

		private DataAccess.MemoryTableIterator.RowCursorState fields = new DataAccess.MemoryTableIterator.RowCursorState();

		public StringNameTable(int hashKind, int compareKind)
		{
			fields.RowCount = hashKind;
			fields.Flags = compareKind;
			// A mask of 31 gives 32 buckets; it must stay a power of two minus one so that "hash &
			// mask" picks a bucket.
			fields.Start = 31;
			lookups = new Entry[fields.Start + 1];
			// The long millisecond time is truncated to its low 32 bits to form the seed.
			fields.Limit = (int)DataAccess.TimeHelper.GetUnixTimeMilliseconds();
		}

		public System.String Add(ByteBuffer buffer)
		{
			System.IComparable<System.String> map;
			map = Add(buffer, 0, buffer.Length);
			return (System.String)map;
		}

		public System.String Add(ByteBuffer buffer, int offset, int length)
		{
			// Empty ranges are rejected, since the hash functions read chars[start].
			if (length == 0)
			{
				throw new System.ArgumentException(DataAccess.ResponseParser.DecodeStringFromTable(2, 851954143, 'å'));
			}
			int entryHash;
			// Any unrecognised hash kind falls through to the simple hash.
			if (fields.RowCount == HASH_REVERSEHALF)
			{
				entryHash = ComputeHash_reverseHalf(buffer, offset, length);
			}
			else if (fields.RowCount == HASH_SIMPLE2)
			{
				entryHash = ComputeHash_simple2(buffer, offset, length);
			}
			else
			{
				entryHash = ComputeHash_simple(buffer, offset, length);
			}
			// For example, a hash of 100 with mask 31 selects bucket 4.
			Entry lookup = lookups[entryHash & fields.Start];
			while (lookup != null)
			{
				// Comparing the stored hash first avoids full character comparisons for most
				// non-matching entries.
				if (lookup.HashCode == entryHash && stringEquals(lookup.Key, buffer, offset, length))
				{
					return lookup.Key;
				}
				lookup = lookup.Next;
			}
			System.String @string;
			// GetSubstring takes an end index, not a length.
			@string = Converter.GetSubstring(buffer, offset, offset + length);
			return Insert(@string, buffer, entryHash);
		}

		private int ComputeHash_simple(ByteBuffer chars, int start, int length)
		{
			int hash = fields.Limit;
			System.Char ch;
			ch = chars[start];
			// Only the first, middle and last characters plus the length are mixed in, so many
			// strings share hashes and stringEquals settles matches. For "abc" those are 'a', 'b'
			// at index 1, 'c' and 3.
			hash = 31 * hash * ch.GetHashCode();
			ch = chars[start + length / 2];
			hash = 31 * hash * ch.GetHashCode();
			ch = chars[start + length - 1];
			hash = 31 * hash * ch.GetHashCode();
			hash = 31 * hash * length;
			return hash;
		}

		private int ComputeHash_reverseHalf(ByteBuffer chars, int start, int length)
		{
			int hash = fields.Limit + length;
			// Only the back half is hashed, from the end: length 5 visits i = 4, 3, 2.
			for (int i = length - 1; i >= length / 2; i--)
			{
				// Shift binds tighter than XOR, so this adds chars[start+i] ^ (hash << 7).
				hash += chars[start + i] ^ hash << 7;
			}
			// These subtractions fold high bits into the low bits that the mask uses.
			hash -= hash >> 17;
			hash -= hash >> 11;
			hash -= hash >> 5;
			return hash;
		}

		private int ComputeHash_simple2(ByteBuffer chars, int start, int length)
		{
			int hash = fields.Limit + length;
			// Unlike the other two hashes, this one covers every character.
			hash += chars[start] ^ hash << 7;
			for (int i = start + 1; i < start + length; i++)
			{
				hash += chars[i] ^ hash << 7;
			}
			hash -= hash >> 17;
			hash -= hash >> 11;
			hash -= hash >> 5;
			return hash;
		}

		private bool stringEquals(System.String str, ByteBuffer buffer, int start2, int length2)
		{
			if (str.Length != length2)
			{
				return false;
			}
			// The direction changes only the order of the checks, never the result.
			if (fields.Flags == COMPARE_FORWARDS)
			{
				for (int i = 0; i < str.Length; i++)
				{
					if (buffer[start2 + i] != str[i])
					{
						return false;
					}
				}
			}
			else
			{
				for (int i = length2 - 1; i >= 0; i--)
				{
					if (buffer[start2 + i] != str[i])
					{
						return false;
					}
				}
			}
			return true;
		}

		private System.String Insert(System.String str, ByteBuffer buf, int hash)
		{
			int index = hash & fields.Start;
			// The new entry goes at the head of its bucket's chain.
			lookups[index] = new Entry(str, hash, lookups[index]);
			int previousItems = lookupItems;
			lookupItems = previousItems + 1;
			// The count is checked before the increment: with mask 31 the 32nd insert triggers
			// growth to mask 63.
			if (previousItems == fields.Start)
			{
				Expand();
			}
			return str;
		}

		private void Expand()
		{
			int newMask = (fields.Start << 1) + 1;
			Entry[] newLookups = new Entry[newMask + 1];
			for (int i = 0; i < lookups.Length; i++)
			{
				Entry entry = lookups[i];
				while (entry != null)
				{
					Entry next = entry.Next;
					// Each entry is rehashed from its stored HashCode without recomputing it; this
					// reverses the order within each chain.
					int index = entry.HashCode & newMask;
					entry.Next = newLookups[index];
					newLookups[index] = entry;
					entry = next;
				}
			}
			lookups = newLookups;
			fields.Start = newMask;
		}

		static StringNameTable()
		{
			DataAccess.QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// A singly linked node in a bucket chain holding the interned string and its full hash.
		/// </summary>
		internal sealed class Entry
		{
			public System.String Key;
			public int HashCode;
			public Entry Next;
			public Entry(System.String key, int hashCode, Entry next)
			{
				Key = key;
				HashCode = hashCode;
				this.Next = next;
			}
			static Entry()
			{
				DataAccess.QueryNormalizer2.RegisterResourceResolver();
			}
		}
	}
}
