/*
 * Looks up, filters and copies the cache entries held in the shared Entries list and the
 * ProviderTable dictionary. LoadEntries starts from all of Entries. It can narrow that to the
 * entries named in a string, drop text-type entries, remove entries whose Descriptor.count is out
 * of range, and return their handles. FindMatch walks a caller's id array through ProviderTable
 * and returns the first stored entry that passes its name, type and certificate checks. FindByKey
 * instead returns a new entry built by Clone.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace DataAccess
{
    internal sealed partial class CacheEntry
    {
        public Boolean IsNumericType()
        {
            // The numeric and text checks look only at Descriptor.keySize, and the value 6 counts
            // as both numeric and text.
            return this.Descriptor.keySize == 3 || this.Descriptor.keySize == 5 || this.Descriptor.keySize == 6;
        }

        public Boolean IsTextType()
        {
            return this.Descriptor.keySize == 2 || this.Descriptor.keySize == 8 || this.Descriptor.keySize == 6 || this.Descriptor.keySize == 10;
        }

        public Boolean MatchesName(string name)
        {
            // The match is true when IndexOfSequence reports a non-negative position in name for a
            // value derived from Descriptor.password.
            return IndexEncoder.IndexOfSequence<string, string>(name, MelmeTro.core.InfoConsts.ToUpperText<string>(this.Descriptor.password, 74, 's'), 1014, 1001) >= 0;
        }

        public Int32 ShouldHandleMessage(Int32 version)
        {
            // Version 771 is accepted before the CryptoKeyStore check. Any other version is masked
            // to its low 16 bits for IsSupportedVersion, and unsupported versions yield 0 instead
            // of Mode.
            if (version == 771)
            {
                return Mode;
            }
            if (CryptoKeyStore.IsSupportedVersion((short)(version & 65535)))
            {
                return Mode;
            }
            return 0;
        }

        public Int32 GetSize()
        {
            return this.Descriptor.feedbackSize;
        }

        public static int[] LoadEntries(string names, int maxVersion, bool includeText, int mode)
        {
            MelmeTro.core.j2cs.JavaVector list = new MelmeTro.core.j2cs.JavaVector();
            // The starting list holds every registered entry in Entries order.
            for (int i = 0; i < Entries.Size(); i++)
            {
                MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(list, Entries.Get(i), 352, 337);
            }

            // When names lacks the marker sequence, the full list is replaced by the entries named
            // in names, in listed order. Unknown names are skipped, and a name listed twice adds
            // its entry twice.
            if (IndexEncoder.IndexOfSequence<string, string>(names, ResponseParser.DecodeStringFromTable(7, 851956687, '\u0095'), 986, 965) == -1)
            {
                string[] parts = (string[])ByteConverter.SplitText(names, ReturnValueCommand.DecodeTableEntry(1079453873, 21, 0, 6L), true);
                list = new MelmeTro.core.j2cs.JavaVector();
                for (int i = 0; i < parts.Length; i++)
                {
                    CacheEntry entry = FindByName(parts[i]);
                    if (entry != null)
                    {
                        MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(list, entry, 517, 564);
                    }
                }
            }

            // Text-type entries are dropped by rebuilding into a new vector, not by removing in
            // place.
            if (!includeText)
            {
                MelmeTro.core.j2cs.JavaVector source = list;
                list = new MelmeTro.core.j2cs.JavaVector();
                for (int i = 0; i < source.Size(); i++)
                {
                    CacheEntry entry = (CacheEntry)source.Get(i);
                    if (!entry.IsTextType())
                    {
                        MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(list, entry, 360, 345);
                    }
                }
            }

            // Walking backwards keeps unvisited indexes valid as RemoveIndex shifts the tail. With
            // maxVersion 771, an entry with count 772 is removed. With mode 12288, an entry with
            // count 771 is also removed, so only counts from 772 up to maxVersion remain.
            for (int i = list.Size() - 1; i >= 0; i--)
            {
                CacheEntry entry = (CacheEntry)list.Get(i);
                if (entry.Descriptor.count > maxVersion)
                {
                    list.RemoveIndex(i);
                }
                else if (mode == 12288 && entry.Descriptor.count < 772)
                {
                    list.RemoveIndex(i);
                }
            }

            // Only each surviving entry's Handle is returned, and the array is empty when nothing
            // survives.
            int[] handles = new int[list.Size()];
            for (int i = 0; i < handles.Length; i++)
            {
                handles[i] = ((CacheEntry)list.Get(i)).Handle;
            }
            return handles;
        }

        public static CacheEntry FindByKey(Int32 key)
        {
            // A missing key returns null. Otherwise callers get a new entry built by Clone, not
            // the instance stored in ProviderTable.
            CacheEntry entry = (CacheEntry)NetworkHelper.GetValue((IDictionary)ProviderTable, key);
            if (entry == null)
            {
                return null;
            }
            return entry.Clone();
        }

        public static CacheEntry FindMatch(int[] ids, Certificate certificate, String filter, Boolean checkAead, bool includeText, bool allowLatest)
        {
            // When filter contains the marker sequence, the name check is skipped for every entry.
            bool matchAll = IndexEncoder.IndexOfSequence<string, string>(filter, ResponseParser.DecodeStringFromTable(3, 851956683, 'm'), 874, 885) >= 0;
            MelmeTro.core.j2cs.JavaVector matches = new MelmeTro.core.j2cs.JavaVector();
            for (int i = 0; i < ids.Length; i++)
            {
                // Ids absent from ProviderTable are skipped, and matches keep the order of ids.
                CacheEntry entry = (CacheEntry)NetworkHelper.GetValue((IDictionary)ProviderTable, ids[i]);
                if (entry == null)
                {
                    continue;
                }
                if (!includeText && entry.IsTextType())
                {
                    continue;
                }
                if (!matchAll && !entry.MatchesName(filter))
                {
                    continue;
                }
                // With no certificate, or an AEAD-mode entry while checkAead is false, the entry
                // is accepted without key-type checks.
                if ((entry.IsAeadMode() && !checkAead) || certificate == null)
                {
                    MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(matches, entry, 196, 245);
                    continue;
                }
                // When allowLatest is set, an entry with count 772 is accepted before the
                // certificate key-type checks.
                if (allowLatest && entry.Descriptor.count == 772)
                {
                    MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(matches, entry, 414, 431);
                    continue;
                }
                // Key type 1 requires IsValidKeySize and key type 2 requires IsNumericType. Any
                // other key type rejects the entry.
                if (certificate.GetKeyType() == 1 && entry.IsValidKeySize())
                {
                    MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(matches, entry, 930, 915);
                }
                else if (certificate.GetKeyType() == 2 && entry.IsNumericType())
                {
                    MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(matches, entry, 827, 778);
                }
            }
            // Only the first match, in ids order, is returned, and null is returned when none
            // passed.
            if (matches.Size() <= 0)
            {
                return null;
            }
            return (CacheEntry)matches.Get(0);
        }

        public override String ToString()
        {
            object text = EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(this.Descriptor.password, MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'J', 278943619), ByteConverter.FormatLongWithFlag(Handle, 2, false), MelmeTro.core.ConnectionOption.DecodeString(1, 1116023037, 7), 'ņ', 'Ś');
            // If Concat4 yields something other than a string, the as cast turns it into null.
            return text as string;
        }

        public CacheEntry Clone()
        {
            // The constructor receives Descriptor.offset times 8, so a stored offset of 16 is
            // passed as 128.
            CacheEntry entry = new CacheEntry(this.Descriptor.password, Handle, this.Descriptor.keySize, this.Descriptor.blockSize, AlgorithmName, this.Descriptor.offset * 8, Mode, this.Descriptor.feedbackSize, false);
            entry.InitializeAlgorithm();
            return entry;
        }

        public KeyedHashAlgorithmBase CreateHashAlgorithm()
        {
            // Descriptor.blockSize selects the variant, and values outside 1 to 4 yield null.
            KeyedHashAlgorithm keyedHashAlgorithm = CreateAlgorithm(this.Descriptor.blockSize);
            return (KeyedHashAlgorithmBase)keyedHashAlgorithm;
        }

        private static KeyedHashAlgorithmBase CreateAlgorithm(Int32 kind)
        {
            switch (kind)
            {
                case 1:
                    return new KeyedHashVariantA();
                case 2:
                    return new KeyedHashVariantC();
                case 3:
                    return new KeyedHashVariantE();
                case 4:
                    return new KeyedHashVariantF();
                default:
                    return null;
            }
        }

        private static CacheEntry FindByName(string name)
        {
            // This is a linear scan in Entries order: the first entry whose password KeysEqual
            // accepts against name is returned, or null if none matches.
            for (Int32 i = 0; i < Entries.Size(); i++)
            {
                CacheEntry entry = (CacheEntry)Entries.Get(i);
                if (SmpSessionTable.KeysEqual<string, string>(name, entry.Descriptor.password, 'u', '\u001B'))
                {
                    return entry;
                }
            }
            return null;
        }
    }
}
