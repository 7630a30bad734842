using System;
using System.Globalization;

namespace App.Messaging
{
    /// <summary>
    /// One configuration request of a component, written "Name=Value" to set a setting or "Name"
    /// to read it. The name may carry an index, as in "Name[2]=Value". Names compare without case.
    /// </summary>
    internal class ConfigRequest
    {
        private readonly string name;
        private readonly int index;
        private readonly string value;

        public ConfigRequest(string request)
        {
            request = request ?? "";
            int equals = request.IndexOf('=');
            string left = equals < 0 ? request : request.Substring(0, equals);
            this.value = equals < 0 ? null : request.Substring(equals + 1);
            left = left.Trim();
            int open = left.IndexOf('[');
            int close = left.LastIndexOf(']');
            if (open > 0 && close > open)
            {
                int.TryParse(left.Substring(open + 1, close - open - 1).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out this.index);
                left = left.Substring(0, open).Trim();
            }
            this.name = left;
        }

        // ---- the name ----

        public bool IsNamed(string settingName)
        {
            return string.Equals(this.name, settingName, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsName(string settingName)
        {
            return IsNamed(settingName);
        }

        public bool NameIs(string settingName)
        {
            return IsNamed(settingName);
        }

        public bool IsProperty(string settingName)
        {
            return IsNamed(settingName);
        }

        public bool Matches(string settingName)
        {
            return IsNamed(settingName);
        }

        /// <summary>The index given in brackets after the name, 0 when there is none.</summary>
        public int GetIndex()
        {
            return this.index;
        }

        // ---- read or write ----

        /// <summary>Whether the request reads the setting (no value was given).</summary>
        public bool IsRead()
        {
            return this.value == null;
        }

        public bool IsQuery()
        {
            return IsRead();
        }

        public bool IsGet()
        {
            return IsRead();
        }

        public bool IsGetter()
        {
            return IsRead();
        }

        // ---- the value ----

        public string GetRawValue()
        {
            return this.value;
        }

        public string GetRawString()
        {
            return this.value;
        }

        public string GetValue()
        {
            return this.value;
        }

        public string GetString()
        {
            return this.value;
        }

        public string GetStringValue()
        {
            return this.value;
        }

        public string GetPathValue()
        {
            return this.value;
        }

        /// <summary>True for "true" or any number other than 0, ignoring case and spaces.</summary>
        public bool GetBool()
        {
            string text = (this.value ?? "").Trim();
            long number;
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                return number != 0;
            }
            return text.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public bool GetBoolValue()
        {
            return GetBool();
        }

        public bool GetBooleanValue()
        {
            return GetBool();
        }

        public int GetInt()
        {
            return int.Parse((this.value ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public int GetIntValue()
        {
            return GetInt();
        }

        public long GetLong()
        {
            return long.Parse((this.value ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public long GetLongValue()
        {
            return GetLong();
        }

        public override string ToString()
        {
            return this.value == null ? this.name : this.name + "=" + this.value;
        }
    }
}
