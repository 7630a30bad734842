using System;
using System.Resources;

namespace App.Messaging
{
	/// <summary>
	/// A XmlElementName represents an XML element name with optional
	/// namespace prefix and optional namespace URI.
	/// </summary>
	/// <exclude/>
	
	sealed internal class QualifiedName
	{
		/// <summary>
		/// Local name.
		/// </summary>
		public String LocalName;
		
		/// <summary>
		/// Namespace prefix.
		/// </summary>
		public String Prefix;

		/// <summary>
		/// Namespace URI.
		/// </summary>
		public String NamespaceUri;
		
		/// <summary>
		/// Prefixed name.
		/// </summary>
		/// <remarks>
		/// This is a convenience property that combines "prefix" and "name" using a colon.
		/// If the prefix is null or empty, then this property is the same a "name".
		/// </remarks>
		public String FullName; // Convenience property for Prefix and LocalName combined.

		public QualifiedName()
		{
			this.LocalName=(""); Prefix=(""); NamespaceUri=(""); FullName=("");
		}
		public QualifiedName(String localName)
		{
			this.LocalName = localName; Prefix=(""); NamespaceUri=(""); FullName=(localName);
		}
		public QualifiedName(String prefix, String localName, String namespaceUri)
		{
			this.LocalName = localName; NamespaceUri=(namespaceUri); SetPrefix(prefix);
		}
		public QualifiedName(String prefix, String localName, String namespaceUri, String fullName)
		{
			this.LocalName = localName; Prefix=(prefix); NamespaceUri=(namespaceUri); FullName=(fullName);
		}
		public QualifiedName(QualifiedName other)
		{
			this.LocalName = other.LocalName; Prefix=(other.Prefix); NamespaceUri=(other.NamespaceUri); FullName=(other.FullName);
		}
		
		/// <summary>
		/// Builds "namespaceUri/localName", adding a slash only when the URI is non-empty and does
		/// not already end in one; "urn:x" and "a" give "urn:x/a", an empty URI gives just "a".
		/// </summary>
		public String GetFullPath()
		{
			String path = this.LocalName;
			if(NamespaceUri.Length>0 && !NamespaceUri.EndsWith("/"))
			{
				path = "/"+path;
			}
			path = NamespaceUri + path;
			return path;
		}
		
		/// <summary>
		/// FullName is rebuilt on every prefix change so it stays "prefix:localName", or the bare
		/// local name when the prefix is empty; a null prefix throws here.
		/// </summary>
		public void SetPrefix(String prefix)
		{
			Prefix = prefix;
			if(Prefix.Length>0)
			{
				FullName = Prefix+":"+this.LocalName;
			}
			else
			{
				FullName = this.LocalName;
			}
		}
		
		public void SetLocalName(String localName)
		{
			// Re-applies the current prefix so FullName picks up the new local name.
			this.LocalName = localName; SetPrefix(Prefix);
		}
				
		/// <summary>
		/// True when the name equals the prefixed name, the local name, or the namespace path built
		/// by GetFullPath.
		/// </summary>
		public bool Matches(String name)
		{
			return StringHelper.EqualsIgnoreCase(FullName, name) || StringHelper.EqualsIgnoreCase(this.LocalName, name) || StringHelper.EqualsIgnoreCase(name, GetFullPath());
		}
	} /*QualifiedName*/

}
