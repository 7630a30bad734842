/*
 * Presents a FeedContext as a ConfigNode. The constructor wraps the given context in a
 * ConverterWalker.NodeHolder. Every overridden member then calls PopEntry on that held context and
 * passes its own arguments, in the same order, to the object returned, handing back that object's
 * result. Nothing from PopEntry is cached, so each call goes to whatever PopEntry returns at that
 * moment.
 */
using MelmeTro.core.j2cs;
using MelmeTro.core;

using MelmeTro.Formatters;
using EvdeFen.Sql;

namespace DataAccess
{
	/// <summary>
	/// Summary description for SQLGatewayClientWrapper.
	/// </summary>
	internal sealed partial class ConnectionProxy : ConfigNode
	{
		#region Private Members 
		/// <summary>
		/// Holds the wrapped FeedContext; it is set in the constructor and read by every forwarding
		/// member below.
		/// </summary>
		private ConverterWalker.NodeHolder beh;
		#endregion // ~Private Members 

		#region Constructors 
		/// <summary>
		/// The given context is stored in the holder without any check and is reached later only
		/// through beh.Node.
		/// </summary>
		public ConnectionProxy(FeedContext tcpClient): base()
		{
			beh = new ConverterWalker.NodeHolder();
			beh.Node = tcpClient;
		}
		#endregion // ~Constructors 		

		#region Public Methods
		/// <summary>
		/// PopEntry is called anew here and in each member below, so two calls in a row, such as
		/// SetAttribute then GetValue, may reach different objects if PopEntry returns different
		/// ones.
		/// </summary>
		public override void AddAttributeValue(string serviceName,string userId) => beh.Node.PopEntry().AddAttributeValue(serviceName, userId);
		public override void AddChild(ConfigNode resultSet) => beh.Node.PopEntry().AddChild(resultSet);

		public override void SetAttribute(string id,string mail) => beh.Node.PopEntry().SetAttribute(id, mail);
		public override void ClearValues(string id) => beh.Node.PopEntry().ClearValues(id);
		public override void ClearChildren() => beh.Node.PopEntry().ClearChildren();
		public override ConfigNode SelectNode(string query,bool canStream) => beh.Node.PopEntry().SelectNode(query,canStream);
		public override void CopyChildrenFrom(ConfigNode tag,bool str) => beh.Node.PopEntry().CopyChildrenFrom(tag, str);

		public override string GetValue(string id,bool str) => beh.Node.PopEntry().GetValue(id, str);

		public override string ResolveValue(string query,bool str,int dirLooking) => beh.Node.PopEntry().ResolveValue(query, str, dirLooking);

		public override int CountMatches(string query,bool str) => beh.Node.PopEntry().CountMatches(query, str);

		/// <summary>
		/// The result of FindNodes is cast to JavaVector, so a returned object of another type
		/// makes this call throw InvalidCastException.
		/// </summary>
		public override JavaVector FindNodes(string query,bool str) => (JavaVector)beh.Node.PopEntry().FindNodes(query, str);

		public override string TryGetValue(string query,bool str) => beh.Node.PopEntry().TryGetValue(query, str);

		public override JavaArrayList EnsureChildren() => beh.Node.PopEntry().EnsureChildren();

		public override string LookupString(string url) => beh.Node.PopEntry().LookupString(url);

		public override JavaHashtable EnsureAttributes() => beh.Node.PopEntry().EnsureAttributes();

		public override JavaVector BuildValueList(string query,bool str) => beh.Node.PopEntry().BuildValueList(query, str);

		public override void RemoveAttribute(string id,string param) => beh.Node.PopEntry().RemoveAttribute(id, param);

		public override bool TrySetValue(string query,string id) => beh.Node.PopEntry().TrySetValue(query, id);

		public override void SetValue(string id,string param) => beh.Node.PopEntry().SetValue(id, param);

		public override void AppendValue(string query,string id) => beh.Node.PopEntry().AppendValue(query, id);

		public override void AppendValues(string fileName,JavaVector data) => beh.Node.PopEntry().AppendValues(fileName, data);

		/// <summary>
		/// Like the other forwards, it adds no handling of its own, so an exception from PopEntry
		/// or from the target reaches the caller unchanged.
		/// </summary>
		public override void SetChildList(JavaArrayList a) => beh.Node.PopEntry().SetChildList(a);
		#endregion // ~Public Methods 

	}
}
