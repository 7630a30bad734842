namespace MelmeTro.core
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// The dialog that adds or edits a user of the gateway: name, password, admin flag, and the
	/// services the user may use (one privilege entry a service; a checked service keeps its
	/// privilege value, or 1 when it had none; an unchecked one gets 0).
	/// </summary>
	internal partial class UserForm : Form
	{
		internal class FormField { }
		internal class FieldEntry { }

		private SQLBrokerUserInfo user;
		private SQLBrokerPrivilegeInfo[] privileges;
		private CancelEventHandler nameValidator;
		private TableLayoutPanel fieldsPanel;
		private TextBox nameTextBox;
		private TextBox passwordTextBox;
		private CheckBox adminCheckBox;
		private CheckedListBox servicesList;
		private Button okButton;
		private Button cancelButton;

		public UserForm()
		{
			this.fieldsPanel = new TableLayoutPanel();
			this.nameTextBox = new TextBox();
			this.passwordTextBox = new TextBox();
			this.adminCheckBox = new CheckBox();
			this.servicesList = new CheckedListBox();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.SuspendLayout();
			this.fieldsPanel.ColumnCount = 2;
			this.fieldsPanel.Dock = DockStyle.Top;
			this.fieldsPanel.AutoSize = true;
			this.passwordTextBox.UseSystemPasswordChar = true;
			this.adminCheckBox.Text = "Admin";
			this.adminCheckBox.CheckedChanged += new EventHandler(OnAdminChanged);
			this.servicesList.CheckOnClick = true;
			this.servicesList.Height = 100;
			AddRow("User", this.nameTextBox);
			AddRow("Password", this.passwordTextBox);
			AddRow("", this.adminCheckBox);
			AddRow("Services", this.servicesList);
			this.okButton.Text = "OK";
			this.okButton.Location = new System.Drawing.Point(116, 200);
			this.okButton.Click += new EventHandler(OnOkClick);
			this.cancelButton.Text = "Cancel";
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(197, 200);
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(284, 235);
			this.Controls.Add(this.fieldsPanel);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UserForm";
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

		/// <summary>
		/// privileges has one entry a service, each holding this user's value for it.
		/// </summary>
		public void LoadUser(SQLBrokerUserInfo info, SQLBrokerPrivilegeInfo[] privileges)
		{
			this.user = info;
			this.privileges = privileges;
			this.nameTextBox.Text = info.Username;
			this.passwordTextBox.Text = info.Password;
			this.adminCheckBox.Checked = info.IsAdmin;
			this.servicesList.Items.Clear();
			foreach (SQLBrokerPrivilegeInfo privilege in privileges)
			{
				this.servicesList.Items.Add(privilege.ServiceName, privilege.Privileges > 0);
			}
			this.servicesList.Enabled = !info.IsAdmin;
		}

		public DialogResult ShowAddDialog(CancelEventHandler validator)
		{
			this.Text = "Add User";
			this.nameValidator = validator;
			return ShowDialog();
		}

		public DialogResult ShowEditDialog(CancelEventHandler validator)
		{
			this.Text = "Edit User";
			this.nameValidator = validator;
			return ShowDialog();
		}

		public SQLBrokerUserInfo GetUserInfo()
		{
			return this.user;
		}

		/// <summary>
		/// The privilege entries for the user as entered, each with the user's name.
		/// </summary>
		public SQLBrokerPrivilegeInfo[] GetPrivileges()
		{
			return this.privileges;
		}

		private void OnAdminChanged(object sender, EventArgs e)
		{
			// An admin may use every service, so the list has nothing to choose.
			this.servicesList.Enabled = !this.adminCheckBox.Checked;
		}

		/// <summary>
		/// A name the validator rejects keeps the dialog open; otherwise the entered values are
		/// written to the user and its privilege entries and the dialog closes with OK.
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
			this.user.Username = this.nameTextBox.Text;
			this.user.Password = this.passwordTextBox.Text;
			this.user.IsAdmin = this.adminCheckBox.Checked;
			for (int i = 0; i < this.privileges.Length; i++)
			{
				this.privileges[i].Username = this.user.Username;
				if (!this.servicesList.GetItemChecked(i))
				{
					this.privileges[i].Privileges = 0;
				}
				else if (this.privileges[i].Privileges <= 0)
				{
					this.privileges[i].Privileges = 1;
				}
			}
			this.DialogResult = DialogResult.OK;
		}
	}
}
