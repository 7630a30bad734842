/*
 * Builds the broker's settings from the form's current control values and wires the form, tray
 * icon, menus and input controls to their event handlers. CollectSettings reads the service and
 * user list views, the SSH gateway fields, and the advanced and logging options (partly through
 * brokerContext and its log form) into a new SQLBrokerSettings. InitializeView fills the tray
 * text, prepares both list views and the auth-mode combo, and initializes the log form.
 * AttachHandlers subscribes with +=, so each extra call adds another subscription and every
 * handler would then run once per call.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
  public partial class SQLBrokerForm : Form
  {
    /// <summary>
    /// Creates a new settings graph on each call, so nothing from earlier settings survives unless
    /// a control still shows it. Each list item's Tag must hold the matching object: a wrong type
    /// throws InvalidCastException, and a null Tag in the service list throws
    /// NullReferenceException.
    /// </summary>
    private SQLBrokerSettings CollectSettings()
    {
      SQLBrokerSettings settings = new SQLBrokerSettings();
      settings.Services = new JavaArrayList<SQLBrokerServiceInfo>();
      foreach(ListViewItem item in serviceListView.Items)
      {
        // The as cast gives null when Service is not an SQLBrokerServiceInfo, and that null is
        // added to the list as is.
        SQLBrokerServiceInfo svc = ((SQLBrokerForm.ServiceItem)item.Tag).Service as SQLBrokerServiceInfo;
        settings.Services.Add(svc);
      }
      settings.Users = new JavaArrayList<SQLBrokerUserInfo>();
      foreach(ListViewItem item in serviceMenuItem.Items)
      {
        SQLBrokerUserInfo user = (SQLBrokerUserInfo)item.Tag;
        settings.Users.Add(user);
      }

      settings.SSHGateway = new SQLBrokerSSHGatewayInfo();
      settings.SSHGateway.Host = hostTextBox.Text;
      // NumericUpDown.Value is a decimal, and the (int) cast drops any fraction toward zero, so
      // 22.7 becomes 22.
      settings.SSHGateway.Port = (int)numericPort.Value;
      settings.SSHGateway.AuthMode = (brokerContext.sshAuthModeCB.SelectedItem == null ? SQLBrokerForm.AuthModeItem.None : (SQLBrokerForm.AuthModeItem)brokerContext.sshAuthModeCB.SelectedItem).Mode;
      settings.SSHGateway.Username = brokerContext.sshUsernameTB.Text;
      settings.SSHGateway.Password = descriptionTextBox.Text;
      // A null Tag yields a null certificate, and a Tag of another type throws
      // InvalidCastException.
      settings.SSHGateway.ClientCertificate = (DataAccess.Certificate)brokerContext.selectedKeyPath.Tag;
      settings.SSHGateway.SSHServerFingerprint = fingerprintTextBox.Text;
      settings.SSHGateway.Timeout = (int)portNumericUpDown.Value;
      settings.SSHGateway.AutoReconnect = enabledCheckBox.Checked;
      settings.SSHGateway.ReconnectInterval = (int)intervalUpDown.Value;
      settings.SSHGateway.ReconnectCount = (int)brokerContext.sshReconnectIvCountNUD.Value;

      settings.Advanced = new SQLBrokerAdvancedInfo();
      settings.Advanced.RunAsService = brokerContext.runAsServiceCB.Checked;
      settings.Advanced.Logs = new SQLBrokerLogInfo();
      settings.Advanced.Logs.Enabled = brokerContext.logForm.IsLogsEnabled;
      settings.Advanced.Logs.LogFile = brokerContext.logForm.GetLogFile();
      settings.Advanced.Logs.LogMode = brokerContext.logForm.GetLogMode();
      settings.Advanced.Logs.LogRotation = brokerContext.logForm.GetLogRotation();
      // Convert.ToInt32 rounds to the nearest integer and sends halves to the even neighbor, so
      // 2.5 becomes 2 and 3.5 becomes 4. The (int) casts above truncate instead.
      settings.Advanced.IdleConnectionTimeout = Convert.ToInt32(brokerContext.idleConnectionTimeoutNUD.Value);
      settings.Advanced.MaxConnections = Convert.ToInt32(maxConnectionsNumeric.Value);
      settings.Advanced.AllowAllDrivers = brokerContext.allowAllDrivers;
      // The SSL certificate comes from the Tag of brokerContext.logLevelCB, so a null Tag gives a
      // null certificate.
      settings.Advanced.SslCertificate = (DataAccess.Certificate)brokerContext.logLevelCB.Tag;
      return settings;
    }

    /// <summary>
    /// Returns true only when the button the user presses equals desired. The form's Text is used
    /// as the caption, and the call blocks until the box is closed.
    /// </summary>
    private bool ConfirmDialog(IWin32Window owner, string msg, MessageBoxButtons btn, MessageBoxIcon icon, System.Windows.Forms.DialogResult desired)
    {
      return MessageBox.Show(owner, msg, this.Text, btn, icon) == desired;
    }

    private void InitializeView()
    {
      // NotifyIcon.Text throws ArgumentException when the text exceeds its length limit, so long
      // names fail here.
      brokerContext.trayIcon.Text = string.Format(AppInfo.Company + " " + BrokerAppInfo.ApplicationName);
      brokerContext.trayIcon.BalloonTipText = SQLBrokerExceptions.LocalizedMessage("TSMSettings", new object[] { BrokerAppInfo.ApplicationName });
      serviceListView.InitializeControls(this);
      serviceMenuItem.InitializeControls(this);
      brokerContext.sshAuthModeCB.Items.Add(SQLBrokerForm.AuthModeItem.None);
      brokerContext.sshAuthModeCB.Items.Add(SQLBrokerForm.AuthModeItem.PublicKey);
      // Runs after the auth-mode items are added so that the log form sets up its own controls
      // before AttachHandlers calls its AttachEvents.
      brokerContext.logForm.InitializeControls();
    }

    private void AttachHandlers()
    {
      // Tray icon and tray menu events, followed by the file, settings, toolbar and main menu
      // items. Several controls share one handler, such as OpenHelp, AddService and
      // ExitApplication.
      brokerContext.trayMenu.Opening += new CancelEventHandler(ValidateClose);
      brokerContext.trayIcon.DoubleClick += new EventHandler(OpenHelp);

      fileMenuItem.Click += new EventHandler(OpenHelp);
      settingsMenuItem.Click += new EventHandler(AddService);
      brokerContext.trayEnableItem.Click += new EventHandler(EnableSelectedService);
      brokerContext.trayStopItem.Click += new EventHandler(StopSelectedService);
      brokerContext.trayExitItem.Click += new EventHandler(ExitApplication);
      brokerContext.mainAddItem.Click += new EventHandler(AddService);
      toolStripButtonRefresh.Click += new EventHandler(EnableSelectedService);
      brokerContext.mainStopItem.Click += new EventHandler(StopSelectedService);
      brokerContext.mainDisableItem.Click += new EventHandler(DisableSelectedService);
      toolStripButton.Click += new EventHandler(ExitApplication);
      brokerContext.runItem.Click += new EventHandler(ExecuteWithBusyCursor);
      brokerContext.aboutItem.Click += new EventHandler(ShowAbout);

      // Service list events and the service context menu, plus the buttons that act on the
      // selected service.
      serviceListView.SelectedIndexChanged += new EventHandler(ReloadSettings);
      serviceListView.DoubleClick += new EventHandler(UpdateServiceDetails);
      serviceListView.KeyDown += new KeyEventHandler(HandleListKeyDown);
      serviceMenu.Opening += new CancelEventHandler(UpdateMenuItems);
      startMenuItem.Click += new EventHandler(AddNewServiceItem);
      brokerContext.editServiceItem.Click += new EventHandler(EditSelectedService);
      brokerContext.reloadServicesItem.Click += new EventHandler(ReloadBrokerList);
      brokerContext.removeServiceItem.Click += new EventHandler(OnRemoveServiceClick);
      brokerContext.toolbarItem.Click += new EventHandler(UpdateToolbarForSelection);
      stopMenuItem.Click += new EventHandler(UpdateSelectedItemControls);
      restartMenuItem.Click += new EventHandler(UpdateStartStopButtons);
      brokerContext.addServiceButton.Click += new EventHandler(AddNewServiceItem);
      addButton.Click += new EventHandler(EditSelectedService);
      actionButton.Click += new EventHandler(OnRemoveServiceClick);
      enableButton.Click += new EventHandler(ShowServiceDetails);
      disableButton.Click += new EventHandler(ApplyServiceState);

      // User list events, the user context menu and the user buttons. EditSelectedUser2 and
      // DeleteUser are each reached from two controls.
      serviceMenuItem.SelectedIndexChanged += new EventHandler(OnReloadServicesClick);
      serviceMenuItem.DoubleClick += new EventHandler(OnEditUserClick);
      serviceMenuItem.KeyDown += new KeyEventHandler(OnUserListKeyDown);
      userMenu.Opening += new CancelEventHandler(OnFormClosing);
      brokerContext.editUserItem.Click += new EventHandler(EditSelectedUser2);
      brokerContext.deleteUserItem.Click += new EventHandler(DeleteUser);
      brokerContext.addUserButton.Click += new EventHandler(AddUser);
      refreshButton.Click += new EventHandler(EditSelectedUser2);
      brokerContext.deleteUserButton.Click += new EventHandler(DeleteUser);
      applyButton.Click += new EventHandler(OpenUserDialog);

      // Each SSH gateway field gets its own change handler, so every edit to host, port, auth
      // mode, username or the other gateway inputs raises an event as it happens.
      hostTextBox.TextChanged += new EventHandler(OnMenuRefreshClick);
      numericPort.ValueChanged += new EventHandler(OnToolbarRefreshClick);
      brokerContext.sshAuthModeCB.SelectedIndexChanged += new EventHandler(OnDisconnectClick);
      brokerContext.sshUsernameTB.TextChanged += new EventHandler(OnStartupRefreshClick);
      descriptionTextBox.TextChanged += new EventHandler(OnFormActivated);
      fingerprintTextBox.TextChanged += new EventHandler(OnServiceListChanged);
      portNumericUpDown.ValueChanged += new EventHandler(OnSelectionRefresh);

      enabledCheckBox.CheckedChanged += new EventHandler(OnShutdownClick);
      intervalUpDown.ValueChanged += new EventHandler(OnRefreshTimerTick);
      brokerContext.sshReconnectIvCountNUD.ValueChanged += new EventHandler(OnDetailsRefresh);

      buttonTest.Click += new EventHandler(UpdateUserListAsync);
      brokerContext.runAsServiceCB.CheckedChanged += new EventHandler(MarkDirtyAndRefresh);
      // Subscribed before logForm.AttachEvents below, so this handler is already in place when the
      // log form's own wiring is done.
      brokerContext.logForm.Dirty += new EventHandler(RefreshServiceState);

      loggingButton.Click += new EventHandler(EditSelectedUser);
      brokerContext.idleConnectionTimeoutNUD.ValueChanged += new EventHandler(HandleRefreshClick);
      maxConnectionsNumeric.ValueChanged += new EventHandler(HandleDeleteClick);
      brokerContext.logForm.AttachEvents();

      // Only the Tick subscription is made here. Whether the timer runs depends on its Enabled or
      // Start state, which this code does not set.
      brokerContext.logsTimer.Tick += new EventHandler(SaveSelectedServices);
    }

  }
}
