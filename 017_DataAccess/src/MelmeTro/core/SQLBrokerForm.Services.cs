/*
 * Settings handling for the broker form: BindSettings rebuilds the log panel when settings have
 * changed and applies them once after initialization, while SyncListenerPorts and ValidateServices
 * check the listed services for port clashes and required fields. SaveAndApplyServices writes the
 * collected settings, aligns the Windows service startup types, and removes broker Windows
 * services that are no longer listed. It runs only while isConnected is set and clears it after a
 * save with no errors.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using DataAccess;
using EvdeFen.SQLBroker;
using MelmeTro.core;

namespace MelmeTro.core
{
	public partial class SQLBrokerForm : Form
	{
		private void BindSettings(SQLBrokerSettings a)
		{
			bool flag = this.isDirty;
			if (flag)
			{
				bool runAsService = a.Advanced.RunAsService;
				if (runAsService)
				{
					this.brokerContext.logPanel = new ServiceManager();
				}
				else
				{
					this.brokerContext.logPanel = new TraceFilterSet();
				}
				this.brokerContext.logPanel.Configure(a, this.brokerSession);
				this.SetSecondaryMenuEnabled();
				this.SyncListenerPorts();
			}
			this.isDirty = false;
			bool flag2 = this.isInitialized;
			if (flag2)
			{
				this.isInitialized = false;
				bool flag3 = a != null;
				if (flag3)
				{
					this.ApplySettings(a);
				}
			}
		}
		private SQLBrokerForm.ServiceItem GetSelectedService()
		{
			// Returns the first selected row, or null when nothing is selected or the row is not a
			// ServiceItem.
			SQLBrokerForm.ServiceItem serviceItem = null;
			bool flag = this.serviceListView.SelectedItems.Count > 0;
			if (flag)
			{
				serviceItem = (this.serviceListView.SelectedItems[0] as SQLBrokerForm.ServiceItem);
			}
			else
			{
				serviceItem = null;
			}
			return serviceItem as SQLBrokerForm.ServiceItem;
		}
		private void SyncListenerPorts()
		{
			// The list stays parallel to Items so IndexOf yields the row of the first service
			// using a port; duplicates push -1 to keep the positions aligned.
			List<int> list = new List<int>();
			for (int i = 0; i < this.serviceListView.Items.Count; i++)
			{
				SQLBrokerForm.ServiceItem serviceItem = this.serviceListView.Items[i] as SQLBrokerForm.ServiceItem;
				bool flag = list.Contains(serviceItem.Service.LocalPort);
				if (flag)
				{
					serviceItem.Kind = 1;
					SQLBrokerForm.ServiceItem serviceItem2 = this.serviceListView.Items[list.IndexOf(serviceItem.Service.LocalPort)] as SQLBrokerForm.ServiceItem;
					serviceItem2.Kind = 1;
					list.Add(-1);
				}
				else
				{
					list.Add(serviceItem.Service.LocalPort);
					serviceItem.Kind = 0;
				}
			}
		}
		private bool ValidateServices()
		{
			bool flag = false;
			string text = ResponseParser.DecodeStringAlternate(2, 333513040, '5');
			bool flag2 = false;
			bool flag3 = false;
			// One pass records whether any service is exposed on the gateway and whether any has
			// the matched service type.
			for (int i = 0; i < this.serviceListView.Items.Count; i++)
			{
				SQLBrokerForm.ServiceItem serviceItem = this.serviceListView.Items[i] as SQLBrokerForm.ServiceItem;
				bool flag4 = serviceItem.Service.ExposeOnGateway;
				if (flag4)
				{
					flag3 = true;
				}
				bool flag5 = Utilities.EqualIgnoreCase(serviceItem.Service.ServiceType, ResponseParser.DecodeStringAlternate(7, 333516964, 'H'));
				if (flag5)
				{
					flag2 = true;
				}
			}
			bool flag6 = flag3 && string.IsNullOrEmpty(this.fingerprintTextBox.Text);
			if (flag6)
			{
				flag = true;
				text += SQLBrokerExceptions.LocalizedMessage(MIMEPart.DecodeString(null, 3, 'V', 278940361), new object[0]);
			}
			bool flag7 = flag2 && string.IsNullOrEmpty(this.brokerContext.fileNameTextBox.Text);
			if (flag7)
			{
				flag = true;
				// A separator is added only if text already holds something, so both messages read
				// as one block.
				bool flag8 = !string.IsNullOrEmpty(text);
				if (flag8)
				{
					text += DaemonDataSourceFactory.ResolveName('Ò', 7, 1485138185, typeof(SessionLayout));
				}
				text += SQLBrokerExceptions.LocalizedMessage(StringResolver.DecodeString(3L, null, 994086768, 1), new object[0]);
			}
			bool flag9 = flag;
			if (flag9)
			{
				this.ConfirmDialog(this, text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, DialogResult.OK);
			}
			// True means no problem was found; on failure the user has already seen the warning.
			return !flag;
		}
		private bool SaveAndApplyServices()
		{
			bool flag = !this.isConnected;
			bool flag2;
			if (flag)
			{
				flag2 = false;
			}
			else
			{
				SQLBrokerSettings s = this.CollectSettings();
				SQLBrokerConfig.SettingsBuilder.WriteSettings(s);
				List<string> list = new List<string>();
				bool runAsService = s.Advanced.RunAsService;
				if (runAsService)
				{
					// Startup types are only changed when the query does not return -1 and differs
					// from the configured value.
					foreach (SQLBrokerServiceInfo sQLBrokerServiceInfo in s.Services)
					{
						list.Add(sQLBrokerServiceInfo.Name);
						int windowsServiceStartType = ServiceOperations.GetWindowsServiceStartType(sQLBrokerServiceInfo.Name);
						bool flag3 = windowsServiceStartType != -1 && windowsServiceStartType != sQLBrokerServiceInfo.StartupType;
						if (flag3)
						{
							ServiceOperations.SetWindowServiceStartType(sQLBrokerServiceInfo.Name, sQLBrokerServiceInfo.StartupType);
						}
					}
				}
				int errors = SQLBrokerConfig.SettingsBuilder.GetErrors();
				bool flag4 = errors > 0;
				bool flag5;
				if (flag4)
				{
					// Only the first error is shown, and isConnected stays set so the save can be
					// retried.
					ISerializable serializable = SQLBrokerConfig.SettingsBuilder.GetErrorException(0);
					StringBuilder stringBuilder = new StringBuilder();
					stringBuilder.AppendLine(SQLBrokerExceptions.LocalizedMessage(ResponseParser.DecodeStringFromTable(5, 851928626, 'Ý'), new object[0]));
					Exception exception = serializable as Exception;
					bool flag6 = exception != null && exception.Message != null;
					if (flag6)
					{
						stringBuilder.AppendLine(exception.Message);
					}
					this.ConfirmDialog(this, stringBuilder.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Hand, DialogResult.OK);
					flag5 = false;
				}
				else
				{
					this.isConnected = false;
					IList<string> brokerWinServices = ServiceOperations.GetBrokerWinServices();
					// When RunAsService is off, the list is empty, so every service that
					// GetBrokerWinServices returns is stopped and deleted.
					foreach (string text in brokerWinServices)
					{
						bool flag7 = false;
						foreach (string text2 in list)
						{
							bool flag8 = Utilities.EqualIgnoreCase(ServiceOperations.GetWindowsServiceName(text2), text);
							if (flag8)
							{
								flag7 = true;
								break;
							}
						}
						bool flag9 = !flag7;
						if (flag9)
						{
							ServiceOperations.StopAndDeleteWindowService(text);
						}
					}
					this.SetSecondaryMenuEnabled();
					flag5 = true;
				}
				flag2 = flag5;
			}
			return flag2;
		}
	}
}
