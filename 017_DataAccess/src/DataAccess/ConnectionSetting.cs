/*
 * Represents a connection setting with four string fields and controls how it prints, compares,
 * hashes and copies. ToString writes Name3 and a quoted Description, with a prefix built from
 * Label when a helper check on Label passes. Equals accepts either a string, checked through
 * IsWellFormed against Name3 and possibly Label, or another ConnectionSetting, matched on Value
 * and Name3 only. GetHashCode uses those same two fields, and Clone gives a shallow copy.
 */
using System;
using MelmeTro.core.j2cs;
namespace DataAccess
{
    sealed class ConnectionSetting : AbstractMessage
    {
        public override string ToString()
        {
            ByteBuffer H = new ByteBuffer();
            // The Label prefix is appended only when this helper returns a positive value for
            // Label.
            if (execmodel.ExistsExecutor.ParseOrLength<string>(Label, '˶', '˂') > 0)
            {
                H.Append(QueryPreparationStatement.ConcatenateValues<string, string>(Label, ResponseParser.DecodeStringFromTable(5, 851956691, '4'), 759, 737));
            }
            char quote;
            // A positive result for the double-quote character selects a single quote, so a
            // Description that contains double quotes is not closed early by its own delimiter.
            if (Sha256Variant.IndexOfChar<string>(Description, '"', 394, 508) > 0)
            {
                quote = '\'';
            }
            else
            {
                quote = '"';
            }
            H.Append(Name3 + ResponseParser.DecodeStringAlternate(4, 333513751, 'Ô') + quote + Description + quote);
            return H.ToString();
        }
        
        internal string Name3;
        internal string Value;
        internal string Label;
        internal string Description;
        #region Constructors
        /// <summary>
        /// Arguments map by position, not by name: the first goes to Name3, the second to Value,
        /// the third to Label and the fourth to Description.
        /// </summary>
        public ConnectionSetting(string namedData, string namedType, string namedstring, string nameddata) 
        {
            Name3 = namedData;
            Value = namedType;
            Label = namedstring;
            Description = nameddata;
        }
        
        /// <summary>
        /// Each field gets a fixed decoded string, so a default instance has no null fields.
        /// </summary>
        public ConnectionSetting() 
        {
            Name3 = ResponseParser.DecodeStringAlternate(2, 333513040, 'ù');
            Value = ResponseParser.DecodeStringAlternate(3, 333513041, 'Ù');
            Label = ResponseParser.DecodeStringAlternate(8, 333513050, 'Ô');
            Description = ResponseParser.DecodeStringAlternate(4, 333513046, 'ò');
        }

        /// <summary>
        /// The runtime runs this once, before the first instance is created or a static member is
        /// used.
        /// </summary>
        static ConnectionSetting()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
        #endregion Constructors
        public string GetName()
        {
            return Name3 as string;
        }

        public string GetLabel()
        {
            // Both branches yield Label itself, so this returns Label unchanged, including null.
            IEquatable<string> label = Label;
            return (string)(label == null ? null : label);
        }

        public string GetDescription()
        {
            IComparable<string> description = Description;
            return (string)(description != null ? (description) : null);
        }
        public bool IsWellFormed(string text)
        {
            Boolean RESULT;
            // Text for which this helper returns a positive value is compared with a value
            // combined from Label, a decoded string and Name3; any other text must equal Name3
            // exactly.
            if (Sha256Variant.IndexOfChar<string>(text, ':', 479, 425) > 0)
            {
                RESULT = SmpSessionTable.KeysEqual<string, string>(text, ConditionNormalizer2.ConcatOrReplace<string, string, string>(Label, ResponseParser.DecodeStringFromTable(7, 851956689, 'Þ'), Name3, 'o', 5), 'ł', 'Ĭ');
            }
            else
            {
                RESULT = text.Equals(Name3);
            }
            return RESULT;
        }
        public override bool Equals(object obj)
        {
            ConnectionSetting X;
            Boolean RESULT;
            if (obj is string)
            {
                RESULT = IsWellFormed((string)obj);
            }
            else if (obj is ConnectionSetting)
            {
                X = (ConnectionSetting)obj;
                // Value is checked first, and Name3 is compared only when Value matches; Label and
                // Description never affect equality.
                if (SmpSessionTable.KeysEqual<string, string>(Value, X.Value, '˃', 'ʭ'))
                {
                    RESULT = SmpSessionTable.KeysEqual<string, string>(Name3, X.Name3, 'Ɨ', 'ǹ');
                }
                else
                {
                    RESULT = false;
                }
            }
            else
            {
                RESULT = base.Equals(obj);
            }
            return RESULT;
        }
        /// <summary>
        /// The hash comes from Name3 and Value, the fields that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            // A null field adds 0 to the hash, so an instance whose Name3 and Value are both null
            // hashes to 0.
            int RESULT = (Name3 == null ? 0 : Name3.GetHashCode()) ^ (Value == null ? 0 : Value.GetHashCode());
            return RESULT;
        }
        public override object Clone()
        {
            // The copy shares the same string references, which is harmless because strings are
            // immutable.
            object RESULT = this.MemberwiseClone();
            return RESULT;
        }

        internal sealed class Descriptor
        {
            internal int Index;
            internal ItemList Kind;
            /// <summary>
            /// The empty constructor leaves Index at 0 and Kind at null.
            /// </summary>
            internal Descriptor()
            {
            }
        }
    }
}
