/*
 * Sets a ServiceInstaller's ServiceName; the static constructor registers the resource resolver
 * before first use.
 */
using System.ServiceProcess;
using DataAccess;

namespace DataAccess
{
	internal sealed class ServiceConfigurator
	{
		static ServiceConfigurator()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static void ApplyServiceName<T0, T1>(T1 installer, T0 name, short code1, short code2) where T0 : class where T1 : ServiceInstaller
		{
			// The as-cast gives null when name is not a string, so ServiceName is then set to null
			// rather than throwing.
			installer.ServiceName = name as string;
		}
	}
}
