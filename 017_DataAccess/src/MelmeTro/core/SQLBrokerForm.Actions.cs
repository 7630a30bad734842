#region

using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using DataAccess;

#endregion

namespace MelmeTro.core
{
    public partial class SQLBrokerForm : Form
    {
        /// <summary>
        /// Restarts the service, or every service when no name is given.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="confirm">if set to <c>true</c> the user is asked before pending changes are applied.</param>
        private void UpdateItems(string serviceName, bool confirm)
        {
            var toRestart = new List<string>();
            if (isConnected)
            {
                // The dialog is only shown when the caller asks for it. When ConfirmDialog returns
                // true, the method leaves before anything is saved, reread or restarted.
                if (confirm &&
                    ConfirmDialog(this,
                        SQLBrokerExceptions.LocalizedMessage(
                            ResponseParser.DecodeStringFromTable(6, 851928674, 'P')),
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk,
                        DialogResult.Cancel))
                    return;
                // If saving fails, only a critical entry is logged and toRestart stays empty.
                // Validation and StartAll still run, with no services.
                if (!SaveAndApplyServices())
                {
                    TraceLog.WriteCritical(
                        SQLBrokerExceptions.LocalizedMessage(ConnectionOption.DecodeString(8, 1116063052, 3)));
                }
                else
                {
                    SQLBrokerConfig.SettingsBuilder.ReadSettings();
                    TraceLog.ReportBuilderErrors(SQLBrokerConfig.SettingsBuilder);
                    isInitialized = true;
                    // itemList is rebuilt here because ReloadItems reads it to decide what to
                    // start once the stop has finished.
                    brokerContext.itemList.Clear();
                    brokerContext.itemList.AddRange(brokerContext.logPanel.GetErrors());
                    // With no name, every service in the log panel is restarted. With a name, that
                    // service is queued in itemList for the later start.
                    if (string.IsNullOrEmpty(serviceName))
                        toRestart.AddRange(brokerContext.logPanel.GetErrors());
                    else
                        brokerContext.itemList.Add(serviceName);
                }
            }
            else
            {
                SQLBrokerConfig.SettingsBuilder.ReadSettings();
                TraceLog.ReportBuilderErrors(SQLBrokerConfig.SettingsBuilder);
                if (!string.IsNullOrEmpty(serviceName))
                    toRestart.Add(serviceName);
                else
                    toRestart.AddRange(brokerContext.logPanel.GetErrors());
                // Without a connection, the queued items are exactly the services being restarted.
                brokerContext.itemList.Clear();
                brokerContext.itemList.AddRange(toRestart);
            }
            // Validation runs after the settings are reread, so it checks the current
            // configuration.
            if (!ValidateServices())
                return;
            StartAll(toRestart);
        }

        /// <summary>
        /// Stops the service, or every service when no name is given.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="closing">if set to <c>true</c> the form is closed once the services have stopped.</param>
        private void RefreshItems(string serviceName, bool closing)
        {
            var toStop = new List<string>();
            if (isConnected)
            {
                // Unlike UpdateItems, this confirmation is always asked when connected.
                if (
                    ConfirmDialog(this,
                        SQLBrokerExceptions.LocalizedMessage(ConnectionOption.DecodeString(4, 1116063077, 0)),
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk,
                        DialogResult.Cancel))
                    return;
                if (!SaveAndApplyServices())
                {
                    TraceLog.WriteCritical(
                        SQLBrokerExceptions.LocalizedMessage(ConnectionOption.DecodeString(8, 1116063053, 2)));
                }
                else
                {
                    SQLBrokerConfig.SettingsBuilder.ReadSettings();
                    TraceLog.ReportBuilderErrors(SQLBrokerConfig.SettingsBuilder);
                    isInitialized = true;
                    toStop.AddRange(brokerContext.logPanel.GetErrors());
                }
            }
            else
            {
                SQLBrokerConfig.SettingsBuilder.ReadSettings();
                if (!string.IsNullOrEmpty(serviceName))
                    toStop.Add(serviceName);
                else
                    toStop.AddRange(brokerContext.logPanel.GetErrors());
            }
            // Validation only guards the closing path. A plain stop goes ahead even when
            // validation would fail.
            if (closing && !ValidateServices())
                return;
            RunPendingActions(toStop, closing);
        }

        #region BACKGROUND

        /// <summary>
        /// Starts the services in the background.
        /// </summary>
        /// <param name="services">The services.</param>
        /// <param name="requested">if set to <c>true</c> the services are only marked as starting.</param>
        private void DispatchActions(IList<string> services, bool requested)
        {
            if (requested)
                RequestStart(services);
            else
                BeginStart(services);
            // The start path uses StartMonitor, while every stop path uses StartWorker.
            new ActionRunner(services, this, OnStarted, OnPartialStart, brokerContext.logPanel).StartMonitor();
        }

