using System;
using System.Collections;
using System.Data;
using System.Data.Common;

namespace DataAccess
{
    sealed class ConnectionSettings9 : RecordBase
    {

        #region Public members.

        /**
         * \addtogroup EvdeFenQuery
         * @{
         */
        string values;
        string name;
        string type;

        public static ConnectionSettings9 Parse(string str)
        {
            System.Collections.ArrayList S = NameValueEntry.ParseSegments(str);
            if (((ItemList)S).CountItems() > 0)
            {
                int i =0;
                // The first segment supplies both the name (its key) and the type (its value). For
                // "Main=Sql;Value=x" the name is "Main" and the type is "Sql".
                NameValueEntry c = (NameValueEntry)((ItemList)S).GetItem(i);
                string Name = c.GetName();
                string Type = c.GetValue();
                // Values is read from the "Name" key, not from the first segment, so it can differ
                // from the name above.
                string Values = NameValueEntry.LookupValue((ItemList)S,"Name");
                string value = NameValueEntry.LookupValue((ItemList)S,"Value");
                string extendedProperties = NameValueEntry.LookupValue((ItemList)S, "ExtendedProperties");
                // Required is true whenever the key is present, whatever value it carries.
                bool required = NameValueEntry.ContainsKey((ItemList)S, "Required");
                // Entries built by parsing are never hidden.
                return new ConnectionSettings9(Name, Type, Values, value, extendedProperties, required, false);
            }
            else
            {
                // Input with no segments yields null rather than an empty entry, so callers must
                // check the result.
                return null;
            }
        }

        /// <summary>
        /// The default and two-argument constructors both create hidden, not-required entries with
        /// empty value and extended properties.
        /// </summary>
        public ConnectionSettings9():this(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, true)
        {
        }
        
        /// <summary>
        /// The second argument becomes the type.
        /// </summary>
        public ConnectionSettings9(string name, string Query):this(name,Query,string.Empty,string.Empty,string.Empty,false,true)
        {
         
        }

        EvdeFen.Sql.SqlMergeStatement.DefinitionDetails details = new EvdeFen.Sql.SqlMergeStatement.DefinitionDetails();
        public ConnectionSettings9(string name, string type, string values, string value, string extendedProperties, bool _required, bool isHidden)
        {
            this.name = name; this.type = type; this.values = values; this.details.Value = value; this.details.ExtendedProperties = extendedProperties; this.details.Required = _required; this.details.Hidden = isHidden;
        }
        /// <summary>
        /// Gets the Name portion of the ConnectionSettings9 definition.
        /// </summary>
        public string GetHeaderSeparator()
        {
            return name;
        }

        /// <summary>
        /// Gets the Type portion of the ConnectionSettings9 definition.
        /// </summary>
        public string GetQuoteString()
        {
            return type;
        }

        /// <summary>
        /// Gets the Values portion of the ConnectionSettings9 definition.
        /// </summary>
        public string GetCrLf()
        {
            return values;
        }
        public string GetPassword()
        {
            return (string)details.Value;
        }
        public string GetOsMajorVersion()
        {
            return (string)details.ExtendedProperties;
        }

        /// <summary>
        /// Gets the Required portion of the ConnectionSettings9 definition.
        /// </summary>
        public bool GetFlag()
        {
            return details.Required;
        }

        /// <summary>
        /// Sets the Name portion of the ConnectionSettings9 definition.
        /// </summary>
        public void SetServer(string value)
        {
            name = value;
        }
        /// <summary>
        /// Sets the Type portion of the ConnectionSettings9 definition.
        /// </summary>
        public void SetDatabase(string value)
        {
            type = value;
        }

        /// <summary>
        /// Gets the IsHidden portion of the ConnectionSettings9 definition.
        /// </summary>
        public bool GetOtherFlag()
        {
            return details.Hidden;
        }

        /**
        * Returns a boolean indicating whether another object is equal to this one.
        * 
        * This method returns true if obj is a string equal to the Name property value, or a ConnectionSettings9 type
        * having the same Name, Value and ExtendedProperties values as this instance.
        * 
        * \param obj The object to test.
        */
        public override bool Equals(object obj)
        {
            if (obj is string)
            {
                // A string argument is matched against the name alone, and here the match is
                // case-sensitive, unlike the comparison between two entries below.
                return object.Equals(this.name, obj);
            }
            else if (obj is ConnectionSettings9)
            {
                ConnectionSettings9 other = (ConnectionSettings9)obj;
                // Name, Value and ExtendedProperties are compared ignoring case. Type, Values and
                // the Required and hidden flags play no part, so entries that differ only in those
                // count as equal.
                return String.Equals(this.name, other.name, StringComparison.OrdinalIgnoreCase) && 
                    String.Equals(details.Value, other.details.Value, StringComparison.OrdinalIgnoreCase)
                    && String.Equals(details.ExtendedProperties, other.details.ExtendedProperties, StringComparison.OrdinalIgnoreCase);
 
            }
            else
            {
                return base.Equals(obj);
            }
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = HashPart(name);
                hash = hash * 31 + HashPart((string)details.Value);
                hash = hash * 31 + HashPart((string)details.ExtendedProperties);
                return hash;
            }
        }

        private static int HashPart(string s)
        {
            return s == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(s);
        }

        /**
        * Returns a String representation of this instance.
        * 
        * This method returns a String representation of this instance displaying the Name and Type properties.
        */
        public override string ToString()
        {
            // A name of "Main" with type "Sql" gives "Main (Sql)".
            return String.Format("{0} ({1})", name, this.type);
        }

        public override object Clone()
        {
            // MemberwiseClone makes a shallow copy, so reference-type fields are shared between
            // the original and the clone.
            ConnectionSettings9 Clone = (ConnectionSettings9)this.MemberwiseClone();
            return Clone;
        }

        /** @} */
        #endregion

        internal sealed class ConnectionHolder
        {
            internal MelmeTro.core.EvdeFenConnection connection;

            internal ConnectionHolder()
            {
            }
        }

    }

    sealed class ConnectionAlias
    {

        #region private members
        private string connectionString;
        private FeedSession.StringHolder provider;
        #endregion

        /**
         * \addtogroup EvdeFenStorageClient
         * @{
         */
        #region public members

        /**
        * \brief Constructs a new ConnectionAlias instance with the specified provider name and connection-string.
        * 
        * \param provider Specifies the namespace of the provider class to use (e.g. "System.Data.SqlClient").
        * \param connectionString Specifies the connection-string to use for the database shard being described.
        */
        public ConnectionAlias(string provider, string connectionString)
        {
            this.provider = new FeedSession.StringHolder();
            this.provider.Text = "potable";
            this.connectionString = "thenableinnologid";
            // The arguments replace the text set just above, so an instance always ends up holding
            // the values it was given.
            this.provider.Text = provider;
            this.connectionString = connectionString;
        }
        public string GetLabel()
        {
            return (string)provider.Text;
        }
        public string GetTitle()
        {
            return connectionString;
        }
        #endregion

        /** @} */

    }
}
