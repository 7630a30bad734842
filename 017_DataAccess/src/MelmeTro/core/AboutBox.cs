namespace MelmeTro.core
{
	using System.Windows.Forms;

	/// <summary>
	/// The gateway's about box: the product's name and version, closed with its button.
	/// </summary>
	partial class AboutBox : Form
	{
		private Label productLabel;
		private Button okButton;

		public AboutBox()
		{
			this.productLabel = new Label();
			this.okButton = new Button();
			this.SuspendLayout();
			this.productLabel.AutoSize = true;
			this.productLabel.Location = new System.Drawing.Point(12, 12);
			this.productLabel.Name = "productLabel";
			this.productLabel.Text = Application.ProductName + " " + Application.ProductVersion;
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(197, 56);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.AcceptButton = this.okButton;
			this.CancelButton = this.okButton;
			this.ClientSize = new System.Drawing.Size(284, 91);
			this.Controls.Add(this.productLabel);
			this.Controls.Add(this.okButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutBox";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
