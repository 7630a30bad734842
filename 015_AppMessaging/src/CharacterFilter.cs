/*
 * Parses a small bracket-and-brace pattern into character ranges and a maximum length, then
 * rewrites strings so that only accepted characters remain. The constructor fills the included and
 * excluded range lists and the length bounds. Filter walks the input once and asks Accepts about
 * each character, substituting '_' for rejected characters only when the pattern itself accepts
 * '_'. CharRange holds either one character or an inclusive span.
 */
using System;
using System.Text;
namespace App.Messaging
{
  sealed partial class CharacterFilter
  {
    private int minLength;
    private int maxLength;
    /// <summary>
    /// Both lists stay null until the pattern adds a range; a null included list means every
    /// character that is not excluded is accepted.
    /// </summary>
    private ItemList<CharRange> includedRanges;
    private ItemList<CharRange> excludedRanges;
    
    /**
     * 
     * [0-9]{3}
     * [^abcdefghijklmnopqrstuvwxyz]{3}
     * [a-h'j'l-q's-z]{6}
     * [^]
     *  
     * @param format
     */
    public CharacterFilter(string format)
    {
      int i;
      char c;
      this.minLength = -1;
      this.maxLength = -1;
      for (i = 0; i < format.Length; i++)
      {
        c = format[i];
        if ('[' == c)
        {
          // A '[' must be followed by at least one character; a leading '^' marks every range in
          // this bracket as excluded.
          i++;
          c = format[i];
          bool flag1 = false;
          if (c == '^')
          {
            flag1 = true;
            i++;
          }
          CharRange localRange = null;
          bool flag2 = false;
          // Each plain character opens a new single-character range, and a character after '-'
          // closes the open range as its end, so "a-hx" gives the ranges a..h and x.
          for (;i < format.Length; i++)
          {
            c = format[i];
            if (c == ']') {
              break;
            }
            if (c == '-')
            {
              flag2 = true;
            }
            else
            {
              if (flag2)
              {
                if (localRange != null)
                {
                  localRange.end = c;
                  localRange = null;
                }
              }
              else
              {
                localRange = AddRange(flag1);
                localRange.start = c;
              }
              flag2 = false;
            }
          }
        }
        else if (c == '{')
        {
          // A brace without a closing '}' is ignored; "{3}" sets both bounds to 3, and "{2,5}"
          // sets them to 2 and 5.
          int j = format.IndexOf('}', i + 1);
          if (j > i)
          {
            string[] parCount = StringUtil.Split(format.Substring(i + 1, j - i - 1), false, ',');
            if (parCount.Length == 1)
            {
              if (!StringUtil.IsNullOrEmpty(parCount[0]))
              {
                minLength = StringUtil.ToInt32(parCount[0], -1);
                maxLength = minLength;
              }
            }
            else if (parCount.Length == 2)
            {
              if (!StringUtil.IsNullOrEmpty(parCount[0])) {
                minLength = StringUtil.ToInt32(parCount[0], -1);
              }
              if (!StringUtil.IsNullOrEmpty(parCount[1])) {
                maxLength = StringUtil.ToInt32(parCount[1], -1);
              }
            }
          }
        }
      }
    }
    
    /**
     * 
     * @param value
     * @return the new value
     */
    public String Filter(String value)
    {
      StringBuilder localStringBuilder = new StringBuilder();
      char c = '\0';
      // Rejected characters are replaced by '_' only if '_' itself passes the filter, otherwise
      // they are dropped. With "[a-z_]{4}", "A-bcd" becomes "__bc"; with "[a-z]{3}" it becomes
      // "bcd".
      if (Accepts('_')) {
        c = '_';
      }
      int k = value.Length;
      int m = 0;
      while (m < k)
      {
        char c2 = value[m];
        if (Accepts(c2)) {
          localStringBuilder.Append(c2);
        } else if (c != '\0') {
          localStringBuilder.Append(c);
        }
        // The check comes after appending, so output stops as soon as it reaches maxLength; -1
        // means no limit.
        if (maxLength >= 0 && localStringBuilder.Length >= maxLength) {
          break;
        }
        m++;
      }
      return localStringBuilder.ToString();
    }
    
    /**
     * 
     * @param c
     * @return true if the character exists in the filter
     */
    private bool Accepts(char c)
    {
      // Exclusions are checked first and win over inclusions: with "[a-z][^x]", 'x' is rejected
      // and 'y' is accepted.
      bool flag;
      if (includedRanges != null) {
        flag = false;
      } else {
        flag = true;
      }
      if (excludedRanges != null) {
        using (ItemEnumerator2<CharRange> excluded = excludedRanges.Iterator())
        {
          while (excluded.MoveNext())
          {
            if (excluded.Current.Matches(c)) {
              return false;
            }
          }
        }
      }
      if (includedRanges != null) {
        using (ItemEnumerator2<CharRange> included = includedRanges.Iterator())
        {
          while (included.MoveNext())
          {
            if (included.Current.Matches(c)) {
              return true;
            }
          }
        }
      }
      return flag;
    }
    
    /**
     * 
     * @param excluded
     * @return the range object
     */
    private CharRange AddRange(bool excluded)
    {
      CharRange localRange = new CharRange();
      if (excluded)
      {
        if (excludedRanges == null) {
          excludedRanges = new ItemList<CharRange>();
        }
        excludedRanges.Add(localRange);
      }
      else
      {
        if (includedRanges == null) {
          includedRanges = new ItemList<CharRange>();
        }
        includedRanges.Add(localRange);
      }
      return localRange;
    }
    
    internal sealed class CharRange
    {
      public char start;
      public char end;
      
      public CharRange() 
      {
        this.start = '\0';
        this.end = '\0';
      }
      
      /**
       * 
       * @param c
       * @return true if the character in the range
       */
      public bool Matches(char c)
      {
        // An end of '\0' marks a range never closed by '-', so it matches its start character
        // only.
        if (end == '\0') {
          return c == this.start;
        }
        return (c >= this.start) && (c <= this.end);
      }
    }
  }
}
