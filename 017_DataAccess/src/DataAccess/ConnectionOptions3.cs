using System;
using System.Linq;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    internal sealed class ConnectionOptions3 : AbstractMessage
    {
        private string serverAddress;
        private string databaseName;
        private string userName;
        private bool enabled;
        private SftpHelper.ErrorDetail detail;

        public static ConnectionOptions3 Parse(string text)
        {
            JavaVector vector = ConfigEntry.SplitPairs(text);
            if (vector.Size() > 0)
            {
                // Only the first pair supplies the primary value (its key) and the user name slot
                // (its value); later pairs are read only through the named lookups below.
                ConfigEntry entry = (ConfigEntry)vector.ElementAt(0);
                string arg = entry.GetKey();
                string str2 = entry.GetValue();
                // Constructor slots by position: IntegratedSecurity fills the secondary value,
                // User fills the server address field and Password fills the database name field.
                // MARS counts as set when the key is present at all, whatever its value. Parsed
                // options always start disabled.
                return new ConnectionOptions3(arg, (string)str2, (string)ConfigEntry.LookupValue(vector, "IntegratedSecurity"), (string)ConfigEntry.LookupValue(vector, "User"), (string)ConfigEntry.LookupValue(vector, "Password"), ConfigEntry.ContainsKey(vector, "MARS"), false);
            }
            // Null when the text holds no pairs, so callers must check before use.
            return null;
        }

        /// <summary>
        /// Defaults use the local address and 1433 as the user name slot, empty credentials, the
        /// flag off, and the object enabled.
        /// </summary>
        public ConnectionOptions3() : this("127.0.0.1", "1433", "", "", "", false, true)
        {
        }

        public ConnectionOptions3(string primaryValue, string userNameValue, string secondaryValue, string serverAddressValue, string databaseNameValue, bool settingFlag, bool enabledValue)
        {
            this.detail.primaryValue = primaryValue;
            this.userName = userNameValue;
            this.detail.name = secondaryValue;
            this.serverAddress = serverAddressValue;
            this.databaseName = databaseNameValue;
            this.detail.IsEmpty = settingFlag;
            this.enabled = enabledValue;
        }

        static ConnectionOptions3()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public string GetPrimaryValue()
        {
            return (this.detail.primaryValue as string);
        }

        public string GetUserName()
        {
            return (this.userName as string);
        }

        public string GetSecondaryValue()
        {
            return (this.detail.name as string);
        }

        public string GetServerAddress()
        {
            return (this.serverAddress as string);
        }

        public string GetDatabaseName()
        {
            return (this.databaseName as string);
        }

        public bool GetSettingFlag()
        {
            return this.detail.IsEmpty;
        }

        public bool IsEnabled()
        {
            return this.enabled;
        }

        public override bool Equals(object obj)
        {
            ConnectionOptions3 local;
            // A plain string compares against the primary value alone, so an options object can be
            // matched directly to a name.
            if ((obj is string))
            {
                return CbcCipher.ObjectsEqual<object, object>(this.detail.primaryValue, obj, 0x1ca, 0x1e0);
            }
            if ((obj is ConnectionOptions3))
            {
                local = (ConnectionOptions3)obj;
                // Only the primary value, server address and database name take part; the user
                // name, secondary value and both flags are ignored, so options differing only
                // there compare equal.
                return (SmpSessionTable.KeysEqual<string, string>(this.detail.primaryValue, local.detail.primaryValue, '\u01EB', '\u0185') && (SmpSessionTable.KeysEqual<string, string>(this.serverAddress, local.serverAddress, '\u019D', '\u01F3') && SmpSessionTable.KeysEqual<string, string>(this.databaseName, local.databaseName, '\u02C0', '\u02AE')));
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // Example: primary "db1" with user name slot "1433" prints "db1,1433".
            return ((this.detail.primaryValue + "," + this.userName));
        }

        public override object Clone()
        {
            return base.MemberwiseClone();
        }
    }

    internal sealed class ConnectionInfo4
    {
        private string credentialName;

        private FeedSession.StringHolder credentialValue;

        public ConnectionInfo4(string domain, string user)
        {
            this.credentialValue = new FeedSession.StringHolder();
            this.credentialValue.Text = domain;
            this.credentialName = user;
        }

        static ConnectionInfo4()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public string GetCredentialValue()
        {
            object obj2 = this.credentialValue.Text;

            return (string)obj2 as string;
        }

        public string GetCredentialName()
        {
            return (this.credentialName);
        }
    }
}
