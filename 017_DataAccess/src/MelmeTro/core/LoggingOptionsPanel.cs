namespace MelmeTro.core
{
	using System;
	using System.Windows.Forms;

	/// <summary>
	/// The gateway's log settings on the logging tab: whether logs are written, the log file, the
	/// log mode (0 to 3, the levels the daemon logger keeps) and the rotation. Dirty is raised when
	/// the operator changes one of them.
	/// </summary>
	internal class LoggingOptionsPanel : UserControl
	{
		private CheckBox enabledCheckBox;
		private TextBox logFileTextBox;
		private Button browseButton;
		private NumericUpDown logModeUpDown;
		private NumericUpDown logRotationUpDown;
		private SaveFileDialog logFileDialog;

		public event EventHandler Dirty;

		public LoggingOptionsPanel()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.enabledCheckBox = new CheckBox();
			this.logFileTextBox = new TextBox();
			this.browseButton = new Button();
			this.logModeUpDown = new NumericUpDown();
			this.logRotationUpDown = new NumericUpDown();
			this.logFileDialog = new SaveFileDialog();
			((System.ComponentModel.ISupportInitialize)(this.logModeUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.logRotationUpDown)).BeginInit();
			this.SuspendLayout();
			this.enabledCheckBox.Location = new System.Drawing.Point(3, 3);
			this.enabledCheckBox.Name = "enabledCheckBox";
			this.enabledCheckBox.Size = new System.Drawing.Size(20, 20);
			this.logFileTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.logFileTextBox.Location = new System.Drawing.Point(3, 29);
			this.logFileTextBox.Name = "logFileTextBox";
			this.logFileTextBox.Size = new System.Drawing.Size(260, 20);
			this.browseButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.browseButton.Location = new System.Drawing.Point(269, 27);
			this.browseButton.Name = "browseButton";
			this.browseButton.Size = new System.Drawing.Size(28, 23);
			this.logModeUpDown.Location = new System.Drawing.Point(3, 55);
			this.logModeUpDown.Name = "logModeUpDown";
			this.logModeUpDown.Size = new System.Drawing.Size(60, 20);
			this.logRotationUpDown.Location = new System.Drawing.Point(3, 81);
			this.logRotationUpDown.Name = "logRotationUpDown";
			this.logRotationUpDown.Size = new System.Drawing.Size(60, 20);
			this.logFileDialog.OverwritePrompt = false;
			this.Controls.Add(this.enabledCheckBox);
			this.Controls.Add(this.logFileTextBox);
			this.Controls.Add(this.browseButton);
			this.Controls.Add(this.logModeUpDown);
			this.Controls.Add(this.logRotationUpDown);
			this.Name = "LoggingOptionsPanel";
			this.Size = new System.Drawing.Size(300, 106);
			((System.ComponentModel.ISupportInitialize)(this.logModeUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.logRotationUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		public bool IsLogsEnabled
		{
			get { return enabledCheckBox.Checked; }
		}

		/// <summary>
		/// Sets the ranges of the numbers: the log mode is a level from 0 to 3.
		/// </summary>
		public void InitializeControls()
		{
			logModeUpDown.Minimum = 0;
			logModeUpDown.Maximum = 3;
			logRotationUpDown.Minimum = 0;
			logRotationUpDown.Maximum = 9999999;
		}

		public void Initialize(bool enabled, string logFile, int logMode, int logRotation)
		{
			enabledCheckBox.Checked = enabled;
			logFileTextBox.Text = logFile;
			logModeUpDown.Value = logMode;
			logRotationUpDown.Value = logRotation;
			UpdateControlsEnabled();
		}

		public string GetLogFile()
		{
			return logFileTextBox.Text;
		}

		public int GetLogMode()
		{
			return (int)logModeUpDown.Value;
		}

		public int GetLogRotation()
		{
			return (int)logRotationUpDown.Value;
		}

		/// <summary>
		/// Wires the controls' change events; runs once, after the values are first set.
		/// </summary>
		public void AttachEvents()
		{
			enabledCheckBox.CheckedChanged += new EventHandler(OnEnabledChanged);
			logFileTextBox.TextChanged += new EventHandler(OnValueChanged);
			logModeUpDown.ValueChanged += new EventHandler(OnValueChanged);
			logRotationUpDown.ValueChanged += new EventHandler(OnValueChanged);
			browseButton.Click += new EventHandler(OnBrowseClick);
		}

		private void UpdateControlsEnabled()
		{
			bool enabled = enabledCheckBox.Checked;
			logFileTextBox.Enabled = enabled;
			browseButton.Enabled = enabled;
			logModeUpDown.Enabled = enabled;
			logRotationUpDown.Enabled = enabled;
		}

		private void OnEnabledChanged(object sender, EventArgs e)
		{
			UpdateControlsEnabled();
			OnValueChanged(sender, e);
		}

		private void OnValueChanged(object sender, EventArgs e)
		{
			if (Dirty != null)
			{
				Dirty(this, e);
			}
		}

		private void OnBrowseClick(object sender, EventArgs e)
		{
			logFileDialog.FileName = logFileTextBox.Text;
			if (logFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				logFileTextBox.Text = logFileDialog.FileName;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				logFileDialog.Dispose();
			}
			base.Dispose(disposing);
		}

		internal class PanelState { }

		internal class ႠႳႨ { }
	}
}
