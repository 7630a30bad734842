using System.Collections.Generic;

namespace App.Messaging
{
	/// <summary>
	/// The namespace declarations in force: one scope per open element, each a list of
	/// declarations (value: the URI, name: the prefix). The bottom scope binds the empty prefix to
	/// no namespace and "xml" to the XML namespace.
	/// </summary>
	internal sealed class NamespaceScopeStack
	{
		private readonly List<List<XmlAttribute>> scopes = new List<List<XmlAttribute>>();

		public NamespaceScopeStack()
		{
			Reset();
		}

		/// <summary>
		/// Back to the bottom scope alone.
		/// </summary>
		public void Reset()
		{
			scopes.Clear();
			List<XmlAttribute> bottom = new List<XmlAttribute>();
			bottom.Add(new XmlAttribute("", ""));
			bottom.Add(new XmlAttribute("http://www.w3.org/XML/1998/namespace", "xml"));
			scopes.Add(bottom);
		}

		/// <summary>
		/// Opens a scope (an element starts).
		/// </summary>
		public void PushScope()
		{
			scopes.Add(new List<XmlAttribute>());
		}

		/// <summary>
		/// Adds a declaration to the innermost scope.
		/// </summary>
		public void Declare(XmlAttribute declaration)
		{
			scopes[scopes.Count - 1].Add(declaration);
		}

		/// <summary>
		/// The declarations of the innermost scope.
		/// </summary>
		public List<XmlAttribute> GetInnermostScope()
		{
			return scopes[scopes.Count - 1];
		}

		/// <summary>
		/// Closes the innermost scope; the bottom scope stays.
		/// </summary>
		public void PopScope()
		{
			if (scopes.Count > 1)
			{
				scopes.RemoveAt(scopes.Count - 1);
			}
		}

		/// <summary>
		/// The declaration of the prefix that is in force (the innermost one), or null.
		/// </summary>
		public XmlAttribute Lookup(string prefix)
		{
			for (int scope = scopes.Count - 1; scope >= 0; scope--)
			{
				List<XmlAttribute> declarations = scopes[scope];
				for (int index = declarations.Count - 1; index >= 0; index--)
				{
					if (declarations[index].GetName().Equals(prefix))
					{
						return declarations[index];
					}
				}
			}
			return null;
		}
	}
}
