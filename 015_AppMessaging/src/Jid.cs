using System;
namespace App.Messaging {
    /// <summary>
    /// Holds one address split into Node, Domain and Resource, with Bare and Full rebuilt from them
    /// by Parse; all five are empty strings, never null, after a parse.
    /// </summary>
    internal sealed class Jid {
		// This class represents a JID--see http://xmpp.org/internet-drafts/draft-ietf-xmpp-3920bis-01.html
		
		// From the spec:
		// A JID consists of three parts: a localpart, a domain identifier, and a resource 
		// identifier. A JID is an XMPP address of the form <localpart@domainpart/resourcepart>.
		
		// If a JID contains no localpart, the JID is of the form <domainpart/resourcepart>. This
		// form typically identifies a server (e.g., jabber.org/registration), or a specific resource
		// associated with a configured account (e.g., user@example.com/home).
		
		/// <summary>
		/// Bare JID of the form lp@dp
		/// </summary>
		internal string Bare = "";

		/// <summary>
		/// Full JID of the form lp@dp/rp
		/// </summary>
		internal string Full = "";
		internal string Node = "";
		internal string Domain = "";
		internal string Resource = "";
		
		internal Jid(string jid){
			Parse(jid,"","");
		}
		
		internal Jid(string jid, string defaultDomain){
			Parse(jid,defaultDomain,"");
		}
		
		internal Jid(string jid, string defaultDomain, string defaultResource){
			Parse(jid,defaultDomain,defaultResource);
		}
		
		public void Reset(){
			Full=Node=Domain=Resource=Bare="";
		}
		
		public void Parse(string jid, string defaultDomain, string defaultResource){
			// reset
			Reset();
			
			// determine resource
			int index = jid.IndexOf("/");
			if (index >= 0){
                Resource = StringUtil2.Substring(jid,index+1);
                Node = StringUtil2.Substring(jid,0,index);
			 }
			 else {
				 // With no "/" the whole string is the node part until the "@" split below, and
				 // the given default resource is used.
				 Resource = defaultResource;
				 Node = jid;
			 }
			 
			 // determine domain name
			 index = Node.IndexOf("@");
			 if (index >= 0){
                 Domain = StringUtil2.Substring(Node, index + 1);
                 Node = StringUtil2.Substring(Node, 0, index);
			 }
			 else {
				 Domain = defaultDomain;
			 }
			 
			 // bare jid
			 if (Node.Length == 0){
				 Bare = Domain;
			 }
			 else if (Domain.Length == 0){
				 Bare = Node;
			 }
			 else {
				 Bare = Node + "@" + Domain;
			 }
			 
			 // full jid
			 if (Resource.Length == 0){
				 Full = Bare;
			 }
			 else {
				 Full = Bare + "/" + Resource;
			 }
		}
		
		/// <summary>
		/// Rebuilds the bare form from the current fields, so it reflects later direct edits to
		/// Node or Domain that the Bare field does not.
		/// </summary>
		public string GetBare(){
			// bare JID: <localpart@domain>
			if (Node.Length == 0) {
				return Domain;
			}
			else if (Domain.Length == 0) {
				return Node;
			}
			else {
				return Node + "@" + Domain;
			}
		}

		public string GetFull(){
			// returns string representation of full JID <localpart@domain/resource>
			string bare = this.GetBare();
			if (Resource.Length == 0){
				return bare;
			}
			else {
				return bare + "/" + Resource;
			}
		}
		
		// override Object methods
		public override bool Equals(object other){
			if (other is Jid){
                return (StringUtil2.EqualsIgnoreCase(this.Bare, ((Jid)other).Bare));
			}
			else if (other is string){
                return (StringUtil2.EqualsIgnoreCase(this.Bare, (string)other));
			}
			else {
				return false;
			}
		}
		
		/// <summary>
		/// Hashing is by the bare form ignoring case, so two equal addresses share a hash code.
		/// </summary>
		public override int GetHashCode(){
			return StringComparer.OrdinalIgnoreCase.GetHashCode(Bare);
		} 
	}
}
