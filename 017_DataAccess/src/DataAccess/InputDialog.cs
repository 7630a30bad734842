/*
 * A fixed-size login form collects a user name and a masked password, which callers read through
 * FirstInput and SecondInput after it closes. Enter triggers Login, which returns OK, and Escape
 * triggers the second button, which returns Cancel.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace DataAccess
{
	internal sealed class InputDialog : Form
	{
		private Label userLabel;

		private TextBox userTextBox;

		private TextBox passwordTextBox;

		private Button okButton;

		private Label passwordLabel;

		public string FirstInput
		{
			get
			{
				return this.userTextBox.Text;
			}
		}

		public string SecondInput
		{
			get
			{
				return this.passwordTextBox.Text;
			}
		}

		/// <summary>
		/// Despite its name, this holder's OkButton is the form's Cancel button.
		/// </summary>
		private ScriptBuilder.ButtonHolder buttonHolder = new ScriptBuilder.ButtonHolder();

		public InputDialog()
		{
			this.InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.userLabel = new Label();
			this.passwordLabel = new Label();
			this.userTextBox = new TextBox();
			this.passwordTextBox = new TextBox();
			this.okButton = new Button();
			this.buttonHolder.OkButton = new Button();
			this.SuspendLayout();

			this.userLabel.AutoSize = true;
			this.userLabel.Location = new Point(12, 15);
			this.userLabel.Name = "userLabel";
			this.userLabel.Size = new Size(58, 13);
			this.userLabel.TabIndex = 0;
			this.userLabel.Text = "User:";

			this.passwordLabel.AutoSize = true;
			this.passwordLabel.Location = new Point(12, 41);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new Size(56, 13);
			this.passwordLabel.TabIndex = 1;
			this.passwordLabel.Text = ReturnValueCommand.DecodeTableEntry(1079320756, 27, 0, 3L);

			this.userTextBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.userTextBox.Location = new Point(76, 12);
			this.userTextBox.Name = "userTextBox";
			this.userTextBox.Size = new Size(226, 20);
			this.userTextBox.TabIndex = 0;

			this.passwordTextBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.passwordTextBox.Location = new Point(76, 38);
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.PasswordChar = '*';
			this.passwordTextBox.Size = new Size(226, 20);
			this.passwordTextBox.TabIndex = 1;

			this.okButton.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new Point(146, 64);
			this.okButton.Name = "okButton";
			this.okButton.Size = new Size(75, 23);
			this.okButton.TabIndex = 3;
			this.okButton.Text = "Login";

			this.buttonHolder.OkButton.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			this.buttonHolder.OkButton.DialogResult = DialogResult.Cancel;
			this.buttonHolder.OkButton.Location = new Point(227, 64);
			this.buttonHolder.OkButton.Name = "cancelButton";
			this.buttonHolder.OkButton.Size = new Size(75, 23);
			this.buttonHolder.OkButton.TabIndex = 4;
			this.buttonHolder.OkButton.Text = DaemonDataSourceFactory.ResolveName('ä', 2, 1485167418, typeof(Community.CsharpSqlite.Sqlite3.smdxSync));

			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.buttonHolder.OkButton;
			this.ClientSize = new Size(314, 99);
			this.Controls.Add(this.buttonHolder.OkButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.passwordTextBox);
			this.Controls.Add(this.userTextBox);
			this.Controls.Add(this.passwordLabel);
			this.Controls.Add(this.userLabel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Name = "InputDialog";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Authentication";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		static InputDialog()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Reads the field only when key1 XOR key2 equals 116; any other pair yields null.
		/// </summary>
		internal static object GetFieldValue<T0, T1>(T1 field, T0 target, char key1, char key2) where T1 : FieldInfo
		{
			if ((key1 ^ key2) - 116 != 0)
			{
				return null;
			}
			return field.GetValue(target);
		}
	}
}
