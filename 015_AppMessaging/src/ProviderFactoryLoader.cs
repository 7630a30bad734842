/*
 * Loads the named assembly and scans its exported types for a public static field named Instance,
 * declared on the type itself, whose type derives from DbProviderFactory. It returns the first
 * such field whose value is not null. If none is found, it throws a ConnectionException built by
 * ErrorFactory2.
 */
using System.Data.Common;
using System.Reflection;

namespace App.Messaging
{
	internal static class ProviderFactoryLoader
	{
		public static DbProviderFactory LoadProviderFactory(string assemblyName)
		{
			Assembly a = Assembly.Load(assemblyName);
			if (a != null)
			{
				foreach (System.Type t in a.GetExportedTypes())
				{
					FieldInfo fieldInfo = t.GetField("Instance", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Static);
					if (fieldInfo != null && fieldInfo.FieldType.IsSubclassOf(typeof(DbProviderFactory)))
					{
						object obj = fieldInfo.GetValue(null);
						if (obj != null)
						{
							return (DbProviderFactory)obj;
						}
					}
				}
			}
			throw ErrorFactory2.Create("ConnectionException", "DbProviderFactories does not exist in Xamarin.", new object[0]);
		}
	}
}
