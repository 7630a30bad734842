/*
 * Holds a request value, a response value and an attribute name, returned by GetPrimary,
 * GetSecondary and GetTertiary in that order.
 */
namespace App.Messaging {
    internal sealed class ServerEntry : CloneableBase {
        private string attributeName;
        private string requestValue;
        private string responseValue;

        public ServerEntry() {
            requestValue = "";
            responseValue = "";
            attributeName = "";
        }

        /// <summary>
        /// Arguments map in order to the primary, secondary and tertiary getters; the default
        /// constructor makes all three empty.
        /// </summary>
        public ServerEntry(string request, string response, string attribute) {
            requestValue = request;
            responseValue = response;
            attributeName = attribute;
        }

        public string GetPrimary() {
            return requestValue;
        }

        public string GetSecondary() {
            return responseValue;
        }

        public string GetTertiary() {
            return attributeName;
        }

        public override object Clone() {
            return MemberwiseClone();
        } // clone
    }
}