        /// <summary>
        /// Stops the services in the background.
        /// </summary>
        /// <param name="services">The services.</param>
        /// <param name="closing">if set to <c>true</c> the form is closed afterwards.</param>
        private void RunPendingActions(IList<string> services, bool closing)
        {
            RequestStop(services);
            // When closing, OnClosed replaces OnStopped, and it disposes the form once the stop
            // has finished.
            if (closing)
                new ActionRunner(services, this, OnClosed, OnFinished, brokerContext.logPanel).StartWorker();
            else
                new ActionRunner(services, this, OnStopped, OnFinished, brokerContext.logPanel).StartWorker();
        }

        /// <summary>
        /// Stops the services and starts the queued ones afterwards.
        /// </summary>
        /// <param name="services">The services.</param>
        private void StartAll(IList<string> services)
        {
            // Every service is marked as starting before the worker runs. ReloadItems then starts
            // the queued items after the stop.
            RequestStart(services);
            new ActionRunner(services, this, ReloadItems, OnFinished, brokerContext.logPanel).StartWorker();
        }

        /// <summary>
        /// Marks the services as starting and reloads the settings.
        /// </summary>
        /// <param name="toStart">To start.</param>
        private void BeginStart(IList<string> toStart)
        {
            // isDirty2 stays true from the request until one of the completion callbacks clears
            // it.
            isDirty2 = true;
            SetStatus(toStart, ServiceStatus.Starting);
            // Settings are rebound right away so the form reflects the configuration used for this
            // start.
            BindSettings(SQLBrokerConfig.SettingsBuilder.ReadSettings());
            TraceLog.ReportBuilderErrors(SQLBrokerConfig.SettingsBuilder);
        }

        /// <summary>
        /// Marks the services as stopping.
        /// </summary>
        /// <param name="toStop">The service set.</param>
        private void RequestStop(IList<string> toStop)
        {
            isDirty2 = true;
            SetStatus(toStop, ServiceStatus.Stopping);
        }

        /// <summary>
        /// Marks the services as starting.
        /// </summary>
        /// <param name="toStart">To start.</param>
        private void RequestStart(IList<string> toStart)
        {
            isDirty2 = true;
            SetStatus(toStart, ServiceStatus.Starting);
        }

        /// <summary>
        /// Called when the services have started.
        /// </summary>
        /// <param name="startedServices">The started services.</param>
        private void OnStarted(IList<string> startedServices)
        {
            isDirty2 = false;
            SetStatus(startedServices, ServiceStatus.Started);
        }

        /// <summary>
        /// Called when starting the services has finished, whether or not all of them started.
        /// </summary>
        /// <param name="startedServices">The started services.</param>
        private void OnPartialStart(IList<string> startedServices)
        {
            isDirty2 = false;
            // Statuses come from each service's actual running state, not from the requested
            // action.
            ApplyStatuses(startedServices, true);
            BindSettings(SQLBrokerConfig.SettingsBuilder.ReadSettings());
            TraceLog.ReportBuilderErrors(SQLBrokerConfig.SettingsBuilder);
        }

        /// <summary>
        /// Called when the services have stopped.
        /// </summary>
        /// <param name="stoppedServices">The stopped services.</param>
        private void OnStopped(IList<string> stoppedServices)
        {
            isDirty2 = false;
            SetStatus(stoppedServices, ServiceStatus.Stopped);
            BindSettings(SQLBrokerConfig.SettingsBuilder.ReadSettings());
            TraceLog.ReportBuilderErrors(SQLBrokerConfig.SettingsBuilder);
        }

        /// <summary>
        /// Called when stopping the services has finished, whether or not all of them stopped.
        /// </summary>
        /// <param name="services">The services.</param>
        private void OnFinished(IList<string> services)
        {
            isDirty2 = false;
            ApplyStatuses(services, false);
            BindSettings(SQLBrokerConfig.SettingsBuilder.ReadSettings());
            TraceLog.ReportBuilderErrors(SQLBrokerConfig.SettingsBuilder);
        }

        /// <summary>
        /// Called when the services have stopped before the form closes.
        /// </summary>
        /// <param name="stoppedServices">The stopped services.</param>
        private void OnClosed(IList<string> stoppedServices)
        {
            isDirty2 = false;
            // No statuses are written here because the form is about to go away.
            BindSettings(SQLBrokerConfig.SettingsBuilder.ReadSettings());
            TraceLog.ReportBuilderErrors(SQLBrokerConfig.SettingsBuilder);
            // Dispose comes last so that rebinding and error reporting still run on a live form.
            base.Dispose();
        }

