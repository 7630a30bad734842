using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace DataAccess
{
	internal partial class MainForm
	{
		/// <summary>
		/// The form's layout (its designer part was missing): a tab for each store type the chooser
		/// opens (machine and user stores, a PFX file, a key file, a key blob, a public and a private
		/// key) and the tabs restricted launches remove, the panels and row buttons under them, and
		/// OK/Cancel. OK is enabled once a certificate is chosen.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainTabs = new TabControl();
			this.firstTab = new TabPage();
			this.secondTab = new TabPage();
			this.controls.FileStoreTab = new TabPage();
			this.controls.KeyStoreTab = new TabPage();
			this.controls.BlobStoreTab = new TabPage();
			this.controls.PublicKeyTab = new TabPage();
			this.controls.PrivateKeyTab = new TabPage();
			this.controls.ExtendedTab = new TabPage();
			this.controls.AdvancedTab = new TabPage();
			this.controls.ServiceTab = new TabPage();
			this.controls.LoggingTab = new TabPage();
			this.controls.SecurityTab = new TabPage();
			this.pathGroup = new GroupBox();
			this.optionsGroup = new GroupBox();
			this.listGroup = new GroupBox();
			this.detailsGroup = new GroupBox();
			this.credentialsGroup = new GroupBox();
			this.logGroup = new GroupBox();
			this.serverGroup = new GroupBox();
			this.proxyGroup = new GroupBox();
			this.formatCombo = new ComboBox();
			this.certificateList = new ListView();
			this.fileNameColumn = new ColumnHeader();
			this.fileSizeColumn = new ColumnHeader();
			this.detailColumn = new ColumnHeader();
			this.controls.UserLabel = new Label();
			this.controls.UserStoreCombo = new ComboBox();
			this.controls.UserCertificateList = new ListView();
			this.hostTextBox = new TextBox();
			this.browseButton2 = new Button();
			this.controls.PasswordTextBox = new TextBox();
			this.detailList = new ListView();
			this.passwordTextBox = new TextBox();
			this.controls.DetailsBrowseButton = new Button();
			this.controls.DetailsPasswordTextBox = new TextBox();
			this.controls.DetailsTextBox = new TextBox();
			this.controls.CredentialsTextBox = new TextBox();
			this.controls.CredentialsBrowseButton = new Button();
			this.passwordBox = new TextBox();
			this.runButton = new Button();
			this.controls.ContentTextBox = new TextBox();
			this.hostTextBox2 = new TextBox();
			this.browseButton = new Button();
			this.controls.ServerPasswordTextBox = new TextBox();
			this.controls.ServerTextBox = new TextBox();
			this.controls.ProxyTextBox = new TextBox();
			this.closeButton = new Button();
			this.portLabel = new Label();
			this.hintLabel = new Label();
			this.statusLabel = new Label();
			this.controls.OptionsPanel = new Panel();
			this.controls.StatusPanel = new Panel();
			this.controls.RefreshPanel = new Panel();
			this.controls.ExportButton = new Button();
			this.controls.Ⴍ = new Button();
			this.controls.Ⴗ = new Button();
			this.actionButton = new Button();
			this.cancelButton = new Button();
			this.fileDialog = new OpenFileDialog();
			this.SuspendLayout();

			// The machine store: its store names and certificates.
			this.fileNameColumn.Width = 200;
			this.fileSizeColumn.Width = 150;
			this.detailColumn.Width = 100;
			this.formatCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			this.formatCombo.Dock = DockStyle.Top;
			this.formatCombo.SelectedIndexChanged += new EventHandler(this.OnTableChanged);
			this.certificateList.Columns.AddRange(new ColumnHeader[] { this.fileNameColumn, this.fileSizeColumn, this.detailColumn });
			InitializeList(this.certificateList);
			this.pathGroup.Dock = DockStyle.Fill;
			this.pathGroup.Controls.Add(this.certificateList);
			this.pathGroup.Controls.Add(this.formatCombo);
			this.firstTab.Controls.Add(this.pathGroup);

			// The user store: the user, its store names and certificates.
			this.controls.UserLabel.Dock = DockStyle.Top;
			this.controls.UserStoreCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			this.controls.UserStoreCombo.Dock = DockStyle.Top;
			this.controls.UserStoreCombo.SelectedIndexChanged += new EventHandler(this.OnServerChanged);
			InitializeList(this.controls.UserCertificateList);
			this.optionsGroup.Dock = DockStyle.Fill;
			this.optionsGroup.Controls.Add(this.controls.UserCertificateList);
			this.optionsGroup.Controls.Add(this.controls.UserStoreCombo);
			this.optionsGroup.Controls.Add(this.controls.UserLabel);
			this.secondTab.Controls.Add(this.optionsGroup);

			// A PFX file: its path and password, and the certificates it holds.
			this.browseButton2.Click += new EventHandler(this.HandleSourceButtonClick);
			this.controls.PasswordTextBox.UseSystemPasswordChar = true;
			InitializeList(this.detailList);
			this.listGroup.Dock = DockStyle.Fill;
			this.listGroup.Controls.Add(this.detailList);
			AddFieldRow(this.listGroup, this.controls.PasswordTextBox, null);
			AddFieldRow(this.listGroup, this.hostTextBox, this.browseButton2);
			this.controls.FileStoreTab.Controls.Add(this.listGroup);

			// A key file: its path, password and subject.
			this.controls.DetailsBrowseButton.Click += new EventHandler(this.HandleSourceButtonClick);
			this.controls.DetailsPasswordTextBox.UseSystemPasswordChar = true;
			this.detailsGroup.Dock = DockStyle.Fill;
			AddFieldRow(this.detailsGroup, this.controls.DetailsTextBox, null);
			AddFieldRow(this.detailsGroup, this.controls.DetailsPasswordTextBox, null);
			AddFieldRow(this.detailsGroup, this.passwordTextBox, this.controls.DetailsBrowseButton);
			this.controls.KeyStoreTab.Controls.Add(this.detailsGroup);

			// A key blob: its kind and its text, read when the text was edited.
			this.controls.CredentialsBrowseButton.Click += new EventHandler(this.HandleSourceButtonClick);
			this.passwordBox.Multiline = true;
			this.passwordBox.Dock = DockStyle.Fill;
			this.runButton.Dock = DockStyle.Bottom;
			this.runButton.Click += new EventHandler(this.HandleRunClick);
			this.credentialsGroup.Dock = DockStyle.Fill;
			this.credentialsGroup.Controls.Add(this.passwordBox);
			this.credentialsGroup.Controls.Add(this.runButton);
			AddFieldRow(this.credentialsGroup, this.controls.CredentialsTextBox, this.controls.CredentialsBrowseButton);
			this.controls.BlobStoreTab.Controls.Add(this.credentialsGroup);

			// A public key: its text, read when the text was edited.
			this.controls.ContentTextBox.Multiline = true;
			this.controls.ContentTextBox.Dock = DockStyle.Fill;
			this.controls.ContentTextBox.Leave += new EventHandler(this.HandleSaveClick);
			this.logGroup.Dock = DockStyle.Fill;
			this.logGroup.Controls.Add(this.controls.ContentTextBox);
			this.controls.PublicKeyTab.Controls.Add(this.logGroup);

			// A private key file: its path, password and subject.
			this.browseButton.Click += new EventHandler(this.HandleSourceButtonClick);
			this.controls.ServerPasswordTextBox.UseSystemPasswordChar = true;
			this.serverGroup.Dock = DockStyle.Fill;
			AddFieldRow(this.serverGroup, this.controls.ServerTextBox, null);
			AddFieldRow(this.serverGroup, this.controls.ServerPasswordTextBox, null);
			AddFieldRow(this.serverGroup, this.hostTextBox2, this.browseButton);
			this.controls.PrivateKeyTab.Controls.Add(this.serverGroup);

			// The further store types a full launch shows.
			this.closeButton.Click += new EventHandler(this.HandleSourceButtonClick);
			this.proxyGroup.Dock = DockStyle.Fill;
			this.proxyGroup.Controls.Add(this.portLabel);
			AddFieldRow(this.proxyGroup, this.controls.ProxyTextBox, this.closeButton);
			this.controls.ExtendedTab.Controls.Add(this.proxyGroup);

			this.firstTab.Text = "Machine";
			this.secondTab.Text = "User";
			this.controls.FileStoreTab.Text = "PFX File";
			this.controls.KeyStoreTab.Text = "Key File";
			this.controls.BlobStoreTab.Text = "Key Blob";
			this.controls.PublicKeyTab.Text = "Public Key";
			this.controls.PrivateKeyTab.Text = "Private Key";
			this.mainTabs.Dock = DockStyle.Fill;
			this.mainTabs.TabPages.AddRange(new TabPage[] { this.firstTab, this.secondTab, this.controls.FileStoreTab, this.controls.KeyStoreTab, this.controls.BlobStoreTab, this.controls.PublicKeyTab, this.controls.PrivateKeyTab, this.controls.ExtendedTab, this.controls.AdvancedTab, this.controls.ServiceTab, this.controls.LoggingTab, this.controls.SecurityTab });
			this.mainTabs.SelectedIndexChanged += new EventHandler(this.OnRefreshPanelsClick);

			// Under the tabs: the panels, the row buttons, OK and Cancel.
			this.controls.OptionsPanel.Size = new Size(120, 30);
			this.controls.OptionsPanel.Location = new Point(6, 6);
			this.controls.OptionsPanel.Controls.Add(this.hintLabel);
			this.controls.StatusPanel.Size = new Size(120, 30);
			this.controls.StatusPanel.Location = new Point(6, 6);
			this.controls.StatusPanel.Controls.Add(this.statusLabel);
			this.controls.ExportButton.Location = new Point(6, 8);
			this.controls.ExportButton.Enabled = false;
			this.controls.Ⴍ.Enabled = false;
			this.controls.Ⴍ.Location = new Point(250, 8);
			this.controls.Ⴗ.Enabled = false;
			this.controls.Ⴗ.Location = new Point(330, 8);
			this.actionButton.Enabled = false;
			this.actionButton.Text = "OK";
			this.actionButton.DialogResult = DialogResult.OK;
			this.actionButton.Location = new Point(410, 8);
			this.cancelButton.Text = "Cancel";
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new Point(490, 8);
			this.controls.RefreshPanel.Dock = DockStyle.Bottom;
			this.controls.RefreshPanel.Height = 40;
			this.controls.RefreshPanel.Controls.AddRange(new Control[] { this.controls.OptionsPanel, this.controls.StatusPanel, this.controls.ExportButton, this.controls.Ⴍ, this.controls.Ⴗ, this.actionButton, this.cancelButton });

			this.AcceptButton = this.actionButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new Size(580, 420);
			this.Controls.Add(this.mainTabs);
			this.Controls.Add(this.controls.RefreshPanel);
			this.Name = "MainForm";
			this.StartPosition = FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		private void InitializeList(ListView list)
		{
			list.Dock = DockStyle.Fill;
			list.View = View.Details;
			list.FullRowSelect = true;
			list.HideSelection = false;
			list.MultiSelect = false;
			if (list.Columns.Count == 0)
			{
				list.Columns.Add("", 200);
				list.Columns.Add("", 150);
				list.Columns.Add("", 100);
			}
			list.SelectedIndexChanged += new EventHandler(this.HandleListSelectionChanged);
		}

		/// <summary>
		/// A text box docked at the top of the group, with its browse button beside it.
		/// </summary>
		private static void AddFieldRow(GroupBox group, TextBox box, Button browse)
		{
			Panel row = new Panel();
			row.Dock = DockStyle.Top;
			row.Height = 26;
			box.Dock = DockStyle.Fill;
			row.Controls.Add(box);
			if (browse != null)
			{
				browse.Text = "...";
				browse.Width = 30;
				browse.Dock = DockStyle.Right;
				row.Controls.Add(browse);
			}
			group.Controls.Add(row);
		}
	}
}
