/*
 * Part of the broker form that checks user names for duplicates, lets the user pick certificates
 * for two text boxes, starts a connection test and sets which buttons and menu items are enabled.
 * Both certificate pickers save the chosen Certificate in a text box's Tag and then call
 * RefreshServiceState. The connection test reads its Certificate from the same Tag. The
 * enable-state methods share one pattern: while isDirty2 is set, they disable their controls;
 * otherwise they call CollectSettings and then enable controls based on the service queries.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Management;
using DataAccess;

namespace MelmeTro.core
{
    public partial class SQLBrokerForm : Form
    {
        /// <summary>
        /// Cancelling handler whose sender is the candidate user name as a string. It cancels when
        /// any listed item's Username matches under a current-culture, case-insensitive comparison.
        /// For example, "Admin" is rejected if "admin" is already listed.
        /// </summary>
        private void ConfirmUserSelection(object sender, CancelEventArgs e)
        {
            string username = (string)sender;
            foreach (ListViewItem item in serviceMenuItem.Items)
            {
                SQLBrokerUserInfo info = (SQLBrokerUserInfo)item.Tag;
                if (string.Equals(username, info.Username, StringComparison.CurrentCultureIgnoreCase))
                {
                    e.Cancel = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Same check as ConfirmUserSelection, but it skips the selected item, so a user can keep
        /// their own name while editing. With nothing selected, it returns early and never cancels.
        /// </summary>
        private void CheckUserNotDuplicate(object sender, CancelEventArgs e)
        {
            string username = (string)sender;
            if (serviceMenuItem.SelectedItems.Count <= 0)
                return;

            ListViewItem selectedItem = serviceMenuItem.SelectedItems[0];
            foreach (ListViewItem item in serviceMenuItem.Items)
            {
                if (item == selectedItem)
                    continue;

                SQLBrokerUserInfo info = (SQLBrokerUserInfo)item.Tag;
                if (string.Equals(username, info.Username, StringComparison.CurrentCultureIgnoreCase))
                {
                    e.Cancel = true;
                    break;
                }
            }
        }

        private void OpenUserDialog(object sender, EventArgs e)
        {
            // The dialog opens with the certificate already stored in pathTextBox.Tag, so an
            // earlier choice is shown again.
            MainForm dialog = new MainForm((Certificate)brokerContext.pathTextBox.Tag, 2);
            dialog.RefreshLayout();
            if (dialog.ShowDialog(this) != DialogResult.OK)
                return;

            // If the dialog returns something that is not a Certificate, or nothing, the box's
            // text and Tag are both cleared, and the Tag stays in step with the displayed text.
            Certificate certificate = dialog.GetResource() as Certificate;
            if (certificate == null)
            {
                brokerContext.pathTextBox.Text = "";
                brokerContext.pathTextBox.Tag = null;
            }
            else
            {
                brokerContext.pathTextBox.Text = FormatCertificate(certificate);
                brokerContext.pathTextBox.Tag = certificate;
            }
            // Runs after every OK, including when the certificate was cleared, so the dependent
            // state is always refreshed.
            RefreshServiceState(sender, e);
        }

        /// <summary>
        /// Mirror of OpenUserDialog that works on fileNameTextBox instead of pathTextBox.
        /// </summary>
        private void EditSelectedUser(object sender, EventArgs e)
        {
            MainForm dialog = new MainForm((Certificate)brokerContext.fileNameTextBox.Tag, 2);
            dialog.RefreshLayout();
            if (dialog.ShowDialog(this) != DialogResult.OK)
                return;

            Certificate certificate = dialog.GetResource() as Certificate;
            if (certificate == null)
            {
                brokerContext.fileNameTextBox.Text = "";
                brokerContext.fileNameTextBox.Tag = null;
            }
            else
            {
                brokerContext.fileNameTextBox.Text = FormatCertificate(certificate);
                brokerContext.fileNameTextBox.Tag = certificate;
            }
            RefreshServiceState(sender, e);
        }

        private void UpdateUserListAsync(object sender, EventArgs e)
        {
            // Takes a snapshot of all inputs on the UI thread before the test is queued, so
            // TestConnection gets fixed values.
            string host = hostTextBox.Text;
            int port = (int)numericPort.Value;
            string name = brokerContext.nameTextBox.Text;
            string description = descriptionTextBox.Text;

            int authMode = 0;
            // With no level chosen, the mode falls back to AuthModeItem.Default.Mode.
            if (brokerContext.levelComboBox.SelectedItem == null)
                authMode = AuthModeItem.Default.Mode;
            else
                authMode = ((AuthModeItem)brokerContext.levelComboBox.SelectedItem).Mode;

            // The test button stays disabled for the whole run. It is not re-enabled here.
            buttonTest.Enabled = false;
            Action<object> action = new Action<object>(TestConnection);
            object[] settings = new object[6];
            settings[0] = host;
            settings[1] = port;
            settings[2] = name;
            settings[3] = description;
            settings[4] = authMode;
            settings[5] = (Certificate)brokerContext.pathTextBox.Tag;
            // The settings array is wrapped in an outer object array, so TestConnection receives
            // it as one argument. The six slots, in order, are host, port, name, description,
            // authMode and certificate.
            IAsyncResult result = BeginInvoke(action, new object[] { settings });

            // BeginInvoke posts the call to this form's message queue. Pumping messages with
            // DoEvents lets it run and keeps the window responsive until the result completes.
            while (!result.IsCompleted)
                Application.DoEvents();
        }

        private void HandleRefreshClick(object sender, EventArgs e)
        {
            RefreshServiceState(sender, e);
        }

        private void HandleDeleteClick(object sender, EventArgs e)
        {
            RefreshServiceState(sender, e);
        }

        private void SetButtonsEnabled()
        {
            // Unsaved changes lock the add, refresh and remove controls.
            if (isDirty2)
            {
                brokerContext.addButton.Enabled = false;
                toolStripButtonRefresh.Enabled = false;
                brokerContext.removeButton.Enabled = false;
                return;
            }

            // CollectSettings runs before HasStoppedService and HasAutoStartService, whose results
            // set the controls below. Refresh and remove share the stopped result.
            CollectSettings();
            bool stopped = HasStoppedService();
            brokerContext.addButton.Enabled = HasAutoStartService();
            toolStripButtonRefresh.Enabled = stopped;
            brokerContext.removeButton.Enabled = stopped;
        }

        private void SetToolbarState()
        {
            // Same dirty-lock and query pattern as SetButtonsEnabled, applied to the menu items.
            if (isDirty2)
            {
                settingsMenuItem.Enabled = false;
                brokerContext.showMenuItem.Enabled = false;
                brokerContext.hideMenuItem.Enabled = false;
                return;
            }

            CollectSettings();
            bool stopped = HasStoppedService();
            settingsMenuItem.Enabled = HasAutoStartService();
            brokerContext.showMenuItem.Enabled = stopped;
            brokerContext.hideMenuItem.Enabled = stopped;
        }

        private void InitializeUiState()
        {
            // Recomputes every enable state in a fixed sequence.
            SetSecondaryMenuEnabled();
            SetButtonsEnabled();
            UpdateButtonStates();
            UpdateToolsState();
            UpdateCheckBoxState();
            UpdateControlsEnabled();
        }

        private void SetSecondaryMenuEnabled()
        {
            // The refresh button follows isConnected directly.
            if (isConnected)
                brokerContext.refreshButton.Enabled = true;
            else
                brokerContext.refreshButton.Enabled = false;
        }
    }
}