        /// <summary>
        /// Called when the services have stopped; starts the queued services again.
        /// </summary>
        /// <param name="stoppedServices">The stopped services.</param>
        private void ReloadItems(IList<string> stoppedServices)
        {
            isDirty2 = false;
            SetStatus(stoppedServices, ServiceStatus.Stopped);
            BindSettings(SQLBrokerConfig.SettingsBuilder.ReadSettings());
            TraceLog.ReportBuilderErrors(SQLBrokerConfig.SettingsBuilder);
            // Renames and drops must be applied before the map is cleared. For example, items
            // ["a","b","c"] with the map {b:"x", c:""} become ["a","x"].
            brokerContext.itemList = FilterItems(brokerContext.itemList, brokerContext.settingsMap);
            // Clear the map so a later reload does not apply the same renames again.
            brokerContext.settingsMap.Clear();
            // Pass true so the services are only marked as starting, because the settings were
            // already reread above.
            DispatchActions(brokerContext.itemList, true);
        }

        /// <summary>
        /// Renames the services found in the map and removes those mapped to an empty name.
        /// </summary>
        /// <param name="services">The services.</param>
        /// <param name="renames">The new names by old name.</param>
        /// <returns>The filtered services.</returns>
        private List<string> FilterItems(List<string> services, Dictionary<string, string> renames)
        {
            // With an empty map the same list comes back unchanged. A non-empty map changes the
            // list in place, so the returned list is the caller's list.
            if (renames.Count > 0)
            {
                // Walk backwards so that RemoveAt only shifts entries already visited and no
                // service is skipped.
                for (var i = services.Count - 1; i >= 0; i--)
                {
                    var service = services[i];
                    if (!renames.ContainsKey(service))
                        continue;
                    var newName = renames[service];
                    // A null or empty new name means the service is dropped rather than renamed.
                    if (!string.IsNullOrEmpty(newName))
                        services[i] = newName;
                    else
                        services.RemoveAt(i);
                }
            }
            return services;
        }

        /// <summary>
        /// Changes the services status.
        /// </summary>
        /// <param name="serviceNames">The list of services.</param>
        /// <param name="status">The status.</param>
        private void SetStatus(IList<string> serviceNames, ServiceStatus status)
        {
            // A null list writes no statuses, but the buttons are still refreshed.
            if (serviceNames != null)
            { 
                for (var i = 0; i < serviceNames.Count; i++)
                    LogStatus(serviceNames[i], status);
            }

            // Buttons are refreshed once after all statuses are written, not once per service.
            SetButtonsEnabled();
            UpdateButtonStates();
        }

        /// <summary>
        /// Sets each service's status from whether it is running.
        /// </summary>
        /// <param name="serviceNames">The list of services.</param>
        /// <param name="started">if set to <c>true</c> the services were meant to start, otherwise to stop.</param>
        private void ApplyStatuses(IList<string> serviceNames, bool started)
        {
            if (serviceNames != null)
            {
                for (var i = 0; i < serviceNames.Count; i++)
                {
                    var serviceName = serviceNames[i];
                    if (started)
                    {
                        // A service meant to start counts as failed when it is not running
                        // afterwards.
                        if (brokerContext.logPanel.IsValidName(serviceName))
                            LogStatus(serviceNames[i], ServiceStatus.Started);
                        else
                            LogStatus(serviceNames[i], ServiceStatus.Failure);
                    }
                    else
                    {
                        // The check is inverted for a stop: a service still running counts as
                        // failed.
                        if (brokerContext.logPanel.IsValidName(serviceName))
                            LogStatus(serviceNames[i], ServiceStatus.Failure);
                        else
                            LogStatus(serviceNames[i], ServiceStatus.Stopped);
                    }
                }
            }

            SetButtonsEnabled();
            UpdateButtonStates();
        }

        /// <summary>
        /// Changes the service status.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="status">The status.</param>
        private void LogStatus(string serviceName, ServiceStatus status)
        {
            // The message combines the service name with the text for its status. The same text
            // goes to the status label and to the session log.
            var message = SQLBrokerExceptions.LocalizedMessage(
                MIMEPart.DecodeString(null, 8, '}', 278940557), serviceName,
                ItemStatus(status));

            statusLabel.Text = message;

            // Only failures are traced as Error events, with event id -1. All other statuses are
            // written as plain lines.
            if (status == ServiceStatus.Failure)
                brokerSession.TraceEvent(new TraceEventCache(), null, TraceEventType.Error, -1, message);
            else
                brokerSession.WriteLine(message);

            // The service's own status is updated after the label and log, so the message shows
            // even if this call throws.
            ApplyStatusToService(serviceName, status);
        }

        #endregion
    }
}
