/*
 * Resolves method names to MethodResolver objects for a dispatcher. Dispatch registers resolvers
 * and routes in the shared queues. DispatchWithIndex then tries the routes, then the registered
 * resolvers, and finally the fallback dispatcher. A MethodResolver picks a public method on its
 * type by case-insensitive name and argument count, and caches what it finds.
 */
using System;
using System.Reflection;
using System.Runtime;
using System.Resources;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Activation;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess {
	sealed class ProxyRouter : IQueryDispatcher
	{
		/// <summary>
		/// Consulted only after the routes and the registered resolvers both return null.
		/// </summary>
		IQueryDispatcher fallback;
		/// <summary>
		/// outbound holds RouteEntry items, inbound holds the resolvers in registration order, and
		/// pending resolves names passed to Dispatch.
		/// </summary>
		ChannelState.PendingQueues queues = new ChannelState.PendingQueues();

		public ProxyRouter(IQueryDispatcher conn, IQueryResolver udata)
		{
			queues.outbound = new JavaVector();
			queues.inbound = new JavaVector();
			fallback = conn;
			queues.pending = udata;
		}

		public void Dispatch(string sHttpGETName, string sAssemblyName, string sPath)
		{
			// A name that does not resolve to an IQueryResolver throws before any queue is
			// touched.
			IQueryResolver resourceset = queues.pending.Resolve(sHttpGETName) as IQueryResolver;
			if (resourceset == null) {
				throw new MIRORELException("messages", sHttpGETName + " is not a registred method");
			}

			// Each resolver is kept once, so ResolveFromResolvers queries it only once per lookup.
			if (!queues.inbound.Contains(resourceset)) {
				queues.inbound.Add(resourceset);
			}

			if (sPath == null) {
				sPath = ResponseParser.Encode(8, 333513050, '\u009B');
			}

			// The resolver stays in inbound even when no route is added here.
			if (ConfigParser.IsMissingValue(sAssemblyName))  {
				return;
			}

			queues.outbound.Add(new RouteEntry(sPath, sAssemblyName, resourceset));
		}

		/// <summary>
		/// Queries resolvers in registration order with the unsplit name and returns the first
		/// non-null result.
		/// </summary>
		MethodResolver ResolveFromResolvers(string sHttpGETName, int nNumberOfArguments)
		{
			for (int i = 0; i < queues.inbound.Size(); i++) {
				IQueryResolver resourceset = (IQueryResolver) queues.inbound.Get(i);
				MethodResolver method = (MethodResolver) resourceset.ResolveWithIndex(sHttpGETName, nNumberOfArguments);
				if (method != null) { return method; }
			}

			return null;
		}

		public MethodResolver DispatchWithIndex(string sAssemblyName, int nNumberOfArguments)
		{
			MethodResolver obj = null;
			string serviceName = ResponseParser.Encode(3, 333513041, '\u0018');
			string methodName = sAssemblyName;
			// For example, "Orders.List" gives service "Orders" and method "List". A name with no
			// dot, or a dot at index 0, keeps the whole name as the method and the default
			// service.
			int at = sAssemblyName.IndexOf('.');
			if (at > 0) {
				serviceName = MelmeTro.core.j2cs.Converter.GetSubstring(sAssemblyName, 0, at);
				methodName = MelmeTro.core.j2cs.Converter.GetSubstring(sAssemblyName, at + 1);
			}

			if (serviceName != null) {
				obj = FindInRoutes(serviceName, methodName, nNumberOfArguments);
				if (obj != null) { return obj; }
			}
			obj = ResolveFromResolvers(sAssemblyName, nNumberOfArguments);
			if (obj != null)  { return obj; }
			obj = fallback.DispatchWithIndex(sAssemblyName, nNumberOfArguments);

			return obj;
		}

		MethodResolver FindInRoutes(string typeName, string sAssemblyName, int nNumberOfArguments)
		{
		    // Scans backward, so a later route with the same pattern is tried before an earlier
		    // one.
		    for(int i = queues.outbound.Size()-1; i >= 0; i--) { 
				var route = ((RouteEntry) queues.outbound.Get(i));
				string name = route.Pattern;
				if (name.Equals(typeName, StringComparison.CurrentCultureIgnoreCase)) {
					// The handler gets the route target and the method name joined by a decoded
					// separator.
					string fullName = route.Target + TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.DaemonConfigs), 5, 1094158635) + sAssemblyName;
					object obj = route.Handler.ResolveWithIndex(fullName, nNumberOfArguments);
					if (obj != null) { return ((MethodResolver)obj); }
				}
			}

			return null;
		}

		internal sealed class RouteEntry
		{
			public IQueryResolver Handler;
			public string Target;
			public string Pattern;

			public RouteEntry(string pattern, string target, IQueryResolver handler)
			{
				Pattern = pattern;
				Target = target;
				Handler = handler;
			}
		}
	}

	sealed class MethodResolver
	{
	    public System.Type TargetType;
	    public string ServiceName;
        public string Label;

	    MelmeTro.core.j2cs.JavaHashtable methodCache = null;

		public MethodInfo FindMethod(string sMethodName, string[] args)
		{
			if (methodCache == null) {
				methodCache = new MelmeTro.core.j2cs.JavaHashtable();
			}
			if (TargetType == null) {
				return null;
			}

			// The argument count is part of the key, so the same name with different counts is
			// cached separately. Misses are not cached, so a failed lookup rescans every time.
			string key = sMethodName + ResponseParser.GetString2(3, 851956693, '\u0084') + args.Length;
			if (methodCache.ContainsKey(key)) {
				return (MethodInfo) methodCache.Get(key);
			}

			// The first public method in GetMethods order whose name and adjusted count match is
			// returned. Parameter types are not compared.
			MethodInfo[] methods = TargetType.GetMethods();
			for (int ci = 0; ci < methods.Length; ci++) {
				MethodInfo me = methods[ci];
				if (!me.Name.Equals(sMethodName, StringComparison.CurrentCultureIgnoreCase)) {
					continue;
				}

				ParameterInfo[] parameters = me.GetParameters();
				int count = parameters.Length;
				// A leading MIRORELContext parameter does not count, so a two-parameter method taking
				// a context matches one argument.
				if (parameters.Length >= 1 && parameters[0].ParameterType == typeof(MIRORELContext)) {
					count--;
				}
				if (count != args.Length) {
					continue;
				}

				methodCache.Put(key, me);
				return me;
			}

			return null;
		}
	}
}
