/*
 * Mutable key/value string pair; the parameterless constructor starts both as empty strings.
 */
namespace App.Messaging {
    internal sealed class NameValuePair3 : CloneableBase {
        internal string Key;

        internal string Value;
        public NameValuePair3() : this("", ""){ }
        public NameValuePair3(string key, string value){
            Key = key;
            Value = value;
        }
        public string GetKey(){
            return Key;
        }
        public string GetValue(){
            return Value;
        }
        public void SetKey(string key){
            Key = key;
        }
        public void SetValue(string value){
            Value = value;
        }
        /// <summary>
        /// MemberwiseClone copies the two string references into a new pair; because strings are
        /// immutable, clone and original then change independently.
        /// </summary>
        public override object Clone(){
            return base.MemberwiseClone();
        }
    }
}
