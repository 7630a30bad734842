/*
 * Represents one roster entry whose identity for Equals and GetHashCode comes only from the Jid in
 * Address, compared by its bare form ignoring case. An entry built with a connection reports id
 * changes back to it through ChangeId.
 */
using System;
namespace App.Messaging {
    internal sealed class RosterItem : CloneableBase {
        internal Jid Address;

        internal int Subscription;

        internal int Priority;

        internal XmppConnection Roster;

        internal string Group = "";

        internal string Name = "";

        internal string Id = "";

        internal string Status = "";

        internal string StatusText = "Available.";

        public RosterItem(string id, string address, string name, string group, int subscription)
        {
            Id = id;
            // Parsing happens once here through Jid's constructor with no default domain or
            // resource, so Bare and Full are fixed at construction.
            Address = new Jid(address);
            Name = name;
            Group = group;
            Subscription = subscription;
        }
        public RosterItem(XmppConnection roster)
        {
            // defaults
            Id = "";
            // Address stays null in this constructor, so Equals and GetAddress throw
            // NullReferenceException until it is assigned, while GetHashCode returns 0.
            Address = null;
            Name = "";
            Group = "";
            Subscription = 0;
            Roster = roster;
        }
        public RosterItem() : this((XmppConnection)null)
        { }
        public override bool Equals(object other) {
            if (other is RosterItem){
                // Delegates to Jid.Equals, which compares Bare ignoring case and drops the
                // resource, so "a@b/home" equals "A@B/work".
                return this.Address.Equals(((RosterItem)other).Address);
            }
            else if (other is Jid) {
                return this.Address.Equals(other);
            }
            else {
                return false;
            }
        }
        public override int GetHashCode(){
            return (object)this.Address == null ? 0 : this.Address.GetHashCode();
        } 
        public string GetStatus() {
            return this.Status;
        }
        public string GetId() {
            return this.Id;
        }
        public string GetAddress() {
            return this.Address.Full;
        }
        public string GetName() {
            return this.Name;
        }
        public string GetGroup(){
            return this.Group;
        }
        public int GetSubscription() {
            return this.Subscription;
        }
        // internal interface
        public void ChangeId(string id) {
            this.Id = id;
            // notify the connection - if this is an offline item, this argument
            // will be null, so we need to perform this check
            if (this.Roster != null) {
                // Items whose Roster is null, as after the first or parameterless constructor,
                // skip this callback; the id still changes.
                this.Roster.OnRosterItemChanged(this);
            }
        }
        public void SetName(string name) {
            this.Name = name;
        }
        public override object Clone() {
            // MemberwiseClone is shallow, so the copy shares the same Jid and XmppConnection
            // objects with the original.
            return this.MemberwiseClone();
        }
    }
}
