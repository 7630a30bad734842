/*
 * Runs Windows service administration tasks for one service name and installer path, handed out as
 * a single lock-guarded instance by GetInstance. The start, stop and restart methods use
 * ServiceController and wait bounded times for the target status. While _isNTOS is set,
 * StartService first reinstalls the service through InstallService, which removes any existing
 * registration before calling ManagedInstallerClass.InstallHelper with the install path. The
 * overload that takes an array then appends arguments to the service's Application registry value
 * and sets DelayedAutostart. CreateCertificate configures a CertificateBuilder and returns the
 * encoded certificate.
 */
using System;
using System.Configuration.Install;
using System.Collections;
using Microsoft.Win32;
using System.Reflection;
using System.ServiceProcess;
using DataAccess;

namespace MelmeTro.core
{
	public class InternalWinAdminTaskExecutor : MIRORELServer.IWinAdminTaskExecutor
	{
		/// <summary>
		/// Gates the reinstall step in StartService; it starts true and nothing here changes it.
		/// </summary>
		private static bool _isNTOS=true;
		private string _serviceName;
		private static readonly object lockObj = new object();
		private static InternalWinAdminTaskExecutor _instance = null;
		private string _installPath;

		private InternalWinAdminTaskExecutor(string svcName, string installPath)
		{
			_serviceName = svcName;
			_installPath = installPath;
		}

		public void SetRestarting(bool isRestarting)
		{

		}

		public string CreateCertificate(string subject, int serialNumber,
			int keysize, string signAlg, int expireDays)
		{
			CertificateBuilder authProvider = new CertificateBuilder(null, new object());
			try
			{
				authProvider.GetSetting("");
				authProvider.setCert(new Certificate());
				authProvider.setCertStoreType(1);
				authProvider.getCert().setStoreName("");
				authProvider.getCert().setStorePassword("");
				authProvider.setExpireDays (expireDays);
				bool validKeySize = keysize >= 2048;
				if (validKeySize)
				{
					authProvider.GetSetting("");
				}

				authProvider.GetSetting("" + keysize);
				authProvider.GetSetting("" + signAlg);
				authProvider.setSigAlg (signAlg);
				authProvider.createCert (subject, serialNumber);
				// Any exception from the builder reaches the caller once the finally block has
				// run.
				string response = authProvider.getCert().getEncoded();
				return response;
			}
			finally
			{
				authProvider.GetSetting("");
			}
		}


		public void StopService()
		{
			ServiceController svcController = new ServiceController(_serviceName);

			if(svcController.Status == ServiceControllerStatus.Running)
			{
				svcController.Stop();
				// WaitForStatus throws a timeout exception if the service has not stopped within 5
				// seconds; a service that is not Running is left alone.
				svcController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(5));
			}
		}

		public void RestartService()
		{
			ServiceController svcController = new ServiceController(_serviceName);

			if(svcController.Status == ServiceControllerStatus.Running)
			{
				svcController.Stop();
				svcController.WaitForStatus (ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(5));
			}

			// Start is called whatever the earlier state was, so RestartService also starts a
			// service that was already stopped; the wait allows 10 seconds.
			svcController.Start();
			svcController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
		}

		public void StartService()
		{
			if(_isNTOS)
				InstallService();

			ServiceController svcController = new ServiceController(_serviceName);

			// Any other status, including pending ones, skips both the start and the wait.
			if(svcController.Status == ServiceControllerStatus.Stopped)
			{
				svcController.Start();
				svcController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(40));
			}
		}

		public void InstallService()
		{
			try
			{
				ServiceController sc = new ServiceController(_serviceName);
				// Reading DisplayName throws when no such service exists, which lands in the catch
				// block and installs without uninstalling first.
				_serviceName = sc.ServiceName;

				if(sc.DisplayName.Length > 0)
					UninstallService();

				string[] installParams = new string[2];
				installParams[0] = "-InstallServiceName=";
				installParams[1] = _installPath;
				ManagedInstallerClass.InstallHelper(installParams);
			}
			catch(Exception e)
			{
				string[] installParams = new string[2];
				installParams[0] = "-InstallServiceName=";
				installParams[1] = _installPath;
				ManagedInstallerClass.InstallHelper(installParams);
			}
		}

		public void InstallService(string[] startArgs)
		{
			try
			{
				InstallService();

				// OpenSubKey returns null when the key is missing, which skips both registry
				// updates.
				RegistryKey serviceKey = Registry.LocalMachine.OpenSubKey ("System\\CurrentControlSet\\Services\\" + _serviceName, true);

				if (serviceKey != null && serviceKey.GetValue ("Application") != null)
				{
					string args = serviceKey.GetValue ("Application") as string;
					// Example: an Application value "svc.exe" with startArgs {"-a", "-b"} becomes
					// "svc.exe -a -b"; a null array leaves the value unchanged.
					if (startArgs != null)
					{
						for (IEnumerator e = startArgs.GetEnumerator();
							e.MoveNext();)
						{
							args = args + " " + e.Current;
						}

						serviceKey.SetValue ("Application", args);
					}
				}

				if (serviceKey != null)
				{
					// Written as DWORD 1 whenever the key exists, even when it has no Application
					// value.
					serviceKey.SetValue ("DelayedAutostart", 1, RegistryValueKind.DWord);
				}
			}
			catch(Exception e)
			{
				// Failures are logged as critical and not rethrown, so callers get no exception.
				TraceLog.WriteCritical (e.Message);
			}
		}

		public void UninstallService()
		{
			try
			{
				// A stop failure or timeout skips the uninstall and is only logged as a verbose
				// message.
				StopService();

				string[] installParams = new string[3];
				installParams[0] = "-u";
				installParams[1] = "-InstallServiceName=";
				installParams[2] = _installPath;
				ManagedInstallerClass.InstallHelper(installParams);
			}
			catch(Exception e)
			{
				TraceLog.WriteVerbose("StopService failed: " + e.Message);
			}
		}

		public static MIRORELServer.IWinAdminTaskExecutor GetInstance()
		{
			// The lock makes concurrent first calls create one instance, bound to the name
			// MIRORELService and this assembly's file path as installer path.
			lock (lockObj)
			{
				if (_instance == null)
				{
					_instance = new InternalWinAdminTaskExecutor ("MIRORELService", Assembly.GetExecutingAssembly ().Location);
				}
				return _instance;
			}
		}
	}
}
