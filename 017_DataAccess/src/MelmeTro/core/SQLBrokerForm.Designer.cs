namespace MelmeTro.core
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using DataAccess;

	public partial class SQLBrokerForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ToolStrip Toolbar;
		private System.Windows.Forms.ToolStripButton NewButton;
		private System.Windows.Forms.ToolStripButton toolStripButtonRefresh;
		private System.Windows.Forms.ToolStripButton SaveButton;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripButton PropertiesButton;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripButton toolStripButton;
		private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButton1;
		private System.Windows.Forms.ToolStripMenuItem dropDownMenuItem1;
		private System.Windows.Forms.ToolStripSeparator dropDownSeparator;
		private System.Windows.Forms.ToolStripMenuItem dropDownMenuItem2;
		private System.Windows.Forms.StatusStrip statusStrip;
		private System.Windows.Forms.ToolStripStatusLabel statusLabel;
		private System.Windows.Forms.ToolStripStatusLabel StatusLabel1;
		private System.Windows.Forms.ToolStripStatusLabel StatusLabel2;
		private System.Windows.Forms.TabControl TabManager;
		private System.Windows.Forms.TabPage Started;
		private System.Windows.Forms.GroupBox StartGroup;
		private System.Windows.Forms.Panel buttonPanel;
		private System.Windows.Forms.RichTextBox logBox;
		private System.Windows.Forms.GroupBox DiagnosticLogFileGroup;
		private System.Windows.Forms.CheckBox StrippedDownLogging;
		private System.Windows.Forms.TabPage servicesPage;
		private System.Windows.Forms.GroupBox servicesGroup;
		private System.Windows.Forms.Button disableButton;
		private System.Windows.Forms.Button enableButton;
		private System.Windows.Forms.Button addButton;
		private System.Windows.Forms.Button actionButton;
		private System.Windows.Forms.Button serviceButton;
		private ServiceListView serviceListView;
		private System.Windows.Forms.ColumnHeader serviceColumn1;
		private System.Windows.Forms.ColumnHeader serviceColumn2;
		private System.Windows.Forms.ColumnHeader serviceColumn3;
		private System.Windows.Forms.ColumnHeader nameColumn;
		private System.Windows.Forms.ColumnHeader serviceColumn5;
		private System.Windows.Forms.ColumnHeader serviceColumn6;
		private System.Windows.Forms.ContextMenuStrip serviceMenu;
		private System.Windows.Forms.ToolStripMenuItem stopMenuItem;
		private System.Windows.Forms.ToolStripMenuItem restartMenuItem;
		private System.Windows.Forms.ToolStripMenuItem serviceActionMenuItem1;
		private System.Windows.Forms.ToolStripSeparator serviceMenuSeparator1;
		private System.Windows.Forms.ToolStripMenuItem serviceActionMenuItem2;
		private System.Windows.Forms.ToolStripSeparator serviceMenuSeparator2;
		private System.Windows.Forms.ToolStripMenuItem startMenuItem;
		private System.Windows.Forms.ToolStripMenuItem serviceActionMenuItem3;
		private System.Windows.Forms.ToolStripSeparator serviceMenuSeparator3;
		private System.Windows.Forms.ToolStripMenuItem serviceActionMenuItem4;
		private System.Windows.Forms.TabPage usersPage;
		private System.Windows.Forms.GroupBox usersGroup;
		private System.Windows.Forms.Button refreshButton;
		private System.Windows.Forms.Button userButton2;
		private System.Windows.Forms.Button userButton3;
		private UserListView serviceMenuItem;
		private System.Windows.Forms.ColumnHeader userColumn1;
		private System.Windows.Forms.ColumnHeader userColumn2;
		private System.Windows.Forms.ContextMenuStrip userMenu;
		private System.Windows.Forms.ToolStripMenuItem userMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem userMenuItem2;
		private System.Windows.Forms.TabPage Configuration;
		private System.Windows.Forms.GroupBox settingsGroup;
		private System.Windows.Forms.CheckBox enabledCheckBox;
		private System.Windows.Forms.Label descriptionLabel2;
		private System.Windows.Forms.Label countLabel;
		private System.Windows.Forms.Label settingsLabel1;
		private System.Windows.Forms.Label settingsLabel2;
		private System.Windows.Forms.NumericUpDown settingsNumeric1;
		private System.Windows.Forms.NumericUpDown intervalUpDown;
		private System.Windows.Forms.Label settingsLabel3;
		private System.Windows.Forms.NumericUpDown portNumericUpDown;
		private System.Windows.Forms.GroupBox ServerGroup;
		private System.Windows.Forms.Button buttonTest;
		private System.Windows.Forms.NumericUpDown numericPort;
		private System.Windows.Forms.Button applyButton;
		private System.Windows.Forms.ComboBox SQL_Server_Types;
		private System.Windows.Forms.TextBox fingerprintTextBox;
		private System.Windows.Forms.Label serverLabel1;
		private System.Windows.Forms.TextBox serverTextBox1;
		private System.Windows.Forms.Label infoLabel;
		private System.Windows.Forms.TextBox descriptionTextBox;
		private System.Windows.Forms.TextBox serverTextBox2;
		private System.Windows.Forms.Label serverLabel2;
		private System.Windows.Forms.Label hintLabel;
		private System.Windows.Forms.Label hostLabel;
		private System.Windows.Forms.TextBox hostTextBox;
		private System.Windows.Forms.Label descriptionLabel;
		private System.Windows.Forms.Label serverLabel3;
		private System.Windows.Forms.TabPage Logging;
		private System.Windows.Forms.GroupBox loggingGroup;
		private System.Windows.Forms.Button loggingButton;
		private System.Windows.Forms.NumericUpDown maxConnectionsNumeric;
		private System.Windows.Forms.NumericUpDown loggingNumeric;
		private System.Windows.Forms.TextBox loggingTextBox;
		private System.Windows.Forms.Label loggingLabel1;
		private System.Windows.Forms.Label loggingLabel2;
		private System.Windows.Forms.Label loggingLabel3;
		private System.Windows.Forms.Label loggingLabel4;
		private System.Windows.Forms.GroupBox logOptionsGroup;
		private MelmeTro.core.LoggingOptionsPanel LogOptions;
		private System.Windows.Forms.NotifyIcon notifyIcon1;
		private System.Windows.Forms.ContextMenuStrip ContextMenu1;
		private System.Windows.Forms.ToolStripMenuItem fileMenuItem;
		private System.Windows.Forms.ToolStripSeparator trayMenuSeparator1;
		private System.Windows.Forms.ToolStripMenuItem settingsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem trayMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem trayMenuItem2;
		private System.Windows.Forms.ToolStripSeparator trayMenuSeparator2;
		private System.Windows.Forms.ToolStripMenuItem trayMenuItem3;
		private System.Windows.Forms.Timer StartTimer;

		/// <summary>
		/// The controls the pieces reach by their own names, and the state kept beside them.
		/// </summary>
		private BrokerControls brokerContext;

		/// <summary>
		/// Collects the log lines of the services; the timer moves them into logBox.
		/// </summary>
		private QueuedTraceListener brokerSession;

		private object sharedLock;

		/// <summary>
		/// Set when the next BindSettings must rebuild the logging setup and hand it the settings.
		/// </summary>
		private bool isDirty;

		/// <summary>
		/// Set while a start or stop runs in the background.
		/// </summary>
		private bool isDirty2;

		/// <summary>
		/// Set when the controls hold changes that are not saved yet.
		/// </summary>
		private bool isConnected;

		/// <summary>
		/// Set when the next BindSettings must copy the settings into the controls.
		/// </summary>
		private bool isInitialized;

		public SQLBrokerForm()
		{
			brokerContext = new BrokerControls(this);
			brokerSession = new QueuedTraceListener();
			sharedLock = new object();
			// The first BindSettings builds the logging setup and fills the controls.
			isDirty = true;
			isInitialized = true;
			InitializeComponent();
			InitializeView();
			BindSettings(SQLBrokerConfig.SettingsBuilder.ReadSettings());
			TraceLog.ReportBuilderErrors(SQLBrokerConfig.SettingsBuilder);
			SyncListenerPorts();
			// Handlers are attached after the settings are loaded, so loading them does not count
			// as a change.
			AttachHandlers();
			isConnected = false;
			InitializeUiState();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private ListViewItem CreateServiceItem(SQLBrokerServiceInfo service)
		{
			ServiceItem item = new ServiceItem(service);
			// The cells are drawn by the list, but each column needs a subitem to be drawn.
			while (item.SubItems.Count < serviceListView.Columns.Count)
			{
				item.SubItems.Add(string.Empty);
			}
			return item;
		}

		private ListViewItem CreateUserItem(SQLBrokerUserInfo user)
		{
			ListViewItem item = new ListViewItem(user.Username);
			item.Tag = user;
			while (item.SubItems.Count < serviceMenuItem.Columns.Count)
			{
				item.SubItems.Add(string.Empty);
			}
			return item;
		}

		private void RemoveSelectedItems(ListView list)
		{
			ListViewItem[] selected = new ListViewItem[list.SelectedItems.Count];
			list.SelectedItems.CopyTo(selected, 0);
			foreach (ListViewItem item in selected)
			{
				list.Items.Remove(item);
			}
			if (list.Items.Count > 0 && list.SelectedItems.Count == 0)
			{
				list.Items[0].Selected = true;
			}
		}

		private string GetCertificateText(Certificate certificate)
		{
			return certificate.GetSubject();
		}

		private string FormatCertificate(Certificate certificate)
		{
			return certificate.GetSubject();
		}

		private string ItemStatus(ServiceStatus status)
		{
			return status.ToString();
		}

		/// <summary>
		/// Connects to the SSH gateway with the values in state (host, port, user, password, mode,
		/// client certificate) and disconnects again; the gateway's log lines go to the log box.
		/// </summary>
		private void TestConnection(object state)
		{
			object[] values = (object[])state;
			try
			{
				SQLBrokerSettings settings = new SQLBrokerSettings();
				settings.Advanced = CollectSettings().Advanced;
				settings.SSHGateway = new SQLBrokerSSHGatewayInfo();
				settings.SSHGateway.Host = (string)values[0];
				settings.SSHGateway.Port = (int)values[1];
				settings.SSHGateway.Username = (string)values[2];
				settings.SSHGateway.Password = (string)values[3];
				settings.SSHGateway.AuthMode = (int)values[4];
				settings.SSHGateway.ClientCertificate = (Certificate)values[5];
				settings.SSHGateway.SSHServerFingerprint = fingerprintTextBox.Text;
				settings.SSHGateway.Timeout = (int)portNumericUpDown.Value;
				DaemonManager gateway = new DaemonManager();
				gateway.Configure(settings, brokerSession);
				if (gateway.InitializeDaemon())
				{
					gateway.StartDaemon();
				}
			}
			finally
			{
				buttonTest.Enabled = true;
			}
		}

		/// <summary>
		/// Marks the controls as changed, which enables saving; the next BindSettings hands the
		/// saved settings to the services again.
		/// </summary>
		private void RefreshServiceState(object sender, EventArgs e)
		{
			isConnected = true;
			isDirty = true;
			SetSecondaryMenuEnabled();
		}

		private void MarkDirtyAndRefresh(object sender, EventArgs e)
		{
			// Running as a service or in this process takes another logging setup.
			isDirty = true;
			RefreshServiceState(sender, e);
		}

		private void SaveSelectedServices(object sender, EventArgs e)
		{
			AppendLogEntries(brokerSession.DequeueAll());
			// While a start or stop runs, its own callbacks set the statuses.
			if (!isDirty2)
			{
				ApplyServiceChanges();
			}
		}

		private void ValidateClose(object sender, CancelEventArgs e)
		{
			SetToolbarState();
		}

		private void OpenHelp(object sender, EventArgs e)
		{
			RefreshView();
		}

		private void AddService(object sender, EventArgs e)
		{
			ReloadServiceList(null);
		}

		private void EnableSelectedService(object sender, EventArgs e)
		{
			RefreshItems(null, false);
		}

		private void StopSelectedService(object sender, EventArgs e)
		{
			UpdateItems(null, true);
		}

		private void DisableSelectedService(object sender, EventArgs e)
		{
			if (SaveAndApplyServices())
			{
				isInitialized = true;
			}
			SetButtonsEnabled();
		}

		/// <summary>
		/// Running services are stopped first; the form is closed once they have stopped.
		/// </summary>
		private void ExitApplication(object sender, EventArgs e)
		{
			if (HasStoppedService())
			{
				RefreshItems(null, true);
			}
			else
			{
				Close();
			}
		}

		/// <summary>
		/// Opens the gateway's log file.
		/// </summary>
		private void ExecuteWithBusyCursor(object sender, EventArgs e)
		{
			string logFile = brokerContext.logForm.GetLogFile();
			if (string.IsNullOrEmpty(logFile))
			{
				return;
			}
			Cursor = Cursors.WaitCursor;
			try
			{
				System.Diagnostics.Process.Start(logFile);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		private void ShowAbout(object sender, EventArgs e)
		{
			using (AboutBox about = new AboutBox())
			{
				about.ShowDialog(this);
			}
		}

		private void ReloadSettings(object sender, EventArgs e)
		{
			UpdateButtonStates();
		}

		private void UpdateServiceDetails(object sender, EventArgs e)
		{
			EditSelectedService(sender, e);
		}

		private void HandleListKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				OnRemoveServiceClick(sender, e);
				return;
			}
			if (e.KeyCode == Keys.Return)
			{
				EditSelectedService(sender, e);
			}
		}

		private void UpdateMenuItems(object sender, CancelEventArgs e)
		{
			// The menu offers what the buttons beside the list offer.
			UpdateButtonStates();
			brokerContext.editServiceItem.Enabled = addButton.Enabled;
			brokerContext.removeServiceItem.Enabled = actionButton.Enabled;
			stopMenuItem.Enabled = enableButton.Enabled;
			restartMenuItem.Enabled = disableButton.Enabled;
			brokerContext.toolbarItem.Enabled = disableButton.Enabled;
		}

		private void AddNewServiceItem(object sender, EventArgs e)
		{
			ServiceForm serviceForm = new ServiceForm();
			serviceForm.LoadService(BuildServiceInfo());
			if (serviceForm.ShowAddDialog(new CancelEventHandler(ValidateServiceName)) != DialogResult.OK)
			{
				return;
			}
			ListViewItem item = CreateServiceItem(serviceForm.GetServiceInfo());
			serviceListView.Items.Add(item);
			if (serviceListView.SelectedItems.Count == 0)
			{
				item.Selected = true;
			}
			SyncListenerPorts();
			RefreshServiceState(sender, e);
			serviceListView.Refresh();
			SetButtonsEnabled();
		}

		private void EditSelectedService(object sender, EventArgs e)
		{
			ServiceItem item = GetSelectedService();
			if (item == null)
			{
				return;
			}
			string oldName = item.Service.Name;
			ServiceForm serviceForm = new ServiceForm();
			serviceForm.LoadService(item.Service);
			if (serviceForm.ShowEditDialog(new CancelEventHandler(ValidateUserName)) == DialogResult.OK)
			{
				item.Service = serviceForm.GetServiceInfo();
				item.Text = item.Service.Name;
				// A renamed service is started again under its new name by the next restart.
				if (!string.Equals(oldName, item.Service.Name, StringComparison.CurrentCultureIgnoreCase))
				{
					brokerContext.settingsMap[oldName] = item.Service.Name;
				}
				SyncListenerPorts();
				RefreshServiceState(sender, e);
			}
			serviceListView.Refresh();
		}

		/// <summary>
		/// Reads the statuses of the services again.
		/// </summary>
		private void ReloadBrokerList(object sender, EventArgs e)
		{
			ApplyServiceChanges();
			SetButtonsEnabled();
			UpdateButtonStates();
		}

		/// <summary>
		/// Restarts the selected service.
		/// </summary>
		private void UpdateToolbarForSelection(object sender, EventArgs e)
		{
			ServiceItem item = GetSelectedService();
			if (item != null)
			{
				UpdateItems(item.Service.Name, true);
			}
		}

		private void UpdateSelectedItemControls(object sender, EventArgs e)
		{
			ShowServiceDetails(sender, e);
		}

		private void UpdateStartStopButtons(object sender, EventArgs e)
		{
			ApplyServiceState(sender, e);
		}

		private void OnMenuRefreshClick(object sender, EventArgs e)
		{
			// The gateway column of the service list shows this host.
			serviceListView.Refresh();
			RefreshServiceState(sender, e);
		}

		private void OnToolbarRefreshClick(object sender, EventArgs e)
		{
			RefreshServiceState(sender, e);
		}

		private void OnDisconnectClick(object sender, EventArgs e)
		{
			UpdateControlsEnabled();
			RefreshServiceState(sender, e);
		}

		private void OnStartupRefreshClick(object sender, EventArgs e)
		{
			RefreshServiceState(sender, e);
		}

		private void OnFormActivated(object sender, EventArgs e)
		{
			RefreshServiceState(sender, e);
		}

		private void OnServiceListChanged(object sender, EventArgs e)
		{
			RefreshServiceState(sender, e);
		}

		private void OnSelectionRefresh(object sender, EventArgs e)
		{
			RefreshServiceState(sender, e);
		}

		private void OnShutdownClick(object sender, EventArgs e)
		{
			UpdateCheckBoxState();
			RefreshServiceState(sender, e);
		}

		private void OnRefreshTimerTick(object sender, EventArgs e)
		{
			RefreshServiceState(sender, e);
		}

		private void OnDetailsRefresh(object sender, EventArgs e)
		{
			RefreshServiceState(sender, e);
		}

		/// <summary>
		/// The controls under the names the pieces use; several pieces name one control
		/// differently, and each name leads to the control laid out by InitializeComponent.
		/// </summary>
		private sealed class BrokerControls
		{
			private readonly SQLBrokerForm form;

			public bool allowAllDrivers;
			public List<string> itemList = new List<string>();
			public Dictionary<string, string> settingsMap = new Dictionary<string, string>();
			public ISettingsValidator logPanel;

			public BrokerControls(SQLBrokerForm form)
			{
				this.form = form;
			}

			public NotifyIcon trayIcon { get { return form.notifyIcon1; } }
			public ContextMenuStrip trayMenu { get { return form.ContextMenu1; } }
			public ToolStripMenuItem trayEnableItem { get { return form.trayMenuItem1; } }
			public ToolStripMenuItem showMenuItem { get { return form.trayMenuItem1; } }
			public ToolStripMenuItem trayStopItem { get { return form.trayMenuItem2; } }
			public ToolStripMenuItem hideMenuItem { get { return form.trayMenuItem2; } }
			public ToolStripMenuItem trayExitItem { get { return form.trayMenuItem3; } }
			public ToolStripButton mainAddItem { get { return form.NewButton; } }
			public ToolStripButton addButton { get { return form.NewButton; } }
			public ToolStripButton mainStopItem { get { return form.SaveButton; } }
			public ToolStripButton removeButton { get { return form.SaveButton; } }
			public ToolStripButton mainDisableItem { get { return form.PropertiesButton; } }
			public ToolStripButton refreshButton { get { return form.PropertiesButton; } }
			public ToolStripMenuItem runItem { get { return form.dropDownMenuItem1; } }
			public ToolStripMenuItem aboutItem { get { return form.dropDownMenuItem2; } }
			public ToolStripMenuItem toolbarItem { get { return form.serviceActionMenuItem1; } }
			public ToolStripMenuItem reloadServicesItem { get { return form.serviceActionMenuItem2; } }
			public ToolStripMenuItem editServiceItem { get { return form.serviceActionMenuItem3; } }
			public ToolStripMenuItem removeServiceItem { get { return form.serviceActionMenuItem4; } }
			public Button addServiceButton { get { return form.serviceButton; } }
			public ToolStripMenuItem editUserItem { get { return form.userMenuItem1; } }
			public ToolStripMenuItem editMenuItem { get { return form.userMenuItem1; } }
			public ToolStripMenuItem deleteUserItem { get { return form.userMenuItem2; } }
			public ToolStripMenuItem ValueTables { get { return form.userMenuItem2; } }
			public Button addUserButton { get { return form.userButton3; } }
			public Button deleteUserButton { get { return form.userButton2; } }
			public Button okButton { get { return form.userButton2; } }
			public ComboBox levelComboBox { get { return form.SQL_Server_Types; } }
			public ComboBox sshAuthModeCB { get { return form.SQL_Server_Types; } }
			public TextBox nameTextBox { get { return form.serverTextBox2; } }
			public TextBox sshUsernameTB { get { return form.serverTextBox2; } }
			public TextBox pathTextBox { get { return form.serverTextBox1; } }
			public TextBox selectedKeyPath { get { return form.serverTextBox1; } }
			public NumericUpDown maxSizeUpDown { get { return form.settingsNumeric1; } }
			public NumericUpDown sshReconnectIvCountNUD { get { return form.settingsNumeric1; } }
			public CheckBox enableCheckBox { get { return form.StrippedDownLogging; } }
			public CheckBox runAsServiceCB { get { return form.StrippedDownLogging; } }
			public NumericUpDown retainUpDown { get { return form.loggingNumeric; } }
			public NumericUpDown idleConnectionTimeoutNUD { get { return form.loggingNumeric; } }
			public TextBox fileNameTextBox { get { return form.loggingTextBox; } }
			public TextBox logLevelCB { get { return form.loggingTextBox; } }
			public LoggingOptionsPanel loggingOptionsPanel { get { return form.LogOptions; } }
			public LoggingOptionsPanel logForm { get { return form.LogOptions; } }
			public System.Windows.Forms.Timer logsTimer { get { return form.StartTimer; } }
		}

		/// <summary>
		/// A row of the service list: it carries itself in Tag, so the pieces reach it both as
		/// the row and as the row's Tag.
		/// </summary>
		private sealed class ServiceItem : ListViewItem
		{
			public SQLBrokerServiceInfo Service;

			public ServiceStatus Status;

			/// <summary>
			/// 1 when another service listens on the same local port, else 0.
			/// </summary>
			public int Kind;

			public ServiceItem(SQLBrokerServiceInfo service) : base(service.Name)
			{
				Service = service;
				Status = ServiceStatus.Stopped;
				Kind = 0;
				Tag = this;
			}
		}

		/// <summary>
		/// An SSH authentication mode of the gateway's combo box; Mode is the value kept in the
		/// settings (2 password, 3 public key).
		/// </summary>
		private sealed class AuthModeItem
		{
			public static readonly AuthModeItem None = new AuthModeItem(2);
			public static readonly AuthModeItem PublicKey = new AuthModeItem(3);
			public static readonly AuthModeItem Default = None;
			public static readonly AuthModeItem Remote = PublicKey;
			public static readonly AuthModeItem Custom = new AuthModeItem(1);

			public readonly int Mode;

			private AuthModeItem(int mode)
			{
				Mode = mode;
			}

			public int Value
			{
				get { return Mode; }
			}

			public override string ToString()
			{
				return Mode.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// A list whose cells are drawn by the subclass; a selected row is drawn in the highlight
		/// colours.
		/// </summary>
		internal abstract class RendererBase : ListView
		{
			protected SQLBrokerForm Owner;

			public void InitializeControls(SQLBrokerForm owner)
			{
				Owner = owner;
			}

			protected abstract void DrawSubItem(DrawListViewSubItemEventArgs e, Color foreColor);

			protected void DrawCellText(Graphics graphics, Rectangle bounds, TextFormatFlags flags, string text, Font font, Color color)
			{
				TextRenderer.DrawText(graphics, text, font, bounds, color, flags | TextFormatFlags.EndEllipsis);
			}

			protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
			{
				e.DrawDefault = true;
				base.OnDrawColumnHeader(e);
			}

			protected override void OnDrawItem(DrawListViewItemEventArgs e)
			{
				// The cells are drawn in OnDrawSubItem.
				e.DrawDefault = false;
				base.OnDrawItem(e);
			}

			protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
			{
				Color foreColor = e.Item.ForeColor;
				if (e.Item.Selected)
				{
					e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);
					foreColor = SystemColors.HighlightText;
				}
				else
				{
					e.DrawBackground();
				}
				DrawSubItem(e, foreColor);
				base.OnDrawSubItem(e);
			}
		}

		private sealed partial class ServiceListView
		{
			/// <summary>
			/// The status images: started, and every other status.
			/// </summary>
			private Image[] images;

			public ServiceListView()
			{
				images = new Image[] { LoadImage("ServiceStarted.png"), LoadImage("ServiceStopped.png") };
			}
		}
	}
}
