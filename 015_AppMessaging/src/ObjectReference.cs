/*
 * Holds a display name, a location, a class name and an integer scope for one referenced object,
 * with plain getters and setters. Two references are equal when location and scope match, whatever
 * their names, and the hash code uses the same two fields.
 */
namespace App.Messaging {
    internal sealed class ObjectReference : CloneableBase {
        public const int ScopeBase = 0;
        public const int ScopeOneLevel = 1;

        public const int ScopeSubtree = 2;

        /// <summary>
        /// No constructor or setter checks this against the Scope constants.
        /// </summary>
        private int scope;
        private string displayName = "";
        private string location = "";
        private string className = "";

        /// <summary>
        /// All text fields start as empty strings and the scope as ScopeBase.
        /// </summary>
        public ObjectReference() : this("", "", "", 0) {
        }

        public ObjectReference(string location) : this("", location, "", 0) {
        }

        public ObjectReference(string location, int scope) : this("", location, "", scope) {

        }

        public ObjectReference(string displayName, string location, string className, int scope) {
            this.displayName = displayName;
            this.location = location;
            this.className = className;
            this.scope = scope;
        }

        public string GetDisplayName() {
            return displayName;
        }

        public string GetLocation() {
            return location;
        }

        public string GetClassName() {
            return className;
        }

        public int GetScope() {
            return this.scope;
        }

        public void SetDisplayName(string value) {
            displayName = value;
        }

        public void SetLocation(string value) {
            location = value;
        }

        public void SetClassName(string value) {
            className = value;
        }

        public void SetScope(int value) {
            this.scope = value;
        }

        /// <summary>
        /// With display name Ops and location x this gives "Ops" &lt;x&gt;; with an empty display
        /// name it gives the location alone.
        /// </summary>
        public string ToDisplayString() {
            if (displayName.Length > 0) {
                return "\"" + displayName + "\" <" + location + ">";
            }

            return location;
        }

        /// <summary>
        /// Display and class names are ignored, so references that differ only in those compare
        /// equal; any object that is not an ObjectReference gives false.
        /// </summary>
        public override bool Equals(object other) {
            bool bRet = false;
            if (other is ObjectReference) {
                ObjectReference reference = (ObjectReference)other;
                bRet = location.Equals(reference.GetLocation()) && this.scope == reference.GetScope();
            }

            return bRet;
        }

        public override int GetHashCode() {
            // Uses only location and scope, as Equals does, and a null location counts as 0.
            return (location == null ? 0 : location.GetHashCode()) * 31 + this.scope;
        }

        public override object Clone()
        {
            // Shallow copy; every field is a string or an int, so setters on the clone leave the
            // original unchanged.
            return MemberwiseClone();
        }
    }
}
