/*
 * Holds one cached item as five values: identifier, text, an enabled flag, a numeric expiry and
 * data. They are set once by a constructor, read back through getters and copied with a shallow
 * Clone.
 */
namespace App.Messaging
{
    sealed internal class CacheEntry2 : CloneableBase
    {
        protected internal string Identifier;
        protected internal string Text;
        protected internal bool IsEnabled;
        protected internal long Expiry;
        protected internal string Data;

        public CacheEntry2(string identifier, string text, bool isEnabled, long expiry, string data)
        {
            Identifier = identifier;
            Text = text;
            IsEnabled = isEnabled;
            Expiry = expiry;
            Data = data;
        }
        /// Parameter-less constructor
        public CacheEntry2()
        {
            // Fills every string with "" and sets the flag to false and the expiry to 0, so
            // getters on a default instance never return null.
            Identifier = "";
            Text = "";
            IsEnabled = false;
            Expiry = 0;
            Data = "";
        }
        public string GetIdentifier()
        {
            return Identifier;
        }
        public string GetText()
        {
            return Text;
        }
        public bool GetIsEnabled()
        {
            return IsEnabled;
        }
        public long GetExpiry()
        {
            return Expiry;
        }
        public string GetData()
        {
            return Data;
        }

        // Clone into a new copy
        public override object Clone()
        {
            // MemberwiseClone copies the five fields into a new object; strings are immutable, so
            // the copy shares nothing that can change under the original.
            return this.MemberwiseClone();
        }
    }
}
