namespace MelmeTro.core
{
	using System;
	using System.Windows.Forms;
	using DataAccess;

	/// <summary>
	/// The dialog that chooses a certificate: the store of the given store type (a file path for
	/// the file types), its password and the certificate's subject ("*" for the first one).
	/// GetResource gives the chosen certificate, or null when the store is left empty.
	/// </summary>
	internal partial class ResourceWrapper : Form
	{
		private Certificate certificate;
		private int storeType;
		private TableLayoutPanel fieldsPanel;
		private TextBox storeTextBox;
		private Button browseButton;
		private TextBox passwordTextBox;
		private TextBox subjectTextBox;
		private Button okButton;
		private Button cancelButton;

		public ResourceWrapper(Certificate certificate, int storeType)
		{
			this.certificate = certificate;
			this.storeType = storeType;
			this.fieldsPanel = new TableLayoutPanel();
			this.storeTextBox = new TextBox();
			this.browseButton = new Button();
			this.passwordTextBox = new TextBox();
			this.subjectTextBox = new TextBox();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.SuspendLayout();
			this.fieldsPanel.ColumnCount = 2;
			this.fieldsPanel.Dock = DockStyle.Top;
			this.fieldsPanel.AutoSize = true;
			this.browseButton.Text = "...";
			this.browseButton.Click += new EventHandler(OnBrowseClick);
			this.passwordTextBox.UseSystemPasswordChar = true;
			AddRow("Store", this.storeTextBox);
			AddRow("", this.browseButton);
			AddRow("Password", this.passwordTextBox);
			AddRow("Subject", this.subjectTextBox);
			this.okButton.Text = "OK";
			this.okButton.Location = new System.Drawing.Point(116, 150);
			this.okButton.Click += new EventHandler(OnOkClick);
			this.cancelButton.Text = "Cancel";
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(197, 150);
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(284, 185);
			this.Controls.Add(this.fieldsPanel);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ResourceWrapper";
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
		/// Fills the fields from the certificate the dialog was given (none: empty store, subject "*").
		/// </summary>
		public void RefreshLayout()
		{
			if (this.certificate == null)
			{
				this.storeTextBox.Text = "";
				this.passwordTextBox.Text = "";
				this.subjectTextBox.Text = "*";
				return;
			}
			this.storeTextBox.Text = this.certificate.ႠႠ();
			this.passwordTextBox.Text = this.certificate.ႠႤ();
			this.subjectTextBox.Text = this.certificate.GetSubject();
		}

		public object GetResource()
		{
			return this.certificate;
		}

		private void OnBrowseClick(object sender, EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.FileName = this.storeTextBox.Text;
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					this.storeTextBox.Text = dialog.FileName;
				}
			}
		}

		/// <summary>
		/// The certificate is loaded from the entered store; a store that does not load keeps the
		/// dialog open with the error shown.
		/// </summary>
		private void OnOkClick(object sender, EventArgs e)
		{
			if (this.storeTextBox.Text.Length == 0)
			{
				this.certificate = null;
				this.DialogResult = DialogResult.OK;
				return;
			}
			try
			{
				this.certificate = new Certificate(this.storeType, this.storeTextBox.Text, this.passwordTextBox.Text, this.subjectTextBox.Text);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			this.DialogResult = DialogResult.OK;
		}
	}
}
