using System;
using System.Collections.Generic;
using System.Reflection;

namespace DataAccess
{
	/// <summary>
	/// One assembly's catalog of the extension types TypeRegistry found in it, the resolver
	/// AssemblyResolver hands out for that assembly: 015's AssemblyConnector under 017's names.
	/// Kinds 1 to 4 are operation, formatter, item formatter and feed formatter.
	/// </summary>
	internal sealed class AssemblyCatalog : IQueryResolver
	{
		private Assembly assembly;

		private List<KeyValuePair<Type, int>> entries = new List<KeyValuePair<Type, int>>();

		public AssemblyCatalog(Assembly assembly)
		{
			this.assembly = assembly;
		}

		public void AddEntry(Type type, int kind)
		{
			this.entries.Add(new KeyValuePair<Type, int>(type, kind));
		}

		public IQueryResolver Resolve(string name)
		{
			return null;
		}

		/// <summary>
		/// The first type whose full name ends with the name and that is of the given kind.
		/// </summary>
		public MethodResolver ResolveWithIndex(string name, int kind)
		{
			if (this.assembly == null)
			{
				return null;
			}
			Type[] kinds = new Type[] { typeof(MelmeTro.MIRORELOperation), typeof(MelmeTro.MIRORELFormatter), typeof(MelmeTro.MIRORELItemFormatter), typeof(MelmeTro.MIRORELFeedFormatter) };
			foreach (Type type in this.assembly.GetTypes())
			{
				if (kind >= 1 && kind <= 4 && type.FullName.EndsWith(name) && kinds[kind - 1].IsAssignableFrom(type))
				{
					MethodResolver resolver = new MethodResolver();
					resolver.TargetType = type;
					return resolver;
				}
			}
			return null;
		}

		internal class EntryEnumerator { }
	}
}
