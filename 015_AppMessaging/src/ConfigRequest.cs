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

        public bool Xz(string settingName)
        {
            return string.Equals(this.name, settingName, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsNamed(string settingName)
        {
            return Xz(settingName);
        }

        public bool IsName(string settingName)
        {
            return Xz(settingName);
        }

        public bool NameIs(string settingName)
        {
            return Xz(settingName);
        }

        public bool IsProperty(string settingName)
        {
            return Xz(settingName);
        }

        public bool Matches(string settingName)
        {
            return Xz(settingName);
        }

        /// <summary>The index given in brackets after the name, 0 when there is none.</summary>
        public int j()
        {
            return this.index;
        }

        public int GetIndex()
        {
            return this.index;
        }

        // ---- read or write ----

        /// <summary>Whether the request reads the setting (no value was given).</summary>
        public bool N()
        {
            return this.value == null;
        }

        public bool IsQuery()
        {
            return N();
        }

        public bool IsGet()
        {
            return N();
        }

        public bool IsGetter()
        {
            return N();
        }

        public bool IsRead()
        {
            return N();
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

        public string O()
        {
            return this.value;
        }

        public string s()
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
        public bool y()
        {
            string text = (this.value ?? "").Trim();
            long number;
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                return number != 0;
            }
            return text.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public bool GetBool()
        {
            return y();
        }

        public bool GetBoolValue()
        {
            return y();
        }

        public bool GetBooleanValue()
        {
            return y();
        }

        public int t()
        {
            return int.Parse((this.value ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public int GetInt()
        {
            return t();
        }

        public int GetIntValue()
        {
            return t();
        }

        public long L()
        {
            return long.Parse((this.value ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public long GetLong()
        {
            return L();
        }

        public long GetLongValue()
        {
            return L();
        }

        public override string ToString()
        {
            return this.value == null ? this.name : this.name + "=" + this.value;
        }
    }
}
