using App.Messaging;
using System;
using System.Collections.Generic;

namespace App.Messaging
{

	/// <summary>
	/// Holds one assembly together with the list of extension entries found in it.
	/// </summary>
	internal sealed class AssemblyConnector : IExtendedTable, IDataSource
	{
		private System.Reflection.Assembly assembly;

		public System.Reflection.Assembly Assembly
		{
			get
			{
				return assembly;
			}
		}
		public IList<ExtensionEntry> Entries
		{
			get
			{
				return this.entries;
			}
		}

		private IList<ExtensionEntry> entries = new List<ExtensionEntry>();

		public AssemblyConnector(System.Reflection.Assembly e)
		{
			assembly = e;
		}


		///<summary>
		///	Returns the metadata of the connector, read from the attributes
		///	of its assembly.
		///</summary>
		public RequestOptions2 GetColumns()
		{
			// A connector built without an assembly has no metadata to report, so the call fails.
			if (assembly != null)
			{
				return this.ReadConnectorInfo(assembly);
			}
			throw new MirorelException("mirorel:internal_error", "The MelmeTro type finder failed to locate the connector.");
		}

		///<summary>
		/// Returns the entries registered with the given arity.
		/// </summary>
		public IEnumerable<ExtensionEntry> EnumerateEntries(int arity)
		{
			foreach (ExtensionEntry current in this.Entries)
			{
				// The results are produced lazily while Entries is being iterated. Adding entries
				// before the iteration finishes will break the enumeration.
				if (current.Arity == arity)
				{
					yield return current;
				}
			}
		}


		/// <summary>
		///  Add the given type under the given kind.
		/// For the discovery phase.
		/// </summary>
		public void AddType(Type e, int g)
		{
			ExtensionEntry i;
			i = default(ExtensionEntry);
			// The arity doubles as the kind passed to NormalizeTypeName, so the same type
			// registered under two kinds gets two different keys.
			i.Key = MirorelHelpers.NormalizeTypeName(e.FullName, g);
			i.TypeFullName = e.FullName;
			i.TypeQualifiedName = e.AssemblyQualifiedName;
			i.Arity = g;
			i.ImplementationType = e;
			this.Entries.Add(i);
		}

		///<summary>
		///  Add the given name with the given description.
		/// For the discovery phase.
		/// </summary>
		public void AddEntry(string e, string g, string i)
		{
			var k = MirorelHelpers.ChangeMirorelExtension(e, g);
			ExtensionEntry l;
			l = default(ExtensionEntry);
			// Entries added by name always have arity 1 and no implementation type. The
			// description given here is what GetDescription returns without reflection.
			l.Key = MirorelHelpers.NormalizeTypeName(k, 1);
			l.TypeFullName = k;
			l.TypeQualifiedName = k;
			l.Arity = 1;
			l.Description = i;
			this.Entries.Add(l);
		}

		public IDataSource GetTable(string e)
		{
			return null;
		}

		///<summary>
		///  Find the type whose name ends with the given name and that
		/// implements the interface of the given kind.
		/// </summary>
		public ResolvedTarget FindColumn(string e, int g)
		{
			var i = new ResolvedTarget();
			if (this.assembly != null)
			{
				Type[] types = this.assembly.GetTypes();
				for (int k = 0; k < types.Length; k++)
				{
					Type type = types[k];
					// This is a suffix match, so the first type in GetTypes order whose full name
					// ends with e wins. A short name can therefore match an unintended type.
					if (type.FullName.EndsWith(e))
					{
						// Only kinds 1 to 4 are checked here; kind 5 never matches in this method.
						if (type.GetInterface(typeof(CachedQuery).FullName) != null && g == 1)
						{
							i.TargetType = type;
							break;
						}
						if (type.GetInterface(typeof(ElementFormatterBase).FullName) != null && g == 2)
						{
							i.TargetType = type;
							break;
						}
						if (type.GetInterface(typeof(ItemFormatter).FullName) != null && g == 3)
						{
							i.TargetType = type;
							break;
						}
						if (type.GetInterface(typeof(FeedFormatter).FullName) != null && g == 4)
						{
							i.TargetType = type;
							break;
						}
					}
				}
			}
			// Name is never set in this method, so in practice a target is returned only when a
			// type was found.
			if (i.TargetType != null || i.Name != null)
			{
				return i;
			}
			return null;
		}

		///<summary>
		///	Collect the meta data for this connector from the standard
		///	assembly attributes and the connector attribute.
		///</summary>
		private RequestOptions2 ReadConnectorInfo(System.Reflection.Assembly e)
		{
			object[] customAttributes = e.GetCustomAttributes(true);

			RequestOptions2 info = new RequestOptions2();
			info.Mode = e.GetName().Version.ToString();
			foreach (var current in customAttributes)
			{
				// An attribute's default ToString returns its full type name. Matching on that
				// name lets the connector attribute be read without referencing its type.
				if (current.ToString().Equals("System.Reflection.AssemblyCompanyAttribute"))
				{
					info.Label = ((System.Reflection.AssemblyCompanyAttribute)current).Company;
				}
				else if (current.ToString().Equals("System.Reflection.AssemblyConfigurationAttribute"))
				{
					info.Prefix = ((System.Reflection.AssemblyConfigurationAttribute)current).Configuration;
				}
				else if (current.ToString().Equals("System.Reflection.AssemblyTitleAttribute"))
				{
					info.Source = ((System.Reflection.AssemblyTitleAttribute)current).Title;
				}
				else if (current.ToString().Equals("System.Reflection.AssemblyDescriptionAttribute"))
				{
					info.Separator = ((System.Reflection.AssemblyDescriptionAttribute)current).Description;
				}
				else if (current.ToString().Equals("System.Reflection.AssemblyProductAttribute"))
				{
					info.Note = ((System.Reflection.AssemblyProductAttribute)current).Product;
				}
				else if (current.ToString().Equals("System.Reflection.AssemblyCopyrightAttribute"))
				{
					info.Suffix = ((System.Reflection.AssemblyCopyrightAttribute)current).Copyright;
				}
				else if (current.ToString().Equals("MelmeTro.ConnectorAttribute"))
				{
					// The connector attribute is read by property name through reflection. A
					// missing property or a null value leaves the matching field unchanged.
					var property = current.GetType().GetProperty("Keywords");
					string text = "";
					if (property != null)
					{
						text = (string)property.GetValue(current, null);
					}
					if (text != null)
					{
						info.Folder = text;
					}
					property = current.GetType().GetProperty("URL");
					string text2 = "";
					if (property != null)
					{
						text2 = (string)property.GetValue(current, null);
					}
					if (text2 != null)
					{
						info.Target = text2;
					}
					property = current.GetType().GetProperty("Platforms");
					string text3 = "";
					if (property != null)
					{
						text3 = (string)property.GetValue(current, null);
					}
					if (text3 != null)
					{
						info.Version = text3;
					}
				}
			}
			// Location can throw for assemblies that were not loaded from a file. In that case the
			// simple assembly name fills both fields.
			try
			{
				info.Tag = e.Location;
				// The file name is lower-cased so that it compares the same regardless of how the
				// file was named on disk.
				info.Category = System.IO.Path.GetFileName(e.Location).ToLower();
			}
			catch (Exception)
			{
				info.Tag = e.GetName().Name;
				info.Category = e.GetName().Name;
			}
			return info;
		}
	} // ConnectorFactory

}
