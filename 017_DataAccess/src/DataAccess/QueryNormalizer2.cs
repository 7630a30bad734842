using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace DataAccess {
    internal sealed partial class QueryNormalizer2
    {
        private static int resolverRegistered;

        /// <summary>
        /// Hooks ResolveAssembly into the application domain; only the first of the many static
        /// constructors that call this adds the handler.
        /// </summary>
        internal static void RegisterResourceResolver()
        {
            if (Interlocked.Exchange(ref resolverRegistered, 1) == 0)
            {
                AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
            }
        }

        internal static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            return (Assembly)LoadEmbeddedAssembly(null, 205, "c00f109b-aa09-47e5-b891-dfba1a97b028", 27736, null, args, 4, typeof(AssemblyMarker));
        }

        /// <summary>
        /// Serves the requested assembly from the manifest resource of that name beside the marker
        /// type; without such a resource the request is left unresolved.
        /// </summary>
        private static object LoadEmbeddedAssembly(object a, int b, string resourceName, int c, object d, ResolveEventArgs args, int e, Type marker)
        {
            using (Stream stream = marker.Assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    return null;
                }
                MemoryStream image = new MemoryStream();
                stream.CopyTo(image);
                Assembly assembly = Assembly.Load(image.ToArray());
                return new AssemblyName(args.Name).Name == assembly.GetName().Name ? assembly : null;
            }
        }
    }
}
