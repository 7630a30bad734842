namespace MelmeTro.core
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// The dialog that adds or edits one service of the gateway: its name, wire protocol, local
	/// address and port, the remote port on the SSH gateway, TLS, and its start type (0 automatic,
	/// 1 manual, 2 disabled). The service's logs, databases and privileges are kept as loaded.
	/// </summary>
	partial class ServiceForm : Form
	{
		private SQLBrokerServiceInfo service;
		private CancelEventHandler nameValidator;
		private TableLayoutPanel fieldsPanel;
		private TextBox nameTextBox;
		private TextBox typeTextBox;
		private TextBox hostTextBox;
		private NumericUpDown portNumeric;
		private NumericUpDown remotePortNumeric;
		private CheckBox sslCheckBox;
		private CheckBox exposeCheckBox;
		private ComboBox startupComboBox;
		private Button okButton;
		private Button cancelButton;

		public ServiceForm()
		{
			this.fieldsPanel = new TableLayoutPanel();
			this.nameTextBox = new TextBox();
			this.typeTextBox = new TextBox();
			this.hostTextBox = new TextBox();
			this.portNumeric = new NumericUpDown();
			this.remotePortNumeric = new NumericUpDown();
			this.sslCheckBox = new CheckBox();
			this.exposeCheckBox = new CheckBox();
			this.startupComboBox = new ComboBox();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.SuspendLayout();
			this.fieldsPanel.ColumnCount = 2;
			this.fieldsPanel.Dock = DockStyle.Top;
			this.fieldsPanel.AutoSize = true;
			this.portNumeric.Maximum = 65535;
			this.remotePortNumeric.Maximum = 65535;
			this.sslCheckBox.Text = "SSL";
			this.exposeCheckBox.Text = "SSH";
			this.startupComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.startupComboBox.Items.AddRange(new object[] { "Automatic", "Manual", "Disabled" });
			AddRow("Name", this.nameTextBox);
			AddRow("Type", this.typeTextBox);
			AddRow("Host", this.hostTextBox);
			AddRow("Port", this.portNumeric);
			AddRow("Remote port", this.remotePortNumeric);
			AddRow("", this.sslCheckBox);
			AddRow("", this.exposeCheckBox);
			AddRow("Startup", this.startupComboBox);
			this.okButton.Text = "OK";
			this.okButton.Location = new System.Drawing.Point(116, 250);
			this.okButton.Click += new EventHandler(OnOkClick);
			this.cancelButton.Text = "Cancel";
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(197, 250);
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(284, 285);
			this.Controls.Add(this.fieldsPanel);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ServiceForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void AddRow(string label, Control control)
		{
			Label caption = new Label();
			caption.Text = label;
			caption.AutoSize = true;
			control.Dock = DockStyle.Fill;
			this.fieldsPanel.Controls.Add(caption);
			this.fieldsPanel.Controls.Add(control);
		}

		public void LoadService(SQLBrokerServiceInfo info)
		{
			this.service = info;
			this.nameTextBox.Text = info.Name;
			this.typeTextBox.Text = info.ServiceType;
			this.hostTextBox.Text = info.LocalHost;
			this.portNumeric.Value = info.LocalPort;
			this.remotePortNumeric.Value = info.RemoteListeningPort;
			this.sslCheckBox.Checked = info.EnableSSL;
			this.exposeCheckBox.Checked = info.ExposeOnGateway;
			if (info.StartupType >= 0 && info.StartupType < this.startupComboBox.Items.Count)
			{
				this.startupComboBox.SelectedIndex = info.StartupType;
			}
		}

		/// <summary>
		/// Shows the dialog for a new service; validator gets the entered name as sender and
		/// rejects it by setting Cancel.
		/// </summary>
		public DialogResult ShowAddDialog(CancelEventHandler validator)
		{
			this.Text = "Add Service";
			this.nameValidator = validator;
			return ShowDialog();
		}

		public DialogResult ShowEditDialog(CancelEventHandler validator)
		{
			this.Text = "Edit Service";
			this.nameValidator = validator;
			return ShowDialog();
		}

		public SQLBrokerServiceInfo GetServiceInfo()
		{
			return this.service;
		}

		/// <summary>
		/// A name the validator rejects keeps the dialog open; otherwise the entered values are
		/// written to the service and the dialog closes with OK.
		/// </summary>
		private void OnOkClick(object sender, EventArgs e)
		{
			CancelEventArgs args = new CancelEventArgs();
			if (this.nameValidator != null)
			{
				this.nameValidator(this.nameTextBox.Text, args);
			}
			if (args.Cancel)
			{
				this.nameTextBox.Focus();
				return;
			}
			this.service.Name = this.nameTextBox.Text;
			this.service.ServiceType = this.typeTextBox.Text;
			this.service.LocalHost = this.hostTextBox.Text;
			this.service.LocalPort = (int)this.portNumeric.Value;
			this.service.RemoteListeningPort = (int)this.remotePortNumeric.Value;
			this.service.EnableSSL = this.sslCheckBox.Checked;
			this.service.ExposeOnGateway = this.exposeCheckBox.Checked;
			this.service.StartupType = this.startupComboBox.SelectedIndex;
			this.DialogResult = DialogResult.OK;
		}
	}
}
