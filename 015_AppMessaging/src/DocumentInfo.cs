/*
 * Holds one record of document metadata as private fields behind paired Get/Set methods, with no
 * logic beyond storing and returning values. Setters overwrite without validation, so any string,
 * including null, is kept as given, and no field depends on another. Only the payload and the
 * details list differ from plain storage, as noted on their members.
 */
namespace App.Messaging {
    internal sealed class DocumentInfo {
        /// <summary>
        /// revision and enabled have no initializer, so a new instance reports 0 from GetRevision
        /// and false from IsEnabled until their setters run.
        /// </summary>
        private int revision;
        private bool enabled;
        /// <summary>
        /// Starts out referring to the shared AuthenticatorSettings.EmptyBytes array rather than a
        /// fresh one, so GetPayload on a new instance returns that shared reference.
        /// </summary>
        private byte[] payload = AuthenticatorSettings.EmptyBytes;
        /// <summary>
        /// Each string field is initialized at its declaration, so its getter returns a non-null
        /// value until a caller passes null to the matching setter.
        /// </summary>
        private string title = "";
        private string summary = "";
        private string author = "";
        private string tag = "";
        private string source = "";
        private string subject = "";
        private string owner = "";
        private string reference = "";
        private string category = "";
        private string version = "";
        private string location = "";
        private string timestamp = "";
        private string comment = "";
        private string label = "";
        private string alias = "";
        /// <summary>
        /// Each instance creates its own ObjectList here, and SetDetails replaces this reference
        /// outright.
        /// </summary>
        private ObjectList details = new ObjectList();
        internal DocumentInfo() {
        }
        public string GetLabel() {
            return this.label;
        }
        public void SetLabel(string value) {
            this.label = value;
        }
        public string GetAlias() {
            return this.alias;
        }
        public void SetAlias(string value) {
            this.alias = value;
        }

        public byte[] GetPayload()
        {
            // Returns the stored array itself, so a caller that writes into the result changes
            // this object's payload.
            return this.payload;
        }
        public void SetPayload(byte[] value) {
            // Stores the result of StringUtil2.CloneBytes(value) rather than value itself, so what
            // is kept is whatever that helper returns for the given array.
            this.payload = StringUtil2.CloneBytes(value);
        }
        public string GetTitle() {
            return this.title;
        }
        public void SetTitle(string value) {
            this.title = value;
        }
        public string GetSummary() {
            return this.summary;
        }
        public void SetSummary(string value) {
            this.summary = value;
        }
        public ObjectList GetDetails() {
            // Returns the live list, not a copy, so items added or removed through the result show
            // up in this object.
            return this.details;
        }
        public void SetDetails(ObjectList value) {
            // Keeps the caller's list by reference, so later changes the caller makes to it are
            // seen here too; null is stored as given.
            this.details = value;
        }
        public string GetAuthor() {
            return this.author;
        }
        public void SetAuthor(string value) {
            this.author = value;
        }
        public string GetTag() {
            return this.tag;
        }
        public void SetTag(string value) {
            this.tag = value;
        }
        public string GetSource() {
            return this.source;
        }
        public void SetSource(string value) {
            this.source = value;
        }
        public int GetRevision() {
            return this.revision;
        }
        public void SetRevision(int value) {
            this.revision = value;
        }
        public string GetSubject() {
            return this.subject;
        }
        public void SetSubject(string value) {
            this.subject = value;
        }
        public string GetOwner() {
            return this.owner;
        }
        public void SetOwner(string value) {
            this.owner = value;
        }
        public string GetReference() {
            return this.reference;
        }
        public void SetReference(string value) {
            this.reference = value;
        }
        public string GetCategory() {
            return this.category;
        }
        public void SetCategory(string value) {
            this.category = value;
        }
        public string GetVersion() {
            return this.version;
        }
        public void SetVersion(string value) {
            this.version = value;
        }
        public string GetLocation() {
            return this.location;
        }
        public void SetLocation(string value) {
            this.location = value;
        }
        public string GetComment() {
            return this.comment;
        }
        public void SetComment(string value) {
            this.comment = value;
        }
        public string GetTimestamp() {
            return this.timestamp;
        }
        public void SetTimestamp(string value) {
            this.timestamp = value;
        }
        public bool IsEnabled() {
            return this.enabled;
        }
        public void SetEnabled(bool value) {
            this.enabled = value;
        }
	}
}
