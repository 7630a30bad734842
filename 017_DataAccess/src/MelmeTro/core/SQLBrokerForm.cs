namespace MelmeTro.core
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Threading;
	using Microsoft.Win32;

	using System.ServiceProcess;
	using System.Configuration.Install;
	using System.Management;
	using System.Security.Principal;

	public partial class SQLBrokerForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Layout stays suspended until all controls are added; StartTimer runs from construction
		/// (AttachHandlers gives it SaveSelectedServices); settingsNumeric1 starts at -1.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SQLBrokerForm));
			this.Toolbar = new System.Windows.Forms.ToolStrip();
			this.NewButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonRefresh = new System.Windows.Forms.ToolStripButton();
			this.SaveButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.PropertiesButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripButton = new System.Windows.Forms.ToolStripButton();
			this.statusStrip = new System.Windows.Forms.StatusStrip();
			this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.StatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
			this.StatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
			this.TabManager = new System.Windows.Forms.TabControl();
			this.Started = new System.Windows.Forms.TabPage();
			this.StartGroup = new System.Windows.Forms.GroupBox();
			this.buttonPanel = new System.Windows.Forms.Panel();
			this.logBox = new System.Windows.Forms.RichTextBox();
			this.DiagnosticLogFileGroup = new System.Windows.Forms.GroupBox();
			this.StrippedDownLogging = new System.Windows.Forms.CheckBox();
			this.servicesPage = new System.Windows.Forms.TabPage();
			this.servicesGroup = new System.Windows.Forms.GroupBox();
			this.disableButton = new System.Windows.Forms.Button();
			this.enableButton = new System.Windows.Forms.Button();
			this.addButton = new System.Windows.Forms.Button();
			this.actionButton = new System.Windows.Forms.Button();
			this.serviceButton = new System.Windows.Forms.Button();
			this.serviceListView = new ServiceListView();
			this.serviceColumn1 = new System.Windows.Forms.ColumnHeader();
			this.serviceColumn2 = new System.Windows.Forms.ColumnHeader();
			this.serviceColumn3 = new System.Windows.Forms.ColumnHeader();
			this.nameColumn = new System.Windows.Forms.ColumnHeader();
			this.serviceColumn5 = new System.Windows.Forms.ColumnHeader();
			this.serviceColumn6 = new System.Windows.Forms.ColumnHeader();
			this.serviceMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.stopMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.restartMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.serviceActionMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.serviceMenuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.serviceMenuSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.serviceMenuSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.serviceActionMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.startMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.serviceActionMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
			this.serviceActionMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
			this.usersPage = new System.Windows.Forms.TabPage();
			this.usersGroup = new System.Windows.Forms.GroupBox();
			this.refreshButton = new System.Windows.Forms.Button();
			this.userButton2 = new System.Windows.Forms.Button();
			this.userButton3 = new System.Windows.Forms.Button();
			this.serviceMenuItem = new UserListView();
			this.userColumn1 = new System.Windows.Forms.ColumnHeader();
			this.userColumn2 = new System.Windows.Forms.ColumnHeader();
			this.userMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.userMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.userMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.Configuration = new System.Windows.Forms.TabPage();
			this.settingsGroup = new System.Windows.Forms.GroupBox();
			this.enabledCheckBox = new System.Windows.Forms.CheckBox();
			this.descriptionLabel2 = new System.Windows.Forms.Label();
			this.countLabel = new System.Windows.Forms.Label();
			this.settingsLabel1 = new System.Windows.Forms.Label();
			this.settingsLabel2 = new System.Windows.Forms.Label();
			this.settingsNumeric1 = new System.Windows.Forms.NumericUpDown();
			this.intervalUpDown = new System.Windows.Forms.NumericUpDown();
			this.settingsLabel3 = new System.Windows.Forms.Label();
			this.portNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.ServerGroup = new System.Windows.Forms.GroupBox();
			this.buttonTest = new System.Windows.Forms.Button();
			this.numericPort = new System.Windows.Forms.NumericUpDown();
			this.applyButton = new System.Windows.Forms.Button();
			this.SQL_Server_Types = new System.Windows.Forms.ComboBox();
			this.fingerprintTextBox = new System.Windows.Forms.TextBox();
			this.serverLabel1 = new System.Windows.Forms.Label();
			this.serverTextBox1 = new System.Windows.Forms.TextBox();
			this.infoLabel = new System.Windows.Forms.Label();
			this.descriptionTextBox = new System.Windows.Forms.TextBox();
			this.serverTextBox2 = new System.Windows.Forms.TextBox();
			this.serverLabel2 = new System.Windows.Forms.Label();
			this.hintLabel = new System.Windows.Forms.Label();
			this.hostLabel = new System.Windows.Forms.Label();
			this.hostTextBox = new System.Windows.Forms.TextBox();
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.serverLabel3 = new System.Windows.Forms.Label();
			this.Logging = new System.Windows.Forms.TabPage();
			this.loggingGroup = new System.Windows.Forms.GroupBox();
			this.loggingButton = new System.Windows.Forms.Button();
			this.maxConnectionsNumeric = new System.Windows.Forms.NumericUpDown();
			this.loggingNumeric = new System.Windows.Forms.NumericUpDown();
			this.loggingTextBox = new System.Windows.Forms.TextBox();
			this.loggingLabel1 = new System.Windows.Forms.Label();
			this.loggingLabel2 = new System.Windows.Forms.Label();
			this.loggingLabel3 = new System.Windows.Forms.Label();
			this.loggingLabel4 = new System.Windows.Forms.Label();
			this.logOptionsGroup = new System.Windows.Forms.GroupBox();
			this.LogOptions = new MelmeTro.core.LoggingOptionsPanel();
			this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
			this.ContextMenu1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.fileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.trayMenuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.settingsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.trayMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.trayMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.trayMenuSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.trayMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
			this.StartTimer = new System.Windows.Forms.Timer(this.components);
			this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
			this.dropDownMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.dropDownSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.dropDownMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.Toolbar.SuspendLayout();
			this.statusStrip.SuspendLayout();
			this.TabManager.SuspendLayout();
			this.Started.SuspendLayout();
			this.StartGroup.SuspendLayout();
			this.buttonPanel.SuspendLayout();
			this.DiagnosticLogFileGroup.SuspendLayout();
			this.servicesPage.SuspendLayout();
			this.servicesGroup.SuspendLayout();
			this.serviceMenu.SuspendLayout();
			this.usersPage.SuspendLayout();
			this.usersGroup.SuspendLayout();
			this.userMenu.SuspendLayout();
			this.Configuration.SuspendLayout();
			this.settingsGroup.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.settingsNumeric1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.intervalUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.portNumericUpDown)).BeginInit();
			this.ServerGroup.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericPort)).BeginInit();
			this.Logging.SuspendLayout();
			this.loggingGroup.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.maxConnectionsNumeric)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.loggingNumeric)).BeginInit();
			this.logOptionsGroup.SuspendLayout();
			this.ContextMenu1.SuspendLayout();
			this.SuspendLayout();
			// 
			// Toolbar
			// 
			this.Toolbar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.NewButton,
            this.toolStripButtonRefresh,
            this.SaveButton,
            this.toolStripSeparator1,
            this.PropertiesButton,
            this.toolStripSeparator2,
            this.toolStripButton,
            this.toolStripDropDownButton1});
			resources.ApplyResources(this.Toolbar, "Toolbar");
			this.Toolbar.Name = "Toolbar";
			// 
			// NewButton
			// 
			resources.ApplyResources(this.NewButton, "NewButton");
			this.NewButton.Name = "NewButton";
			// 
			// toolStripButtonRefresh
			// 
			resources.ApplyResources(this.toolStripButtonRefresh, "OpenButton");
			this.toolStripButtonRefresh.Name = "OpenButton";
			// 
			// SaveButton
			// 
			resources.ApplyResources(this.SaveButton, "SaveButton");
			this.SaveButton.Name = "SaveButton";
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// 
			// PropertiesButton
			// 
			resources.ApplyResources(this.PropertiesButton, "PropertiesButton");
			this.PropertiesButton.Name = "PropertiesButton";
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
			// 
			// toolStripButton
			// 
			resources.ApplyResources(this.toolStripButton, "PortMap");
			this.toolStripButton.Name = "PortMap";
			// 
			// statusStrip
			// 
			this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusLabel,
            this.StatusLabel1,
            this.StatusLabel2});
			resources.ApplyResources(this.statusStrip, "statusStrip1");
			this.statusStrip.Name = "statusStrip1";
			// 
			// statusLabel
			// 
			this.statusLabel.Name = "StatusBadge";
			resources.ApplyResources(this.statusLabel, "StatusBadge");
			// 
			// StatusLabel1
			// 
			this.StatusLabel1.Name = "StatusLabel1";
			resources.ApplyResources(this.StatusLabel1, "StatusLabel1");
			// 
			// StatusLabel2
			// 
			this.StatusLabel2.Name = "StatusLabel2";
			resources.ApplyResources(this.StatusLabel2, "StatusLabel2");
			// 
			// TabManager
			// 
			this.TabManager.Controls.Add(this.Started);
			this.TabManager.Controls.Add(this.servicesPage);
			this.TabManager.Controls.Add(this.usersPage);
			this.TabManager.Controls.Add(this.Configuration);
			this.TabManager.Controls.Add(this.Logging);
			resources.ApplyResources(this.TabManager, "TabManager");
			this.TabManager.Name = "TabManager";
			this.TabManager.SelectedIndex = 0;
			// 
			// Started
			// 
			this.Started.Controls.Add(this.StartGroup);
			this.Started.Controls.Add(this.DiagnosticLogFileGroup);
			resources.ApplyResources(this.Started, "Started");
			this.Started.Name = "Started";
			this.Started.UseVisualStyleBackColor = true;
			// 
			// StartGroup
			// 
			resources.ApplyResources(this.StartGroup, "StartGroup");
			this.StartGroup.Controls.Add(this.buttonPanel);
			this.StartGroup.Name = "StartGroup";
			this.StartGroup.TabStop = false;
			// 
			// buttonPanel
			// 
			resources.ApplyResources(this.buttonPanel, "StatusGrid");
			this.buttonPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.buttonPanel.Controls.Add(this.logBox);
			this.buttonPanel.Name = "StatusGrid";
			// 
			// logBox
			// 
			this.logBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			resources.ApplyResources(this.logBox, "logBox");
			this.logBox.Name = "logBox";
			this.logBox.ReadOnly = true;
			// 
			// DiagnosticLogFileGroup
			// 
			resources.ApplyResources(this.DiagnosticLogFileGroup, "DiagnosticLogFileGroup");
			this.DiagnosticLogFileGroup.Controls.Add(this.StrippedDownLogging);
			this.DiagnosticLogFileGroup.Name = "DiagnosticLogFileGroup";
			this.DiagnosticLogFileGroup.TabStop = false;
			// 
			// StrippedDownLogging
			// 
			resources.ApplyResources(this.StrippedDownLogging, "StrippedDownLogging");
			this.StrippedDownLogging.Name = "StrippedDownLogging";
			this.StrippedDownLogging.UseVisualStyleBackColor = true;
			// 
			// servicesPage
			// 
			this.servicesPage.Controls.Add(this.servicesGroup);
			resources.ApplyResources(this.servicesPage, "servicesPage");
			this.servicesPage.Name = "servicesPage";
			this.servicesPage.UseVisualStyleBackColor = true;
			// 
			// servicesGroup
			// 
			resources.ApplyResources(this.servicesGroup, "servicesGroup");
			this.servicesGroup.Controls.Add(this.disableButton);
			this.servicesGroup.Controls.Add(this.enableButton);
			this.servicesGroup.Controls.Add(this.addButton);
			this.servicesGroup.Controls.Add(this.actionButton);
			this.servicesGroup.Controls.Add(this.serviceButton);
			this.servicesGroup.Controls.Add(this.serviceListView);
			this.servicesGroup.Name = "servicesGroup";
			this.servicesGroup.TabStop = false;
			// 
			// disableButton
			// 
			resources.ApplyResources(this.disableButton, "disableButton");
			this.disableButton.Name = "disableButton";
			this.disableButton.UseVisualStyleBackColor = true;
			// 
			// enableButton
			// 
			resources.ApplyResources(this.enableButton, "enableButton");
			this.enableButton.Name = "enableButton";
			this.enableButton.UseVisualStyleBackColor = true;
			// 
			// addButton
			// 
			resources.ApplyResources(this.addButton, "addButton");
			this.addButton.Name = "addButton";
			this.addButton.UseVisualStyleBackColor = true;
			// 
			// actionButton
			// 
			resources.ApplyResources(this.actionButton, "actionButton");
			this.actionButton.Name = "actionButton";
			this.actionButton.UseVisualStyleBackColor = true;
			// 
			// serviceButton
			// 
			resources.ApplyResources(this.serviceButton, "serviceButton");
			this.serviceButton.Name = "serviceButton";
			this.serviceButton.UseVisualStyleBackColor = true;
			// 
			// serviceListView
			// 
			resources.ApplyResources(this.serviceListView, "AddressList");
			this.serviceListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.serviceColumn1,
            this.serviceColumn2,
            this.serviceColumn3,
            this.nameColumn,
            this.serviceColumn5,
            this.serviceColumn6});
			this.serviceListView.ContextMenuStrip = this.serviceMenu;
			this.serviceListView.FullRowSelect = true;
			this.serviceListView.HideSelection = false;
			this.serviceListView.Name = "AddressList";
			this.serviceListView.OwnerDraw = true;
			this.serviceListView.UseCompatibleStateImageBehavior = false;
			this.serviceListView.View = System.Windows.Forms.View.Details;
			// 
			// serviceColumn1
			// 
			resources.ApplyResources(this.serviceColumn1, "AddressList_Address");
			// 
			// serviceColumn2
			// 
			resources.ApplyResources(this.serviceColumn2, "AddressList_Port");
			// 
			// serviceColumn3
			// 
			resources.ApplyResources(this.serviceColumn3, "AddressList_Protocol");
			// 
			// nameColumn
			// 
			resources.ApplyResources(this.nameColumn, "AddressList_Prefix");
			// 
			// serviceColumn5
			// 
			resources.ApplyResources(this.serviceColumn5, "SQLConnectTimeout");
			// 
			// serviceColumn6
			// 
			resources.ApplyResources(this.serviceColumn6, "SQLCommandTimeout");
			// 
			// serviceMenu
			// 
			this.serviceMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.stopMenuItem,
            this.restartMenuItem,
            this.serviceActionMenuItem1,
            this.serviceMenuSeparator1,
            this.serviceActionMenuItem2,
            this.serviceMenuSeparator2,
            this.startMenuItem,
            this.serviceActionMenuItem3,
            this.serviceMenuSeparator3,
            this.serviceActionMenuItem4});
			this.serviceMenu.Name = "AddressMenu";
			resources.ApplyResources(this.serviceMenu, "AddressMenu");
			// 
			// stopMenuItem
			// 
			this.stopMenuItem.Name = "stopMenuItem";
			resources.ApplyResources(this.stopMenuItem, "stopMenuItem");
			// 
			// restartMenuItem
			// 
			this.restartMenuItem.Name = "restartMenuItem";
			resources.ApplyResources(this.restartMenuItem, "restartMenuItem");
			// 
			// serviceActionMenuItem1
			// 
			this.serviceActionMenuItem1.Name = "serviceActionMenuItem1";
			resources.ApplyResources(this.serviceActionMenuItem1, "serviceActionMenuItem1");
			// 
			// serviceMenuSeparator1
			// 
			this.serviceMenuSeparator1.Name = "toolStripSeparator4";
			resources.ApplyResources(this.serviceMenuSeparator1, "toolStripSeparator4");
			// 
			// serviceMenuSeparator2
			// 
			this.serviceMenuSeparator2.Name = "serviceMenuSeparator2";
			resources.ApplyResources(this.serviceMenuSeparator2, "serviceMenuSeparator2");
			// 
			// serviceMenuSeparator3
			// 
			this.serviceMenuSeparator3.Name = "serviceMenuSeparator3";
			resources.ApplyResources(this.serviceMenuSeparator3, "serviceMenuSeparator3");
			// 
			// serviceActionMenuItem2
			// 
			this.serviceActionMenuItem2.Name = "serviceActionMenuItem2";
			resources.ApplyResources(this.serviceActionMenuItem2, "serviceActionMenuItem2");
			// 
			// serviceActionMenuItem4
			// 
			this.serviceActionMenuItem4.Name = "serviceActionMenuItem4";
			resources.ApplyResources(this.serviceActionMenuItem4, "serviceActionMenuItem4");
			// 
			// startMenuItem
			// 
			this.startMenuItem.Name = "startMenuItem";
			resources.ApplyResources(this.startMenuItem, "startMenuItem");
			// 
			// serviceActionMenuItem3
			// 
			this.serviceActionMenuItem3.Name = "serviceActionMenuItem3";
			resources.ApplyResources(this.serviceActionMenuItem3, "serviceActionMenuItem3");
			// 
			// usersPage
			// 
			this.usersPage.Controls.Add(this.usersGroup);
			resources.ApplyResources(this.usersPage, "usersPage");
			this.usersPage.Name = "usersPage";
			this.usersPage.UseVisualStyleBackColor = true;
			// 
			// usersGroup
			// 
			resources.ApplyResources(this.usersGroup, "usersGroup");
			this.usersGroup.Controls.Add(this.refreshButton);
			this.usersGroup.Controls.Add(this.userButton2);
			this.usersGroup.Controls.Add(this.userButton3);
			this.usersGroup.Controls.Add(this.serviceMenuItem);
			this.usersGroup.Name = "usersGroup";
			this.usersGroup.TabStop = false;
			// 
			// refreshButton
			// 
			resources.ApplyResources(this.refreshButton, "refreshButton");
			this.refreshButton.Name = "refreshButton";
			this.refreshButton.UseVisualStyleBackColor = true;
			// 
			// userButton2
			// 
			resources.ApplyResources(this.userButton2, "userButton2");
			this.userButton2.Name = "userButton2";
			this.userButton2.UseVisualStyleBackColor = true;
			// 
			// userButton3
			// 
			resources.ApplyResources(this.userButton3, "userButton3");
			this.userButton3.Name = "userButton3";
			this.userButton3.UseVisualStyleBackColor = true;
			// 
			// serviceMenuItem
			// 
			resources.ApplyResources(this.serviceMenuItem, "EventList");
			this.serviceMenuItem.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.userColumn1,
            this.userColumn2});
			this.serviceMenuItem.ContextMenuStrip = this.userMenu;
			this.serviceMenuItem.FullRowSelect = true;
			this.serviceMenuItem.HideSelection = false;
			this.serviceMenuItem.Name = "EventList";
			this.serviceMenuItem.OwnerDraw = true;
			this.serviceMenuItem.UseCompatibleStateImageBehavior = false;
			this.serviceMenuItem.View = System.Windows.Forms.View.Details;
			// 
			// userColumn1
			// 
			resources.ApplyResources(this.userColumn1, "EventList_EvTime");
			// 
			// userColumn2
			// 
			resources.ApplyResources(this.userColumn2, "EventList_Source");
			// 
			// userMenu
			// 
			this.userMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.userMenuItem1,
            this.userMenuItem2});
			this.userMenu.Name = "ClearMenu";
			resources.ApplyResources(this.userMenu, "EventMenu");
			// 
			// userMenuItem1
			// 
			this.userMenuItem1.Name = "ClearMenu_Clear";
			resources.ApplyResources(this.userMenuItem1, "ClearMenu_Clear");
			// 
			// userMenuItem2
			// 
			this.userMenuItem2.Name = "ClearMenu_Export";
			resources.ApplyResources(this.userMenuItem2, "ClearMenu_Export");
			// 
			// Configuration
			// 
			this.Configuration.Controls.Add(this.settingsGroup);
			this.Configuration.Controls.Add(this.ServerGroup);
			resources.ApplyResources(this.Configuration, "Configuration");
			this.Configuration.Name = "Configuration";
			this.Configuration.UseVisualStyleBackColor = true;
			// 
			// settingsGroup
			// 
			resources.ApplyResources(this.settingsGroup, "IPWorksConfigGroup");
			this.settingsGroup.Controls.Add(this.enabledCheckBox);
			this.settingsGroup.Controls.Add(this.descriptionLabel2);
			this.settingsGroup.Controls.Add(this.countLabel);
			this.settingsGroup.Controls.Add(this.settingsLabel1);
			this.settingsGroup.Controls.Add(this.settingsLabel2);
			this.settingsGroup.Controls.Add(this.settingsNumeric1);
			this.settingsGroup.Controls.Add(this.intervalUpDown);
			this.settingsGroup.Controls.Add(this.settingsLabel3);
			this.settingsGroup.Controls.Add(this.portNumericUpDown);
			this.settingsGroup.Name = "IPWorksConfigGroup";
			this.settingsGroup.TabStop = false;
			// 
			// enabledCheckBox
			// 
			resources.ApplyResources(this.enabledCheckBox, "enabledCheckBox");
			this.enabledCheckBox.Name = "enabledCheckBox";
			this.enabledCheckBox.UseVisualStyleBackColor = true;
			// 
			// descriptionLabel2
			// 
			resources.ApplyResources(this.descriptionLabel2, "IPWorks_lblCacheRecords");
			this.descriptionLabel2.Name = "IPWorks_lblCacheRecords";
			// 
			// countLabel
			// 
			resources.ApplyResources(this.countLabel, "IPWorks_lblMaxRecords");
			this.countLabel.Name = "IPWorks_lblMaxRecords";
			// 
			// settingsLabel1
			// 
			resources.ApplyResources(this.settingsLabel1, "label11");
			this.settingsLabel1.Name = "label11";
			// 
			// settingsLabel2
			// 
			resources.ApplyResources(this.settingsLabel2, "IPWorks_lblCacheSeconds");
			this.settingsLabel2.Name = "IPWorks_lblCacheSeconds";
			// 
			// settingsNumeric1
			// 
			resources.ApplyResources(this.settingsNumeric1, "IPWorks_txtMetaCacheMaxRecords");
			this.settingsNumeric1.Maximum = new decimal(new int[] {
            9999999,
            0,
            0,
            0});
			this.settingsNumeric1.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
			this.settingsNumeric1.Name = "IPWorks_txtMetaCacheMaxRecords";
			this.settingsNumeric1.Value = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
			// 
			// intervalUpDown
			// 
			resources.ApplyResources(this.intervalUpDown, "IPWorks_txtMetaCacheFreq");
			this.intervalUpDown.Maximum = new decimal(new int[] {
            9999999,
            0,
            0,
            0});
			this.intervalUpDown.Name = "IPWorks_txtMetaCacheFreq";
			this.intervalUpDown.Value = new decimal(new int[] {
            15,
            0,
            0,
            0});
			// 
			// settingsLabel3
			// 
			resources.ApplyResources(this.settingsLabel3, "IPWorks_lblMaxMinutes");
			this.settingsLabel3.Name = "IPWorks_lblMaxMinutes";
			// 
			// portNumericUpDown
			// 
			resources.ApplyResources(this.portNumericUpDown, "IPWorks_txtMetaCacheMaxAge");
			this.portNumericUpDown.Maximum = new decimal(new int[] {
            9999999,
            0,
            0,
            0});
			this.portNumericUpDown.Name = "IPWorks_txtMetaCacheMaxAge";
			this.portNumericUpDown.Value = new decimal(new int[] {
            15,
            0,
            0,
            0});
			// 
			// ServerGroup
			// 
			resources.ApplyResources(this.ServerGroup, "ServerGroup");
			this.ServerGroup.Controls.Add(this.buttonTest);
			this.ServerGroup.Controls.Add(this.numericPort);
			this.ServerGroup.Controls.Add(this.applyButton);
			this.ServerGroup.Controls.Add(this.SQL_Server_Types);
			this.ServerGroup.Controls.Add(this.fingerprintTextBox);
			this.ServerGroup.Controls.Add(this.serverLabel1);
			this.ServerGroup.Controls.Add(this.serverTextBox1);
			this.ServerGroup.Controls.Add(this.infoLabel);
			this.ServerGroup.Controls.Add(this.descriptionTextBox);
			this.ServerGroup.Controls.Add(this.serverTextBox2);
			this.ServerGroup.Controls.Add(this.serverLabel2);
			this.ServerGroup.Controls.Add(this.hintLabel);
			this.ServerGroup.Controls.Add(this.hostLabel);
			this.ServerGroup.Controls.Add(this.hostTextBox);
			this.ServerGroup.Controls.Add(this.descriptionLabel);
			this.ServerGroup.Controls.Add(this.serverLabel3);
			this.ServerGroup.Name = "ServerGroup";
			this.ServerGroup.TabStop = false;
			// 
			// buttonTest
			// 
			resources.ApplyResources(this.buttonTest, "button2");
			this.buttonTest.Name = "button2";
			this.buttonTest.UseVisualStyleBackColor = true;
			// 
			// numericPort
			// 
			resources.ApplyResources(this.numericPort, "MySQLPort");
			this.numericPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
			this.numericPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numericPort.Name = "MySQLPort";
			this.numericPort.Value = new decimal(new int[] {
            3306,
            0,
            0,
            0});
			// 
			// applyButton
			// 
			resources.ApplyResources(this.applyButton, "applyButton");
			this.applyButton.Name = "applyButton";
			this.applyButton.UseVisualStyleBackColor = true;
			// 
			// SQL_Server_Types
			// 
			this.SQL_Server_Types.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.SQL_Server_Types.FormattingEnabled = true;
			resources.ApplyResources(this.SQL_Server_Types, "SQL_Server_Types");
			this.SQL_Server_Types.Name = "SQL_Server_Types";
			// 
			// fingerprintTextBox
			// 
			resources.ApplyResources(this.fingerprintTextBox, "fingerprintTextBox");
			this.fingerprintTextBox.Name = "fingerprintTextBox";
			this.fingerprintTextBox.ReadOnly = true;
			// 
			// serverLabel1
			// 
			resources.ApplyResources(this.serverLabel1, "label5");
			this.serverLabel1.Name = "label5";
			// 
			// serverTextBox1
			// 
			resources.ApplyResources(this.serverTextBox1, "PrimaryRealm");
			this.serverTextBox1.Name = "PrimaryRealm";
			this.serverTextBox1.ReadOnly = true;
			// 
			// infoLabel
			// 
			resources.ApplyResources(this.infoLabel, "label1");
			this.infoLabel.Name = "label1";
			// 
			// descriptionTextBox
			// 
			resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
			this.descriptionTextBox.Name = "descriptionTextBox";
			// 
			// serverTextBox2
			// 
			resources.ApplyResources(this.serverTextBox2, "serverTextBox2");
			this.serverTextBox2.Name = "serverTextBox2";
			// 
			// serverLabel2
			// 
			resources.ApplyResources(this.serverLabel2, "label7");
			this.serverLabel2.Name = "label7";
			// 
			// hintLabel
			// 
			resources.ApplyResources(this.hintLabel, "hintLabel");
			this.hintLabel.Name = "hintLabel";
			// 
			// hostLabel
			// 
			resources.ApplyResources(this.hostLabel, "hostLabel");
			this.hostLabel.Name = "hostLabel";
			// 
			// hostTextBox
			// 
			resources.ApplyResources(this.hostTextBox, "hostTextBox");
			this.hostTextBox.Name = "hostTextBox";
			// 
			// descriptionLabel
			// 
			resources.ApplyResources(this.descriptionLabel, "descriptionLabel");
			this.descriptionLabel.Name = "descriptionLabel";
			// 
			// serverLabel3
			// 
			resources.ApplyResources(this.serverLabel3, "serverLabel3");
			this.serverLabel3.Name = "serverLabel3";
			// 
			// Logging
			// 
			this.Logging.Controls.Add(this.loggingGroup);
			this.Logging.Controls.Add(this.logOptionsGroup);
			resources.ApplyResources(this.Logging, "Logging");
			this.Logging.Name = "Logging";
			this.Logging.UseVisualStyleBackColor = true;
			// 
			// loggingGroup
			// 
			resources.ApplyResources(this.loggingGroup, "Advanced");
			this.loggingGroup.Controls.Add(this.loggingButton);
			this.loggingGroup.Controls.Add(this.maxConnectionsNumeric);
			this.loggingGroup.Controls.Add(this.loggingNumeric);
			this.loggingGroup.Controls.Add(this.loggingTextBox);
			this.loggingGroup.Controls.Add(this.loggingLabel1);
			this.loggingGroup.Controls.Add(this.loggingLabel2);
			this.loggingGroup.Controls.Add(this.loggingLabel3);
			this.loggingGroup.Controls.Add(this.loggingLabel4);
			this.loggingGroup.Name = "Advanced";
			this.loggingGroup.TabStop = false;
			// 
			// loggingButton
			// 
			resources.ApplyResources(this.loggingButton, "AdvancedButton_Timeout");
			this.loggingButton.Name = "AdvancedButton_Timeout";
			this.loggingButton.UseVisualStyleBackColor = true;
			// 
			// maxConnectionsNumeric
			// 
			resources.ApplyResources(this.maxConnectionsNumeric, "maxConnectionsNumeric");
			this.maxConnectionsNumeric.Maximum = new decimal(new int[] {
            9999999,
            0,
            0,
            0});
			this.maxConnectionsNumeric.Name = "maxConnectionsNumeric";
			// 
			// loggingNumeric
			// 
			resources.ApplyResources(this.loggingNumeric, "BrokerTimeout");
			this.loggingNumeric.Maximum = new decimal(new int[] {
            9999999,
            0,
            0,
            0});
			this.loggingNumeric.Name = "BrokerTimeout";
			this.loggingNumeric.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
			// 
			// loggingTextBox
			// 
			resources.ApplyResources(this.loggingTextBox, "loggingTextBox");
			this.loggingTextBox.Name = "loggingTextBox";
			this.loggingTextBox.ReadOnly = true;
			// 
			// loggingLabel1
			// 
			resources.ApplyResources(this.loggingLabel1, "label9");
			this.loggingLabel1.Name = "label9";
			// 
			// loggingLabel2
			// 
			resources.ApplyResources(this.loggingLabel2, "label8");
			this.loggingLabel2.Name = "label8";
			// 
			// loggingLabel3
			// 
			resources.ApplyResources(this.loggingLabel3, "EngineLogFile");
			this.loggingLabel3.Name = "EngineLogFile";
			// 
			// loggingLabel4
			// 
			resources.ApplyResources(this.loggingLabel4, "IPWorks_lblMaxAge");
			this.loggingLabel4.Name = "IPWorks_lblMaxAge";
			// 
			// logOptionsGroup
			// 
			resources.ApplyResources(this.logOptionsGroup, "logOptionsGroup");
			this.logOptionsGroup.Controls.Add(this.LogOptions);
			this.logOptionsGroup.Name = "logOptionsGroup";
			this.logOptionsGroup.TabStop = false;
			// 
			// LogOptions
			// 
			resources.ApplyResources(this.LogOptions, "LogOptions");
			this.LogOptions.Name = "LogOptions";
			// 
			// notifyIcon1
			// 
			this.notifyIcon1.ContextMenuStrip = this.ContextMenu1;
			resources.ApplyResources(this.notifyIcon1, "notifyIcon1");
			// 
			// ContextMenu1
			// 
			this.ContextMenu1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileMenuItem,
            this.trayMenuSeparator1,
            this.settingsMenuItem,
            this.trayMenuItem1,
            this.trayMenuItem2,
            this.trayMenuSeparator2,
            this.trayMenuItem3});
			this.ContextMenu1.Name = "ContextMenu1";
			resources.ApplyResources(this.ContextMenu1, "ContextMenu1");
			// 
			// fileMenuItem
			// 
			this.fileMenuItem.Name = "Silent1";
			resources.ApplyResources(this.fileMenuItem, "Silent1");
			// 
			// trayMenuSeparator1
			// 
			this.trayMenuSeparator1.Name = "toolStripSeparator8";
			resources.ApplyResources(this.trayMenuSeparator1, "toolStripSeparator8");
			// 
			// settingsMenuItem
			// 
			this.settingsMenuItem.Name = "StartMenu";
			resources.ApplyResources(this.settingsMenuItem, "StartMenu");
			// 
			// trayMenuItem1
			// 
			this.trayMenuItem1.Name = "StopMenu";
			resources.ApplyResources(this.trayMenuItem1, "StopMenu");
			// 
			// trayMenuItem2
			// 
			this.trayMenuItem2.Name = "RestartMenu";
			resources.ApplyResources(this.trayMenuItem2, "RestartMenu");
			// 
			// trayMenuSeparator2
			// 
			this.trayMenuSeparator2.Name = "trayMenuSeparator2";
			resources.ApplyResources(this.trayMenuSeparator2, "trayMenuSeparator2");
			// 
			// trayMenuItem3
			// 
			this.trayMenuItem3.Name = "TryStartMenu";
			resources.ApplyResources(this.trayMenuItem3, "TryStartMenu");
			// 
			// StartTimer
			// 
			this.StartTimer.Enabled = true;
			// 
			// toolStripDropDownButton1
			// 
			this.toolStripDropDownButton1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.toolStripDropDownButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.dropDownMenuItem1,
            this.dropDownSeparator,
            this.dropDownMenuItem2});
			resources.ApplyResources(this.toolStripDropDownButton1, "toolStripDropDownButton1");
			this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
			// 
			// dropDownMenuItem1
			// 
			this.dropDownMenuItem1.Name = "dropDownMenuItem1";
			resources.ApplyResources(this.dropDownMenuItem1, "dropDownMenuItem1");
			// 
			// dropDownSeparator
			// 
			this.dropDownSeparator.Name = "toolStripSeparator3";
			resources.ApplyResources(this.dropDownSeparator, "toolStripSeparator3");
			// 
			// dropDownMenuItem2
			// 
			this.dropDownMenuItem2.Name = "dropDownMenuItem2";
			resources.ApplyResources(this.dropDownMenuItem2, "dropDownMenuItem2");
			// 
			// SQLBrokerForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.TabManager);
			this.Controls.Add(this.statusStrip);
			this.Controls.Add(this.Toolbar);
			this.Name = "SQLBrokerForm";
			this.Toolbar.ResumeLayout(false);
			this.Toolbar.PerformLayout();
			this.statusStrip.ResumeLayout(false);
			this.statusStrip.PerformLayout();
			this.TabManager.ResumeLayout(false);
			this.Started.ResumeLayout(false);
			this.StartGroup.ResumeLayout(false);
			this.buttonPanel.ResumeLayout(false);
			this.DiagnosticLogFileGroup.ResumeLayout(false);
			this.DiagnosticLogFileGroup.PerformLayout();
			this.servicesPage.ResumeLayout(false);
			this.servicesGroup.ResumeLayout(false);
			this.serviceMenu.ResumeLayout(false);
			this.usersPage.ResumeLayout(false);
			this.usersGroup.ResumeLayout(false);
			this.userMenu.ResumeLayout(false);
			this.Configuration.ResumeLayout(false);
			this.settingsGroup.ResumeLayout(false);
			this.settingsGroup.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.settingsNumeric1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.intervalUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.portNumericUpDown)).EndInit();
			this.ServerGroup.ResumeLayout(false);
			this.ServerGroup.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericPort)).EndInit();
			this.Logging.ResumeLayout(false);
			this.loggingGroup.ResumeLayout(false);
			this.loggingGroup.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.maxConnectionsNumeric)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.loggingNumeric)).EndInit();
			this.logOptionsGroup.ResumeLayout(false);
			this.ContextMenu1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
