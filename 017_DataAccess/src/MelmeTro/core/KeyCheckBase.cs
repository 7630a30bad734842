/*
 * Supplies an overridable no-op key check and a service-name lookup, with a one-time registration
 * when the class is first used.
 */
using System.ServiceProcess;
using DataAccess;

namespace MelmeTro.core
{
    internal class KeyCheckBase
    {
        public virtual void DoKeyCheck(EvdeFenConnection connectionObj)
        {
        }

        public KeyCheckBase()
        {
        }

        static KeyCheckBase()
        {
            // The runtime runs this once, before the class is first used.
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal static string GetServiceName<T0>(T0 controller, char first, char second) where T0 : ServiceController
        {
            return controller.ServiceName;
        }
    }
}
