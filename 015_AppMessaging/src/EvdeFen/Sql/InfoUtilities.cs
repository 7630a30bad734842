/*
 * Helpers for the metadata classes' extra information, a flat string list of alternating name and
 * value entries, so name i sits at index 2i and its value at 2i+1. CreateExtraInfo builds or
 * merges that list from a PropertyMap. GetExtraInfo and ListExtraInfoNames read it through
 * IndexOf, which matches names without regard to case and can retry with an "OTHER:" prefix. Other
 * helpers pack column booleans into bit flags and convert ColumnInfo to MetaInfo.
 */
using System;

namespace EvdeFen.Sql
{
  public class InfoUtilities
  {
    private const string PREFIX_OTHER = "OTHER:";
    private static string[] EMPTY = new string[0];

    public static App.Messaging.ItemList<string> CreateExtraInfo(App.Messaging.ItemList<string> extraInfo,
        App.Messaging.PropertyMap properties)
    {
      // Only a non-null, non-empty list is searched for existing keys; otherwise every property is
      // appended. A null list is replaced by a new one sized for two entries per property, while a
      // non-null list is itself updated and returned.
      bool mergeMode = extraInfo != null && extraInfo.Count() > 0;

      if (properties != null && properties.Count() > 0)
      {
        if (extraInfo == null)
        {
          extraInfo = new App.Messaging.ItemList<string>(properties.Count() * 2);
        }

        App.Messaging.IReadable ienum = properties.Keys();
        while (ienum.HasValue())
        {
          string key = (string)ienum.GetValueObject();
          // Every map value must be a string or null, or the cast throws InvalidCastException.
          string value = (string)properties.Get(key);

          if (mergeMode)
          {
            // No "OTHER:" fallback here, so an existing "OTHER:x" entry does not take a new key x.
            int index = IndexOf(extraInfo, key, false);
            if (index > -1)
            {
              (extraInfo).Set(index + 1, value);
              continue;
            }
          }

          (extraInfo).Add(key);
          (extraInfo).Add(value);
        }
      }

      return extraInfo;
    }

    public static string GetExtraInfo(App.Messaging.ItemList<string> extraInfo, string infoName)
    {
      int idx = IndexOf(extraInfo, infoName, true);
      if (idx > -1)
      {
        return (extraInfo).Get(idx + 1);
      }
      return null;
    }

    public static App.Messaging.ItemList<string> GetExtraInfo(ColumnInfo info)
    {
      if (info == null)
      {
        return null;
      }

      return info.GetExtraInfo();
    }

    public static string[] ListExtraInfoNames(App.Messaging.ItemList<string> extraInfo)
    {
      string[] infoTags = null;

      if (extraInfo != null)
      {
        // Count 6 gives three names, read from indexes 0, 2 and 4.
        infoTags = new string[extraInfo.Count() / 2];

        for (int i = 0; i < extraInfo.Count(); i += 2)
        {
          infoTags[i >> 1] = (extraInfo).Get(i);
        }
      }

      if (infoTags != null)
      {
        return infoTags;
      }

      return EMPTY;
    }

    public static App.Messaging.ItemList<string>
        CloneExtraInfo(ColumnInfo info)
    {
      string[] infoTags = info.ListExtraInfoNames();
      App.Messaging.ItemList<string> infoList = new App.Messaging.ItemList<string>();

      foreach (string nm in infoTags)
      {
        infoList.Add(nm);
        infoList.Add(info.GetExtraInfo(nm));
      }

      return infoList;
    }

    /// <summary>
    /// Bits in order: hidden 1, nullable 2, readonly 4, key 8, auto-increment 16, db-generated 32,
    /// owned-by-DB 64; for example, nullable and key alone give 2 | 8 = 10.
    /// </summary>
    public static byte BuildColumnFlags(bool isDbGenerated, bool isOwnedByDB,
        bool isHidden, bool isNullable, bool isReadonly, bool isKey,
        bool isAutoIncrement)
    {
      byte flags = 0;

      if (isHidden)
        flags |= 1;

      if (isNullable)
        flags |= 2;

      if (isReadonly)
        flags |= 4;

      if (isKey)
        flags |= 8;

      if (isAutoIncrement)
        flags |= 16;

      if (isDbGenerated)
        flags |= 32;

      if (isOwnedByDB)
        flags |= 64;

      return flags;
    }

    public static MetaInfo[] ConvertToMetaInfos(ColumnInfo[] infos)
    {
      if (infos == null)
      {
        return new MetaInfo[0];
      }

      MetaInfo[] convInfos = new MetaInfo[infos.Length];

      for (int i = 0; i < infos.Length; i++)
      {
        convInfos[i] = MetaInfo.CreateFrom(infos[i].GetOrdinal(),
            infos[i].GetTableName(), infos[i].GetTableName(),
            infos[i].GetColumnName(), infos[i].GetColumnName(), infos[i]);
      }

      return convInfos;
    }

    public static MetaInfo ConvertToMetaInfo(ColumnInfo info)
    {
      if (info == null)
      {
        return null;
      }

      return MetaInfo.CreateFrom(info.GetOrdinal(), info.GetTableName(),
          info.GetTableName(), info.GetColumnName(), info.GetColumnName(), info);
    }

    /// <summary>
    /// Returns the index of the name entry, not the value. Example: looking up "Owner" in
    /// ["OTHER:owner", "x"] misses on the first pass, retries with "OTHER:Owner", matches at 0, and
    /// GetExtraInfo then returns the value at 1, "x".
    /// </summary>
    private static int IndexOf(App.Messaging.ItemList<string> extraInfo, string infoName, bool searchInOther)
    {
      if (extraInfo != null && infoName != null)
      {
        int count = extraInfo.Count();

        for (int i = 0; i < count; i += 2)
        {
          string key = (extraInfo).Get(i);
          if (infoName.Equals(key, StringComparison.OrdinalIgnoreCase))
          {
            return i;
          }
        }

        if (searchInOther && !HasPrefix(infoName, PREFIX_OTHER))
        {
          return (IndexOf(extraInfo, PREFIX_OTHER + infoName, false));
        }
      }

      return -1;
    }

    private static bool HasPrefix(string str, string prefix)
    {
      if (str == null || prefix == null)
      {
        return false;
      }

      if (str.Length <= prefix.Length)
      {
        return false;
      }

      if (str.IndexOf(":") == -1)
      {
        return false;
      }

      return (str.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
    }
  }
}
