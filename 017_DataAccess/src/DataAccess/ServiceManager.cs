/*
 * Starts or stops a list of Windows services and blocks the caller until each reaches the wanted
 * status or about seven seconds pass. Configure records the configured service names. IsValidList
 * installs missing services and starts them, and IsValidSet stops them. Both then give a copied
 * pending list to a timer whose callback, OnTimerTick, polls status, drops services that reached
 * targetStatus and signals waitEvent with a result. The two operations share state and
 * targetStatus and are serialised on state.SyncRoot. GetErrors reports which configured services
 * are running.
 */
using System;
using EvdeFen.SQLBroker;
using MelmeTro.core;
using System.Collections.Generic;
using System.Threading;
using static prirolor.CommunitySqliteDataAccess;
using System.ServiceProcess;
using Timer = System.Threading.Timer;
using System.Configuration.Install;
using System.Collections;
using System.Diagnostics;
using System.Management;
using Microsoft.Win32;
using DataAccess;
using System.Windows.Forms;
namespace DataAccess
{
	internal sealed class ServiceManager : ISettingsValidator
	{
		/// <summary>
		/// Set once by the static constructor, after the resource resolver has been registered.
		/// </summary>
		public static string ServiceLookupKey;

		private ServiceControllerStatus currentStatus;

		/// <summary>
		/// The status OnTimerTick compares each pending service against: Running for IsValidList,
		/// Stopped for IsValidSet.
		/// </summary>
		private ServiceControllerStatus targetStatus;

		private SQLBrokerSettings settings;

		private AutoResetEvent waitEvent;

		/// <summary>
		/// Shared with the timer callback: Result is 0 while waiting, 1 when every pending service
		/// reached targetStatus, and 2 on timeout.
		/// </summary>
		private ServiceWaitState state;

		static ServiceManager()
		{
			QueryNormalizer2.RegisterResourceResolver();
			ServiceLookupKey = DaemonDataSourceFactory.ResolveName('(', 1, 1485167062, typeof(AttributedResultSet));
		}

		public ServiceManager()
		{
			state = new ServiceWaitState();
			state.Result = 0;
			object obj = new object();
			state.SyncRoot = obj;
			// Created unsignalled, so WaitOne blocks until OnTimerTick calls Set.
			waitEvent = new AutoResetEvent(false);
		}

		public void Configure(SQLBrokerSettings A_0, TraceListener A_1)
		{
			settings = A_0;
			// Replaces any earlier list, so GetErrors reflects only the most recent Configure
			// call.
			state.ServiceNames = new List<string>();
			foreach (SQLBrokerServiceInfo service in A_0.Services)
			{
				state.ServiceNames.Add(service.Name);
			}
		}

		public bool IsValidName(string A_0)
		{
			// True only when the service is Running at the moment of the query.
			return EvdeFen.SQLBroker.ServiceOperations.GetServiceStatus(EvdeFen.SQLBroker.ServiceOperations.GetWindowsServiceName(A_0)) == ServiceControllerStatus.Running;
		}

		public bool IsValidList(IList<string> A_0)
		{
			lock (state.SyncRoot)
			{
				try
				{
					targetStatus = ServiceControllerStatus.Running;
					foreach (string item in A_0)
					{
						TraceLog.WriteInformation(MelmeTro.core.SQLBrokerExceptions.LocalizedMessage(MelmeTro.core.ConnectionOption.DecodeString(0, 1116062388, 3), item), new object[0]);
						// Runs before the status read and StartService, so a service that is not
						// installed gets installed first.
						EnsureInstalled(item);
						currentStatus = EvdeFen.SQLBroker.ServiceOperations.GetServiceStatus(EvdeFen.SQLBroker.ServiceOperations.GetWindowsServiceName(item));
						EvdeFen.SQLBroker.ServiceOperations.StartService(EvdeFen.SQLBroker.ServiceOperations.GetWindowsServiceName(item));
					}
					// Result is reset before the timer starts, so a 1 or 2 left over from an
					// earlier call cannot end this wait.
					state.Result = 0;
					// A copy, so the callback's RemoveAt calls leave the caller's list unchanged.
					state.Pending = new List<string>(A_0) as List<string>;
					state.StartTime = DateTime.Now;
					// The first tick comes after 1000 ms and then every 250 ms, on a thread-pool
					// thread.
					state.Timer = new Timer(OnTimerTick, waitEvent, 1000, 250) as Timer;
					waitEvent.WaitOne();
					return state.Result == 1;
				}
				catch (Exception ex)
				{
					TraceLog.WriteCritical(MelmeTro.core.SQLBrokerExceptions.LocalizedMessage(TDS.Core.TDS_Token.DecodeCachedString(typeof(DataRowWriter), 0, 1094142654), ex.Message));
					return false;
				}
				finally
				{
					if (state.Timer != null)
					{
						// Disposed on every exit, including exceptions, so polling does not
						// continue after the method returns.
						state.Timer.Dispose();
					}
					state.Timer = null;
				}
			}
		}

