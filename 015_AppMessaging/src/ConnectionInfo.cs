/*
 * Plain holder for a name, a location and optional category, label and flag values; each
 * constructor sets Name and Location, then fills only its own extra fields, leaving the rest null
 * or false.
 */
namespace App.Messaging {

    /// <summary>
    /// Identifier information
    /// </summary>
    internal class ConnectionInfo {
        public string Name = null;
        public string Location = null;
        public string Category;
        public string Label;
        public bool IsFlagged;

        public ConnectionInfo(string name, string value) {
            this.Name = name;
            this.Location = value;
        }

        public ConnectionInfo(string name, string value, string tag) {
            this.Name = name;
            this.Location = value;
            this.Label = tag;
        }

        /// <summary>
        /// publicID goes to Category and systemID to Label, the same field the tag constructors
        /// fill.
        /// </summary>
        public ConnectionInfo(string name, string value, string publicID, string systemID) {
            this.Name = name;
            this.Location = value;
            this.Category = publicID;
            this.Label = systemID;
        }

        /// <summary>
        /// The bool argument goes to IsFlagged; Category stays null here.
        /// </summary>
        public ConnectionInfo(string name, string value, string tag, bool isNamespaceDeclare) {
            this.Name = name;
            this.Location = value;
            this.Label = tag;
            this.IsFlagged = isNamespaceDeclare;
        }
    }
}
