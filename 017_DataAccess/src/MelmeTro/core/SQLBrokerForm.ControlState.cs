/*
 * Enables or disables the form's buttons, menu items and inputs based on the current selection in
 * the service list or menu list, the enabled checkbox and the auth-mode combo box, and it sets the
 * status of service items. UpdateButtonStates reads the selected service's startup type and
 * status. ApplyStatusToService sets one item's status by name. ApplyServiceChanges sets every
 * item's status from the log panel's name list and, optionally, from the live Windows service
 * state.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Windows.Forms;

using MelmeTro;
using EvdeFen.SQLBroker;

namespace MelmeTro.core
{
	public partial class SQLBrokerForm : Form
	{
		private void UpdateButtonStates()
		{
			if ( this.serviceListView.SelectedItems.Count > 0)
			{
				this.addButton.Enabled = true;
				this.actionButton.Enabled = true;

				//Enable Controls based on the checked service
				ServiceItem svc = (ServiceItem)this.GetSelectedService();

				// When StartupType equals 2, both enable and disable stay off whatever the status
				// is.
				if (svc.Service.StartupType == 2)
				{
					this.enableButton.Enabled = false;
					this.disableButton.Enabled = false;
				}
				else
				{
					// Statuses other than Started, Stopped and Failure leave the enable and
					// disable buttons as an earlier call set them.
					switch (svc.Status)
					{
						case ServiceStatus.Started:
							this.enableButton.Enabled = false;
							this.disableButton.Enabled = true;
							break;

						case ServiceStatus.Stopped:
						case ServiceStatus.Failure:
							this.enableButton.Enabled = true;
							this.disableButton.Enabled = false;
							break;

						default:
							break;
					}
				}
			}
			else
			{
				this.addButton.Enabled = false;
				this.actionButton.Enabled = false;
				this.enableButton.Enabled = false;
				this.disableButton.Enabled = false;
			}

			// Redraws the list so that status changes show.
			this.serviceListView.Refresh();
		}

		private void UpdateToolsState()
		{
			if (this.serviceMenuItem.SelectedItems.Count > 0)
			{
				this.refreshButton.Enabled = true;
				this.brokerContext.okButton.Enabled = true;
			}
			else
			{
				this.refreshButton.Enabled = false;
				this.brokerContext.okButton.Enabled = false;
			}
		}

		private void UpdateToolStripItems()
		{
			if (this.serviceMenuItem.SelectedItems.Count > 0)
			{
				this.brokerContext.ValueTables.Enabled = true;
				this.brokerContext.editMenuItem.Enabled = true;
			}
			else
			{
				this.brokerContext.ValueTables.Enabled = false;
				this.brokerContext.editMenuItem.Enabled = false;
			}
		}

		private void UpdateCheckBoxState()
		{
			if (this.enabledCheckBox.Checked == true)
			{
				//enable the controls
				this.intervalUpDown.Enabled = true;
				this.brokerContext.maxSizeUpDown.Enabled = true;
			}
			else
			{
				//display the controls as disabled
				this.intervalUpDown.Enabled = false;
				this.brokerContext.maxSizeUpDown.Enabled = false;
			}
		}

		private void UpdateControlsEnabled()
		{
			// With nothing selected, the mode falls back to Default, so the description box is
			// enabled and the path box and apply button are disabled. A mode that matches none of
			// the four values leaves all three controls unchanged.
			int mode = 0;

			if (this.brokerContext.levelComboBox.SelectedItem != null)
				mode = ((AuthModeItem)this.brokerContext.levelComboBox.SelectedItem).Value;
			else
				mode = AuthModeItem.Default.Value;

			if (mode == AuthModeItem.Default.Value || mode == AuthModeItem.None.Value)
			{
				this.descriptionTextBox.Enabled = true;
				this.brokerContext.pathTextBox.Enabled = false;
				this.applyButton.Enabled = false;
			}
			else if (mode == AuthModeItem.Remote.Value)
			{
				this.descriptionTextBox.Enabled = false;
				this.brokerContext.pathTextBox.Enabled = true;
				this.applyButton.Enabled = true;
			}
			else if (mode == AuthModeItem.Custom.Value)
			{
				this.descriptionTextBox.Enabled = true;
				this.brokerContext.pathTextBox.Enabled = true;
				this.applyButton.Enabled = true;
			}
		}

		private void ApplyStatusToService(string instanceName, ServiceStatus status)
		{
			// Only the first item whose service name matches, ignoring case under the current
			// culture, is updated. If no name matches, nothing changes. Each item's Tag must hold
			// a ServiceItem or the cast throws.
			ServiceItem match = null;

			//Loop through all of the services
			foreach (ListViewItem item in this.serviceListView.Items) 
			{
				ServiceItem instance = (ServiceItem)item.Tag;

                if (instance.Service.Name.Equals(instanceName, StringComparison.CurrentCultureIgnoreCase))
				{
					match = instance;
					break;
				}
			}

			if (match != null)
				match.Status = status;
		}

		private void ApplyServiceChanges()
		{
			// Without a log panel, the method returns early and every status stays as it was.
			if (this.brokerContext.logPanel == null)
				return;

			List<String> serviceInstances = this.brokerContext.logPanel.GetErrors();

            // An item whose name appears in the GetErrors list, compared with
            // Utilities.EqualIgnoreCase, becomes Started. Every other item becomes Stopped.
            foreach (ListViewItem item in this.serviceListView.Items)
            {
                ServiceItem instance = (ServiceItem)item.Tag;

                bool found = false;
                foreach (string name in serviceInstances)
                {
                    if (Utilities.EqualIgnoreCase(name, instance.Service.Name))
                    {
                        found = true;
                        break;
                    }
                }

                if (found)
                {
                    instance.Status = ServiceStatus.Started;

                    if (this.brokerContext.enableCheckBox.Checked)
                    {
                        // A result of -1 is skipped. A different start type is copied onto the
                        // service and triggers RefreshServiceState, which is called once per
                        // changed item.
                        int wsct = ServiceOperations.GetWindowsServiceStartType(instance.Service.Name);
                        if (wsct != -1 && instance.Service.StartupType != wsct)
                        {
                            instance.Service.StartupType = wsct;
                            RefreshServiceState(this, EventArgs.Empty);
                        }

                        // With the checkbox on, the Started status set above is replaced by the
                        // live state: Running gives Started, and any other state, such as
                        // StartPending, gives Stopped.
                        var svcStatus = ServiceOperations.GetServiceStatus(ServiceOperations.GetWindowsServiceName(instance.Service.Name));
                        if (svcStatus == ServiceControllerStatus.Running)
                            instance.Status = ServiceStatus.Started;
                        else
                            instance.Status = ServiceStatus.Stopped;
                    }
                }
                else
                {
                    instance.Status = ServiceStatus.Stopped;
                }
            }

			// Redraws the list after every item's status has been set in the loop.
			this.serviceListView.Refresh();
		}
	}
}
