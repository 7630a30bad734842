/*
 * Loads a SQLBrokerSettings object into the broker form's controls: the service and user lists,
 * the SSH gateway fields, the logging panel and the advanced limits. It only writes to controls
 * and to brokerContext and reads nothing back. Certificates are stored in each text box's Tag so
 * the shown text and the certificate object stay paired, and Tag is set to null when no
 * certificate exists.
 */
using DataAccess;
using System.Windows.Forms;

namespace MelmeTro.core
{
    public partial class SQLBrokerForm : Form
    {
        private void ApplySettings(SQLBrokerSettings settings)
        {
            brokerContext.enableCheckBox.Checked = settings.Advanced.RunAsService;
            // The AllowAllDrivers option is kept in allowAllDrivers rather than in a visible control.
            brokerContext.allowAllDrivers = settings.Advanced.AllowAllDrivers;

            // Clearing first makes repeated calls replace the list rather than append to it; the
            // first item added is then selected, and an empty list leaves no selection.
            serviceListView.Items.Clear();
            ListViewItem firstService = null;
            foreach (SQLBrokerServiceInfo service in settings.Services)
            {
                ListViewItem item = CreateServiceItem(service);
                serviceListView.Items.Add(item);
                if (firstService == null)
                {
                    firstService = item;
                }
            }
            if (firstService != null)
            {
                firstService.Selected = true;
            }

            serviceMenuItem.Items.Clear();
            ListViewItem firstUser = null;
            foreach (SQLBrokerUserInfo user in settings.Users)
            {
                ListViewItem item = CreateUserItem(user);
                serviceMenuItem.Items.Add(item);
                if (firstUser == null)
                {
                    firstUser = item;
                }
            }
            if (firstUser != null)
            {
                firstUser.Selected = true;
            }

            hostTextBox.Text = settings.SSHGateway.Host;
            // NumericUpDown.Value throws ArgumentOutOfRangeException when a value lies outside the
            // control's Minimum and Maximum, so every saved number set below must fit the range of
            // its control.
            numericPort.Value = settings.SSHGateway.Port;

            // Selects the entry whose Mode equals the saved mode; if none matches, any earlier
            // selection remains, so the Default fallback applies only when nothing is selected.
            foreach (AuthModeItem mode in brokerContext.levelComboBox.Items)
            {
                if (mode.Mode == settings.SSHGateway.AuthMode)
                {
                    brokerContext.levelComboBox.SelectedItem = mode;
                    break;
                }
            }
            if (brokerContext.levelComboBox.SelectedItem == null)
            {
                brokerContext.levelComboBox.SelectedItem = AuthModeItem.Default;
            }

            brokerContext.nameTextBox.Text = settings.SSHGateway.Username;
            descriptionTextBox.Text = settings.SSHGateway.Password;
            // With no client certificate, the box shows fixed text and its Tag is cleared, so code
            // reading the Tag finds no certificate.
            if (settings.SSHGateway.ClientCertificate != null)
            {
                brokerContext.pathTextBox.Text = GetCertificateText(settings.SSHGateway.ClientCertificate);
                brokerContext.pathTextBox.Tag = settings.SSHGateway.ClientCertificate;
            }
            else
            {
                brokerContext.pathTextBox.Text = ResponseParser.DecodeStringAlternate(8, 333513050, 'ã');
                brokerContext.pathTextBox.Tag = null;
            }

            fingerprintTextBox.Text = settings.SSHGateway.SSHServerFingerprint;
            portNumericUpDown.Value = settings.SSHGateway.Timeout;
            enabledCheckBox.Checked = settings.SSHGateway.AutoReconnect;
            intervalUpDown.Value = settings.SSHGateway.ReconnectInterval;
            brokerContext.maxSizeUpDown.Value = settings.SSHGateway.ReconnectCount;

            // A missing Logs section initialises the panel with logging off and zero for both mode
            // and rotation.
            if (settings.Advanced.Logs != null)
            {
                brokerContext.loggingOptionsPanel.Initialize(settings.Advanced.Logs.Enabled, settings.Advanced.Logs.LogFile, settings.Advanced.Logs.LogMode,
                    settings.Advanced.Logs.LogRotation);
            }
            else
            {
                brokerContext.loggingOptionsPanel.Initialize(false, ResponseParser.DecodeStringAlternate(3, 333513041, '\u0085'), 0, 0);
            }

            brokerContext.retainUpDown.Value = settings.Advanced.IdleConnectionTimeout;
            maxConnectionsNumeric.Value = settings.Advanced.MaxConnections;
            // Same pairing as the client certificate: the text describes the certificate while Tag
            // holds the object itself.
            if (settings.Advanced.SslCertificate != null)
            {
                brokerContext.fileNameTextBox.Text = GetCertificateText(settings.Advanced.SslCertificate);
                brokerContext.fileNameTextBox.Tag = settings.Advanced.SslCertificate;
            }
            else
            {
                brokerContext.fileNameTextBox.Text = ResponseParser.DecodeStringAlternate(1, 333513043, 'N');
                brokerContext.fileNameTextBox.Tag = null;
            }
        }
    }
}