		public bool IsValidSet(IList<string> A_0)
		{
			lock (state.SyncRoot)
			{
				try
				{
					targetStatus = ServiceControllerStatus.Stopped;
					// Unlike IsValidList, the timeout clock starts before the stop requests are
					// sent.
					state.StartTime = DateTime.Now;
					foreach (string item in A_0)
					{
						EvdeFen.SQLBroker.ServiceOperations.StopService(EvdeFen.SQLBroker.ServiceOperations.GetWindowsServiceName(item));
					}
					state.Result = 0;
					state.Pending = new List<string>(A_0) as List<string>;
					state.Timer = new Timer(OnTimerTick, waitEvent, 1000, 250) as Timer;
					waitEvent.WaitOne();
					return state.Result == 1;
				}
				catch (Exception ex)
				{
					TraceLog.WriteCritical(MelmeTro.core.SQLBrokerExceptions.LocalizedMessage(TDS.Core.TDS_Token.DecodeCachedString(typeof(ColumnQualifier), 7, 1094142649), ex.Message));
					return false;
				}
				finally
				{
					if (state.Timer != null)
					{
						state.Timer.Dispose();
					}
					state.Timer = null;
				}
			}
		}

		public List<string> GetErrors()
		{
			List<string> list = new List<string>();
			foreach (string item in state.ServiceNames)
			{
				// For example, with configured names A and B and only B running, the result is
				// [B].
				if (EvdeFen.SQLBroker.ServiceOperations.GetServiceStatus(EvdeFen.SQLBroker.ServiceOperations.GetWindowsServiceName(item)) == ServiceControllerStatus.Running)
				{
					list.Add(item);
				}
			}
			return list as List<string>;
		}

		private void OnTimerTick(object A_0)
		{
			AutoResetEvent autoResetEvent = (AutoResetEvent)A_0;
			ServiceControllerStatus serviceControllerStatus = ServiceControllerStatus.Stopped;
			// The loop walks backwards so that RemoveAt does not skip the next element.
			for (int num = state.Pending.Count - 1; num >= 0; num--)
			{
				object obj = state.Pending[num];
				serviceControllerStatus = EvdeFen.SQLBroker.ServiceOperations.GetServiceStatus(EvdeFen.SQLBroker.ServiceOperations.GetWindowsServiceName(obj as string));
				if (serviceControllerStatus != targetStatus)
				{
					continue;
				}
				currentStatus = serviceControllerStatus;
				state.Pending.RemoveAt(num);
				if (currentStatus == ServiceControllerStatus.Running)
				{
					TraceLog.WriteInformation(MelmeTro.core.SQLBrokerExceptions.LocalizedMessage(ResponseParser.DecodeStringFromTable(0, 851928363, 'u'), obj as string), new object[0]);
				}
				else if (currentStatus == ServiceControllerStatus.Stopped)
				{
					TraceLog.WriteInformation(MelmeTro.core.SQLBrokerExceptions.LocalizedMessage(MelmeTro.core.ConnectionOption.DecodeString(8, 1116062407, 0), (string)obj), new object[0]);
				}
			}
			// Ticks that fire after a result is set, but before the timer is disposed, do nothing.
			if (state.Result == 1 || state.Result == 2)
			{
				return;
			}
			if (state.Pending.Count == 0)
			{
				state.Result = 1;
				autoResetEvent.Set();
				state.Pending.Clear();
				return;
			}
			TimeSpan timeSpan = DateTime.Now - state.StartTime;
			// Ticks run near 1000, 1250 … ms, so the first elapsed time past 7000 ms is about 7250
			// ms, and the wait ends there with Result 2.
			if (timeSpan.TotalMilliseconds <= 7000.0)
			{
				return;
			}
			state.Result = 2;
			autoResetEvent.Set();
			TraceLog.WriteCritical(MelmeTro.core.SQLBrokerExceptions.LocalizedMessage(MIMEPart.DecodeString(null, 2, '8', 278940627)));
			// Logs the target and the actual status of each service that never reached it.
			foreach (string item in state.Pending)
			{
				serviceControllerStatus = EvdeFen.SQLBroker.ServiceOperations.GetServiceStatus(EvdeFen.SQLBroker.ServiceOperations.GetWindowsServiceName(item));
				TraceLog.WriteCritical(MelmeTro.core.SQLBrokerExceptions.LocalizedMessage(StringResolver.DecodeString(1L, null, 994082951, 4), targetStatus.ToString(), serviceControllerStatus));
			}
		}

		private void EnsureInstalled(string A_0)
		{
			if (!EvdeFen.SQLBroker.ServiceOperations.IsInstalled(EvdeFen.SQLBroker.ServiceOperations.GetWindowsServiceName(A_0)))
			{
				object value = null;
				// The start type comes from the first settings entry whose name matches, ignoring
				// case; with no match, null is passed.
				if (settings != null)
				{
					foreach (SQLBrokerServiceInfo service in settings.Services)
					{
						if (MelmeTro.core.Utilities.EqualIgnoreCase(A_0, service.Name))
						{
							value = EvdeFen.SQLBroker.ServiceOperations.GetStartTypeName(service.StartupType);
							break;
						}
					}
				}
				EvdeFen.SQLBroker.ServiceOperations.InstallService(A_0, (string)value);
			}
		}
	}
}
