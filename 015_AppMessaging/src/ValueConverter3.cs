/*
 * Parses text settings into int, long, bool and a date string, trimming input and turning a parse
 * failure into MirorelException with code "mirorel:StrFormat".
 */
namespace App.Messaging { 
using System;
using SystemDateTime = System.DateTime;

internal class ValueConverter3 {

    /// <summary>
    /// Null yields 0 and surrounding whitespace is ignored. Bad format or overflow becomes
    /// MirorelException "mirorel:StrFormat". Parsing uses the current culture.
    /// </summary>
    public static int ParseInt(string i) {
        if (i == null) {
            return 0;
        }
        try {
            return int.Parse(i.Trim());
        }
        catch (Exception) {
            throw new MirorelException("mirorel:StrFormat", "Error parsing integer value [" + i + "]");
        }
    }


    /// <summary>
    /// Same rules as ParseInt over the long range: null gives 0 and " 12 " gives 12.
    /// </summary>
    public static long ParseLong(string i) {
        if (i == null) {
            return 0;
        }
        try {
            return long.Parse(i.Trim());
        }
        catch (Exception) {
            throw new MirorelException("mirorel:StrFormat", "Error parsing long value [" + i + "]");
        }
    }

    /// <summary>
    /// Accepts "1", "yes" and "true" or "0", "no" and "false" in any letter case after trimming.
    /// Null is false, and anything else, such as "y", throws.
    /// </summary>
    public static bool ParseBool(string parm) {
        if (parm == null) {
            return false;
        }
        parm = parm.Trim();
        if (parm.Equals("1") || parm.ToLower().Equals("yes") || parm.ToLower().Equals("true")) {
            return true;
        }
        else if (parm.Equals("0") || parm.ToLower().Equals("no") || parm.ToLower().Equals("false")) {
            return false;
        }
        throw new MirorelException("mirorel:StrFormat", "Error parsing boolean value [" + parm + "]");
    }


    /// <summary>
    /// Null becomes "", which fails to parse and throws with "[]" in the message. A parsed value is
    /// written with the "r" RFC 1123 pattern, as is, without converting its time zone.
    /// </summary>
    public static string ParseDate(string i) {
        if (i == null) {
            i = "";
        }
        try {
            SystemDateTime dt = SystemDateTime.Parse(i);
            return dt.ToString("r");
        }
        catch (Exception) {
            throw new MirorelException("mirorel:StrFormat", "Error parsing date value [" + i + "]");
        }
    }
}

}
