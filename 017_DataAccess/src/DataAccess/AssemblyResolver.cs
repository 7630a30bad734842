using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace DataAccess
{
	/// <summary>
	/// Provides methods for creating <see cref="T:DataAccess.IQueryResolver" /> instances.
	/// </summary>
	internal sealed partial class AssemblyResolver : IQueryResolver
	{
		private TypeRegistry loader;

		private ErrorReporter logger;

		/// <summary>
		/// Initializes a new instance of <see cref="T:DataAccess.AssemblyResolver" />.
		/// </summary>
		/// <param name="appBasePath">Application base path.</param>
		/// <param name="logger">The logger instance.</param>
		public AssemblyResolver(string appBasePath, ErrorReporter logger)
		{
			this.logger = logger;
			this.loader = new TypeRegistry(logger);
			this.Initialize(appBasePath);
		}

		/// <summary>
		/// Creates a new <see cref="T:DataAccess.IQueryResolver" /> instance.
		/// </summary>
		/// <param name="assemblyNameOrPath">Assembly name or full path.</param>
		/// <returns>Returns a valid instance, or <c>null</c> if it was not possible to create one.</returns>
		public IQueryResolver Resolve(string assemblyNameOrPath)
		{
			if (string.IsNullOrWhiteSpace(assemblyNameOrPath))
			{
				return null;
			}
			Assembly assembly = null;
			AssemblyName assemblyName = null;
			Exception ex = null;
			try
			{
				// A name that happens to match an existing file is loaded from disk first; a
				// failure here is kept as the first error and the name is retried as a display
				// name below.
				if (File.Exists(assemblyNameOrPath))
				{
					assembly = Assembly.LoadFrom(assemblyNameOrPath);
					assemblyName = assembly.GetName();
				}
			}
			catch (Exception ex2)
			{
				ex = ex2;
			}
			if (assemblyName == null)
			{
				try
				{
					assemblyName = new AssemblyName(assemblyNameOrPath);
				}
				catch
				{
					// Input that is neither an existing file nor a valid display name gets one
					// more LoadFrom attempt, so its error is kept only if nothing failed earlier.
					try
					{
						assembly = Assembly.LoadFrom(assemblyNameOrPath);
						assemblyName = assembly.GetName();
					}
					catch (Exception ex3)
					{
						// Only the first failure is logged, so the most specific cause from the
						// earliest attempt wins over later fallbacks.
						if (ex == null)
						{
							ex = ex3;
						}
					}
				}
			}
			try
			{
				if (assemblyName != null)
				{
					// A resolver already registered for this name is reused instead of loading the
					// assembly again.
					IQueryResolver assemblyContext = this.loader.LoadByName(assemblyName) as IQueryResolver;
					if (assemblyContext != null)
					{
						return assemblyContext;
					}
				}
				if (assembly == null)
				{
					// Reached only when no assembly was loaded from disk; if assemblyName is also
					// null, Assembly.Load throws and the error path below logs it.
					assembly = Assembly.Load(assemblyName);
				}
				return this.CreateResolver(assembly);
			}
			catch (Exception ex4)
			{
				if (ex == null)
				{
					ex = ex4;
				}
			}
			// Every failure path ends here, so callers get null and never an exception.
			ErrorReporter logger = this.logger;
			if (logger != null)
			{
				logger.LogException("Unable to create assembly context for \"" + assemblyNameOrPath + '"', ex);
			}
			return null;
		}

		/// <summary>
		/// Creates a new or returns an existing <see cref="T:DataAccess.MethodResolver" /> instance.
		/// </summary>
		/// <param name="assemblyPath">Type name or assembly path.</param>
		/// <param name="index">Index of the registered entry.</param>
		/// <returns>Returns a valid instance, or <c>null</c> if it was not possible to create one.</returns>
		public MethodResolver ResolveWithIndex(string assemblyPath, int index)
		{
			object entry = this.loader.GetEntry(assemblyPath, index);
			// An entry that is not a MethodResolver, including null, falls back to treating the
			// path as a type name, matched case-insensitively and without throwing when it is not
			// found.
			if (!(entry is MethodResolver))
			{
				try
				{
					Type assemblyType = Type.GetType(assemblyPath, false, true);
					if (assemblyType != null)
					{
						MethodResolver resolver = new MethodResolver();
						entry = resolver;
						resolver.TargetType = assemblyType;
						// The containing assembly is catalogued as a side effect; the return value
						// is ignored.
						this.CreateResolver(resolver.TargetType.Assembly);
					}
				}
				catch (TypeLoadException)
				{
				}
			}
			// Still null when the type cannot be found, and this cast throws if the registry
			// returned an object of another type.
			return (MethodResolver)entry;
		}

		/// <summary>
		/// Runs every probing step with <see cref="M:DataAccess.AssemblyResolver.CreateResolver(System.Reflection.Assembly)" />.
		/// </summary>
		public void InvokeAllHandlers()
		{
			this.ProbeLoadedPaths(new AssemblyResolver.ResultHandler(this.CreateResolver));
			this.ProbeSearchPaths(new AssemblyResolver.ResultHandler(this.CreateResolver));
			this.ProbeAdditionalPaths(new AssemblyResolver.ResultHandler(this.CreateResolver));
		}

		/// <summary>
		/// Probes the assemblies found in the given base path.
		/// </summary>
		/// <param name="probePath">Path for probing.</param>
		public void Initialize(string probePath)
		{
			// A null or empty base path skips all probing, including the search paths.
			if (probePath != null && probePath.Length != 0)
			{
				// The shared probing steps run before the base folder is scanned.
				this.InvokeAllHandlers();
				this.ProbePaths(Directory.GetFiles(probePath, "*"), new AssemblyResolver.ResultHandler(this.CreateResolver));
				// The pattern "dll" has no wildcard, so it matches only a file named exactly that;
				// any such file was already covered by the "*" scan.
				this.ProbePaths(Directory.GetFiles(probePath, "dll"), new AssemblyResolver.ResultHandler(this.CreateResolver));
			}
		}

		/// <summary>
		/// Internal helper that loops-through each path and performs the operation
		/// via <paramref name="invoker" />.
		/// </summary>
		/// <param name="paths">Paths to probe.</param>
		/// <param name="invoker">The target invocation.</param>
		private void ProbePaths(IList<string> paths, AssemblyResolver.ResultHandler invoker)
		{
			IEnumerator<string> enumerator = paths.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					string text = enumerator.Current;
					try
					{
						// Each file is loaded on its own so that one unloadable file, such as a
						// non-assembly, is logged without stopping the rest.
						invoker(Assembly.LoadFrom(text));
					}
					catch (Exception ex)
					{
						ErrorReporter logger = this.logger;
						if (logger != null && text != null)
						{
							logger.LogException(string.Concat("Unable to locate path \"", text, "\""), ex);
						}
					}
				}
			}
			finally
			{
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}

		/// <summary>
		/// Internal helper that probes each private search path of the application domain
		/// and invokes the <paramref name="invoker" />.
		/// </summary>
		/// <param name="invoker">The target invocation.</param>
		private void ProbeSearchPaths(AssemblyResolver.ResultHandler invoker)
		{
			string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
			string text = AppDomain.CurrentDomain.RelativeSearchPath;
			if (text != null)
			{
				// Private search paths are semicolon separated; relative entries are taken from
				// the application base folder.
				string[] array = text.Split(new char[] { ';' });
				foreach (string text2 in array)
				{
					string text3 = text2;
					if (!Path.IsPathRooted(text2))
					{
						text3 = Path.Combine(baseDirectory, text2);
					}
					// A missing or unreadable folder is logged and skipped so the remaining search
					// paths are still probed.
					try
					{
						this.ProbePaths(Directory.GetFiles(text3, "*"), invoker);
						this.ProbePaths(Directory.GetFiles(text3, "dll"), invoker);
					}
					catch (Exception ex)
					{
						ErrorReporter logger = this.logger;
						if (logger != null)
						{
							logger.LogException("Unable to process base path; this may indicate a misconfigured app.config file", ex);
						}
					}
				}
			}
		}

		private void ProbeAdditionalPaths(AssemblyResolver.ResultHandler invoker)
		{
		}

		private void ProbeLoadedPaths(AssemblyResolver.ResultHandler invoker)
		{
		}

		internal delegate IQueryResolver ResultHandler(Assembly assembly);

		/// <summary>
		/// Internal helper that creates a new <see cref="T:DataAccess.IQueryResolver" /> instance
		/// for the <paramref name="assemblyReference" />.
		/// </summary>
		/// <param name="assemblyReference">The assembly reference.</param>
		/// <returns>Returns a <see cref="T:DataAccess.IQueryResolver" /> for the assembly.</returns>
		private IQueryResolver CreateResolver(Assembly assemblyReference)
		{
			IQueryResolver result;
			try
			{
				result = this.loader.CatalogAssembly(assemblyReference);
			}
			catch (Exception ex)
			{
				ErrorReporter logger = this.logger;
				if (logger != null && assemblyReference != null)
				{
					logger.LogException(string.Concat("Unable to create assembly context for \"", assemblyReference.FullName, "\""), ex);
				}
				// The failure is logged here and rethrown, so callers decide whether it ends
				// probing; ProbePaths logs it a second time under the file path.
				throw;
			}
			return result;
		}
	}
}
