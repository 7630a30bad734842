using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceProcess;

namespace EvdeFen.SQLBroker
{
	/// <summary>
	/// The Windows services that run the gateway's services: each gateway service has one, named
	/// by GetWindowsServiceName. Start types are the gateway's numbers (0 automatic, 1 manual,
	/// 2 disabled); -1 means none was obtained. Services are created, reconfigured and deleted with
	/// the system's sc.exe, as the service control manager's own tool.
	/// </summary>
	internal static class ServiceOperations
	{
		private const string WindowsServicePrefix = "EvdeFenSQLBroker_";
		private static readonly string[] StartTypeNames = new string[] { "auto", "demand", "disabled" };

		public static string GetWindowsServiceName(string name)
		{
			return WindowsServicePrefix + name;
		}

		/// <summary>
		/// The Windows services of the gateway, by their Windows names.
		/// </summary>
		public static IList<string> GetBrokerWinServices()
		{
			List<string> names = new List<string>();
			foreach (ServiceController service in ServiceController.GetServices())
			{
				if (service.ServiceName.StartsWith(WindowsServicePrefix, StringComparison.OrdinalIgnoreCase))
				{
					names.Add(service.ServiceName);
				}
			}
			return names;
		}

		public static bool IsInstalled(string serviceName)
		{
			foreach (ServiceController service in ServiceController.GetServices())
			{
				if (string.Equals(service.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A service that is not installed counts as Stopped.
		/// </summary>
		public static ServiceControllerStatus GetServiceStatus(string serviceName)
		{
			if (!IsInstalled(serviceName))
			{
				return ServiceControllerStatus.Stopped;
			}
			using (ServiceController service = new ServiceController(serviceName))
			{
				return service.Status;
			}
		}

		public static void StartService(string serviceName)
		{
			using (ServiceController service = new ServiceController(serviceName))
			{
				service.Start();
			}
		}

		public static void StopService(string serviceName)
		{
			using (ServiceController service = new ServiceController(serviceName))
			{
				service.Stop();
			}
		}

		/// <summary>
		/// Stops the service when it runs, waits until it has stopped and deletes it.
		/// </summary>
		public static void StopAndDeleteWindowService(string serviceName)
		{
			using (ServiceController service = new ServiceController(serviceName))
			{
				if (service.Status != ServiceControllerStatus.Stopped)
				{
					service.Stop();
					service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
				}
			}
			RunServiceControl("delete \"" + serviceName + "\"");
		}

		/// <summary>
		/// Creates the Windows service that runs this program for the named service, with the
		/// start type's name from GetStartTypeName.
		/// </summary>
		public static void InstallService(string serviceName, string startTypeName)
		{
			string program = Process.GetCurrentProcess().MainModule.FileName;
			RunServiceControl("create \"" + serviceName + "\" binPath= \"\\\"" + program + "\\\" -service \\\"" + serviceName + "\\\"\" start= " + startTypeName);
		}

		public static string GetStartTypeName(int startType)
		{
			return StartTypeNames[startType];
		}

		/// <summary>
		/// The start type of a service's start mode as the management interface names it (Auto,
		/// Manual, Disabled).
		/// </summary>
		public static int GetStartType(string startMode)
		{
			if (string.Equals(startMode, "Auto", StringComparison.OrdinalIgnoreCase))
			{
				return 0;
			}
			if (string.Equals(startMode, "Manual", StringComparison.OrdinalIgnoreCase))
			{
				return 1;
			}
			if (string.Equals(startMode, "Disabled", StringComparison.OrdinalIgnoreCase))
			{
				return 2;
			}
			return -1;
		}

		/// <summary>
		/// The start type of the gateway service's Windows service; -1 when it is not installed.
		/// </summary>
		public static int GetWindowsServiceStartType(string name)
		{
			string serviceName = GetWindowsServiceName(name);
			if (!IsInstalled(serviceName))
			{
				return -1;
			}
			using (ServiceController service = new ServiceController(serviceName))
			{
				switch (service.StartType)
				{
					case ServiceStartMode.Automatic:
						return 0;
					case ServiceStartMode.Manual:
						return 1;
					case ServiceStartMode.Disabled:
						return 2;
				}
			}
			return -1;
		}

		public static void SetWindowServiceStartType(string name, int startType)
		{
			RunServiceControl("config \"" + GetWindowsServiceName(name) + "\" start= " + GetStartTypeName(startType));
		}

		private static void RunServiceControl(string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo("sc.exe", arguments);
			info.CreateNoWindow = true;
			info.UseShellExecute = false;
			using (Process process = Process.Start(info))
			{
				process.WaitForExit();
				if (process.ExitCode != 0)
				{
					throw new InvalidOperationException("sc.exe " + arguments + ": " + process.ExitCode);
				}
			}
		}
	}
}
