/*
 * Holds one INI section as an ordered list of entries (key/value lines, comment lines and blank
 * lines) plus a map from lower-cased key to list position, so that comments and layout survive a
 * round trip. ParseLine builds the list one line at a time. GetValue, ContainsKey and SetValue
 * look keys up case-insensitively through the map, and ToIniString writes the section back out.
 * Any operation that moves entries must keep the map's positions in step with the list.
 */
using System;
using System.Collections.Generic;

using nsoftware.IPWorks;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
  sealed class IniSection
  {
    private String name = null;
    private JavaVector<IniEntry> entries;
    /// <summary>
    /// Its Entries map holds each key lower-cased, with the list position of that key's entry;
    /// blank and comment entries are never put in it.
    /// </summary>
    private DefaultEIPPortEvents.PortEventState indexState;

    /// <summary>
    /// Runs once, before the first section is created or used.
    /// </summary>
    static IniSection()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }

    public IniSection(string sectionName)
    {
      name = null;
      indexState.Entries = new JavaHashtable<String, int /* JavaInteger */>();
      entries = new JavaVector<IniEntry>();

      name = sectionName;
    }

    public String GetName()
    {
      return this.name;
    }

    /// <summary>
    /// Returns the keys, not the values, of key/value entries in list order. A null or empty
    /// pattern, or the one fixed pattern checked below, keeps every key; otherwise matching ignores
    /// case.
    /// </summary>
    public JavaVector<String> FindValues(String pattern)
    {
      bool flag;
      IniEntry entry;

      JavaVector<String> vector = new JavaVector<String>();
      for (int i = 0; i < this.entries.Size(); i++)
      {
        entry = this.entries.Get(i);
        flag = entry.Kind != 0;
        if (flag)
        {
          continue;
        }

        if (!Utilities.IsNullOrEmpty(pattern) && !pattern.Equals(ResponseParser.DecodeStringFromTable(7, 851956687, 'a')))
        {
          flag = !StringMatcher.Match(entry.Key.ToLower(), pattern.ToLower());
          if (flag)
          {
            continue;
          }
        }
        vector.Add(entry.Key);
      }
      return vector;
    }

    public bool ContainsKey(String key)
    {
      bool result = false;

      if (key == null)
      {
        // A null key is looked up as "USER" instead of throwing.
        key = "USER";
      }
      result = indexState.Entries.ContainsKey(key.ToLower());

      return result;
    }

    public String GetValue(String key)
    {
      String result;

      if (key == null)
      {
        // A null key is read as "DSN"; an absent key gives null.
        key = "DSN";
      }
      key = key.ToLower();
      bool flag = indexState.Entries.ContainsKey(key);
      if (flag)
      {
        result = entries.Get(indexState.Entries.Get(key)).Value;
      }
      else
      {
        result = null;
      }

      return result;
    }

    public void SetValue(String key, String value)
    {
      String keyFor;
      IniEntry property;
      int index;
      bool flag;

      if (key == null)
      {
        key = ResponseParser.DecodeStringAlternate(8, 333513050, 'Û');
      }
      keyFor = key.ToLower();

      property = null;
      flag = indexState.Entries.ContainsKey(keyFor);
      if (flag)
      {
        index = indexState.Entries.Get(keyFor);
        flag = value != null;
        if (flag)
        {
          // replace value of existing property
          property = entries.Get(index);
          property.Value = value;
        }
        else
        {
          // remove existing property
          entries.RemoveIndex(index);

          // After RemoveIndex every later entry moves down one place, so each stored index
          // above the removed one is lowered by one to keep the map pointing at the same entries.
          indexState.Entries.Remove(keyFor);

          // update indexes in indexmap
          for (JavaEnumeration en = (JavaEnumeration)Utilities.TKeys<String, int>(indexState.Entries); en.HasMoreElements();)
          {
            String sKey = (String)(en.NextElement());
            int n = indexState.Entries.Get(sKey);
            if (n > index)
            {
              indexState.Entries.Put(sKey, (n - 1));
            }
          }
        }
      }
      else
      {
        // A null value for an absent key changes nothing.
        flag = value != null;
        if (flag)
        {
          // create and add new property
          IniEntry newProperty = new IniEntry();
          newProperty.Kind = 0;
          newProperty.Key = key;
          newProperty.Value = value;

          // insert before trailing blank lines
          index = (this.entries.Size() - 1);
          while (index >= 0)
          {
            bool flag2 = (entries.Get(index).Kind == 2);
            if (!flag2)
            {
              break;
            }
            index--;
          }

          // register position in indexmap
          indexState.Entries.Put(keyFor, (index + 1));

          entries.InsertElementAt(newProperty, index + 1);
        }
      }
    }

    public void AddComment(String comment)
    {
      if (comment != null)
      {
        // A null comment stays null and is written as an empty line.
        comment = "#" + comment;
      }
      IniEntry entry = new IniEntry();
      entry.Kind = 1;
      entry.Value = comment;
      entries.Add(entry);
    }

    public String ToIniString()
    {
      IniEntry entry = null;

      ByteBuffer buffer = new ByteBuffer();
      bool flag = Utilities.IsNullOrEmpty(this.name);
      if (!flag)
      {
        buffer.Append('[').Append(this.name).Append(']');
        buffer.Append(Utilities.SYS_LINESEPARATOR);
      }
      for (int i = 0; i < this.entries.Size(); i++)
      {
        entry = this.entries.Get(i);
        if (entry.Kind == 0)
        {
          buffer.Append(IniFile.IniEscape(entry.Key));

          flag = entry.Value == null;
          if (!flag)
          {
            // property
            buffer.Append('=');
            buffer.Append(ReturnValueCommand.DecodeTableEntry(1079453775, 1, 8, 13L)).Append(IniFile.IniEscape(entry.Value));
          }
        }
        else if (!string.IsNullOrEmpty(entry.Value))
        {
          // comment
          buffer.Append(entry.Value);
        }

        buffer.Append(Utilities.SYS_LINESEPARATOR);
      }
      // After a non-blank last entry one extra line break is added, so the next section starts
      // after a blank line; an empty section gets none.
      if (entry != null && entry.Kind != 2)
      {
        buffer.Append(Utilities.SYS_LINESEPARATOR);
      }
      return buffer.ToString();
    }

    public void ParseLine(String line)
    {
      line = Utilities.GetTrimmedInput(line);

      IniEntry info = new IniEntry();

      bool flag = Utilities.IsNullOrEmpty(line);
      if (flag)
      {
        info.Kind = 2;
        info.Value = line;
        entries.Add(info);
        return;
      }

      // Lines starting with '[' are kept as comments, so a header line fed here is preserved
      // verbatim rather than parsed as a key.
      flag = App.Messaging.StringUtil.StartsWith(line, "#", true) || App.Messaging.StringUtil.StartsWith(line, "[", true);
      if (flag)
      {
        info.Kind = 1;
        info.Value = line;
        entries.Add(info);
        return;
      }

      info.Kind = 0;
      bool quoted = line.StartsWith(StringResolver.DecodeString(2L, null, 994163255, 1), StringComparison.Ordinal)
        || line.StartsWith(StringResolver.DecodeString(11L, null, 994161535, 7), StringComparison.Ordinal);
      // quote is only used when quoted is true; quoting ends at the next unescaped copy of the
      // first character.
      char quote = line[0];

      int i = quoted ? 1 : 0;
      for (; i < line.Length; i++)
      {
        char c = line[i];
        // A backslash skips the next character, so an escaped '=' or ':' stays in the key; a
        // trailing backslash is kept as is.
        if (c == '\\' && i < line.Length - 1)
        {
          // skip the escaped character
          i++;
          continue;
        }

        if (quoted)
        {
          if (c == quote)
          {
            quoted = false;
          }
          continue;
        }

        if (c == '=' || c == ':')
        {
          break;
        }
      }

      // i is now the separator position or the line length. For example, "a\=b = c" stops at 5,
      // giving key "a\=b" before unescaping and value "c".
      info.Key = IniFile.IniUnescape(Utilities.GetTrimmedInput(Converter.GetSubstring(line, 0, i)));

      // Without a separator Value stays null, and ToIniString writes the key alone.
      flag = i >= line.Length;
      if (!flag)
      {
        info.Value = IniFile.IniUnescape(Utilities.GetTrimmedInput(Converter.GetSubstring(line, i + 1)));
      }

      // The position is taken before Add. A repeated key overwrites its map entry, so lookups see
      // its last occurrence while both lines stay in the list.
      indexState.Entries.Put(info.Key.ToLower(), entries.Size());
      entries.Add(info);
    }
  }

  /// <summary>
  /// Kind 0 is a key/value line, 1 is a comment or header text kept verbatim in Value, and 2 is a
  /// blank line.
  /// </summary>
  sealed class IniEntry
  {
    public int Kind = 0;
    public string Value = null;
    public string Key = null;
  }
}
