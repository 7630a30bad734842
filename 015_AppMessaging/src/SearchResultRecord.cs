/*
 * Read-only record of one search result, holding identifiers, owner, key, label, summary,
 * timestamp, kind and path, all set by a constructor and read through getters.
 */
namespace App.Messaging {
    internal sealed class SearchResultRecord : CloneableBase {
        #region Variables.

        private string id;
        private string parentId;
        private string owner;
        private string key;
        private string label;
        private string summary;
        private long timestamp;
        private string kind;
        private string path;

        #endregion // Variables.

        /// <summary>
        /// Argument order differs from field order: key and timestamp come first and id fifth, so
        /// positional callers must follow this signature.
        /// </summary>
        public SearchResultRecord(string key, long timestamp, string parentId, string owner, string id, string summary, string label, string kind, string path) {
            this.id = id;
            this.parentId = parentId;
            this.owner = owner;
            this.key = key;
            this.label = label;
            this.summary = summary;
            this.timestamp = timestamp;
            this.kind = kind;
            this.path = path;
        }

        /// <summary>
        /// Every string field starts empty and timestamp at 0, so no getter returns null from this
        /// form.
        /// </summary>
        public SearchResultRecord() {
            id = "";
            parentId = "";
            this.owner = "";
            key = "";
            this.label = "";
            summary = "";
            timestamp = 0;
            kind = "";
            path = "";
        }

        #region Public Methods

        public string GetId() {
            return id;
        }

        public string GetParentId() {
            return parentId;
        }

        public string GetOwner() {
            return this.owner;
        }

        public string GetKey() {
            return key;
        }

        public string GetLabel() {
            return this.label;
        }

        public string GetSummary() {
            return summary;
        }

        public long GetTimestamp() {
            return timestamp;
        }

        public string GetKind() {
            return kind;
        }

        public string GetPath() {
            return path;
        }

        /// <summary>
        /// Fields are strings and a long, so the shallow MemberwiseClone copy is independent of the
        /// original.
        /// </summary>
        public override object Clone() {
            return MemberwiseClone();
        }

        #endregion //Public Methods
    }
}
