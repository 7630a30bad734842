/*
 * Wraps one mutable string, empty by default, with a getter, a setter and a shallow clone.
 */
namespace App.Messaging {
    internal sealed class StringValue : CloneableBase {
        private string value;
        public StringValue(string text) {
            value = text;
        }
        public StringValue() {
            value = "";
        }
        public string GetValue() {
            return value;
        }
        public void SetValue(string text) {
            value = text;
        }
        public override object Clone() {
            return MemberwiseClone();
        }
    }
}
