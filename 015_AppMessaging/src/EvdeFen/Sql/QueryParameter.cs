/*
 * Holds a named SQL query parameter (name, integer data type code, direction and value) and turns
 * that value into text. GetValueAsString returns null and strings unchanged. Any other value goes
 * to ConvertToString with the first preferred date format, or the default when none is set.
 * ConvertToString picks a rendering by runtime type and sends byte arrays to BytesToHex.
 */
using System;
using System.Globalization;

namespace EvdeFen.Sql
{
  public class QueryParameter
  {
    private const string DEFAULT_DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";

    /// <summary>
    /// Direction codes kept in _direction; both shorter constructors pass DIR_IN.
    /// </summary>
    public const int DIR_IN = 0;
    public const int DIR_OUT = 1;
    public const int DIR_INOUT = 2;

    private string _name;
    private int _dataType;
    private int _direction;
    private object _value;
    private string[] _preferredDateFormats;

    /// <summary>
    /// Lowercase hex digits indexed by nibble value, read by BytesToHex.
    /// </summary>
    private static char[] HEX_CODE = {'0', '1', '2', '3', '4', '5', '6', '7','8', '9', 'a', 'b', 'c', 'd', 'e', 'f'};

    public QueryParameter(string name, object value)
        : this(name, 16, DIR_IN, value)
    {
    }

    public QueryParameter(string name, int dataType, object value)
        : this(name, dataType, DIR_IN, value)
    {
    }

    public QueryParameter(string name, int dataType, int direction, object value)
    {
      _name = name;
      _dataType = dataType;
      _direction = direction;
      _value = value;
    }

    public string GetName()
    {
      return _name;
    }

    public void SetName(string val)
    {
      _name = val;
    }

    public int GetDataType()
    {
      return _dataType;
    }

    public void SetDataType(int val)
    {
      _dataType = val;
    }

    public int GetDirection()
    {
      return _direction;
    }

    public Object GetOriginalValue()
    {
      return _value;
    }

    public void SetValue(Object value)
    {
      _value = value;
    }

    public void SetDirection(int direction)
    {
      _direction = direction;
    }

    public void SetPreferredDateFormats(string[] val)
    {
      _preferredDateFormats = val;
    }

    public string GetValueAsString()
    {
      return GetValueAsString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Only the first preferred date format is used; a null or empty array falls back to
    /// DEFAULT_DATE_FORMAT.
    /// </summary>
    public string GetValueAsString(CultureInfo culture)
    {
      if (_value == null)
      {
        return null;
      }
      else if (_value is string)
      {
        return (string)_value;
      }

      return ConvertToString(_value, culture,
              (_preferredDateFormats != null && _preferredDateFormats.Length > 0) ?
              _preferredDateFormats[0] : DEFAULT_DATE_FORMAT);
    }

    public object Clone()
    {
      return new QueryParameter(_name, _dataType, _direction, _value);
    }

    internal static String ConvertToString(Object obj, CultureInfo culture,
      String dateFormats)
    {
      // A null object gives an empty string here, while GetValueAsString returns null for it.
      if (obj == null)
      {
        return "";
      }
      else if (obj is App.Messaging.DateValue)
      {
        // Date types are tested before IFormattable because DateTime also implements IFormattable
        // and would then be written without the date format.
        return ((App.Messaging.DateValue)obj).Format(dateFormats);
      }
      else if (obj is DateTime)
      {
        return ((DateTime)obj).ToString(dateFormats, culture);
      }
      else if (obj is IFormattable)
      {
        // A null format asks for the general format, written with the given culture's separators.
        return ((IFormattable)obj).ToString(null, culture);
      }
      else if (obj is byte[])
      {
        byte[] data = (byte[])obj;
        return BytesToHex(data);
      }

      return obj.ToString();
    }

    private static String BytesToHex(byte[] data)
    {
      if (data == null)
        return "";

      App.Messaging.TextBuilder hexBuffer = new App.Messaging.TextBuilder();

      // Each byte becomes two digits, high nibble first: 0x1F gives '1' from (0x10 >> 4) and 'f'
      // from 0x0F, so {0x1F, 0xA0} yields "1fa0", and an empty array yields "".
      for (int i = 0; i < data.Length; i++)
      {
        hexBuffer.Append(HEX_CODE[((data[i] & 0xF0) >> 4)]);
        hexBuffer.Append(HEX_CODE[(data[i] & 0x0F)]);
      }

      return hexBuffer.ToString();
    }
  }
}
