/*
 * Drives the certificate tabs of the main form. A list controller enumerates stores or
 * certificates and reports each one back through the event callbacks, which add them to shared
 * StoreNames and Certificates lists on the controls object. FillComboBox and FillListView then
 * copy those lists into combo boxes and list views. SetTextValue must run before FillListView so
 * the controller lists from the chosen store. ShowRowDetails works the other way: it selects the
 * tab that matches a certificate's store type and reloads that tab.
 */
namespace DataAccess {
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    internal partial class MainForm : Form, nsoftware.core.ICertmgrEvents {

        /// <summary>
        /// Empties all three lists and drops the current row, then disables the export and action
        /// buttons because nothing is selected any more.
        /// </summary>
        private void OnClearResultsClick(object sender, EventArgs e) {
            this.certificateList.Items.Clear();
            this.controls.UserCertificateList.Items.Clear();
            this.detailList.Items.Clear();
            this.currentRow = null;
            this.controls.ExportButton.Enabled = false;
            this.actionButton.Enabled = false;
        }

        /// <summary>
        /// Hides both panels and puts the export button at the options panel's left edge. It then
        /// re-shows what the selected tab needs. On the first tab the button sits 6 pixels right of
        /// the panel, so a panel at X=100 with width 200 puts the button at X=306.
        /// </summary>
        private void OnRefreshPanelsClick(object sender, EventArgs e) {
            this.controls.StatusPanel.Visible = false;
            this.controls.OptionsPanel.Visible = false;
            this.controls.ExportButton.Location = new Point(this.controls.OptionsPanel.Location.X, this.controls.ExportButton.Location.Y);
            if (this.mainTabs.SelectedTab == this.firstTab) {
                this.controls.OptionsPanel.Visible = true;
                this.controls.ExportButton.Location = new Point(this.controls.OptionsPanel.Location.X + this.controls.OptionsPanel.Size.Width + 6, this.controls.ExportButton.Location.Y);
                this.FillComboBox(1, this.formatCombo);
            } else if (this.mainTabs.SelectedTab == this.secondTab) {
                this.ApplyConnectionText();
            }
        }

        void nsoftware.core.ICertmgrEvents.FireCertChain(byte[] keyData, string name, string keyType, string fingerprint, int keySize, int flags) {
        }

        void nsoftware.core.ICertmgrEvents.FireCertList(byte[] encoded, string subject, string issuer, string serialNumber, bool hasPrivateKey) {
            // While isBusy is set, only certificates with a private key are collected. Otherwise
            // every reported certificate is kept. Each one records the controller's current store
            // type, store and password so it can be reopened from that store later.
            if (!this.isBusy || hasPrivateKey) {
                this.controls.Certificates.Add(new Certificate(this.listController.GetStoreType(), this.listController.GetStore(), this.listController.GetStorePassword(), encoded));
            }
        }

        void nsoftware.core.ICertmgrEvents.FireKeyList(string message, int code, string detail, int level) {
        }

        void nsoftware.core.ICertmgrEvents.FireError(int code, string description) {
        }

        void nsoftware.core.ICertmgrEvents.FireStoreList(string storeName) {
            // The controller calls this once per store during ListStores, and FillComboBox
            // consumes and clears the collected names.
            this.controls.StoreNames.Add(storeName);
        }

        protected Certificate GetCurrentRow() {
            return this.currentRow;
        }

        /// <summary>
        /// Works in two passes over the store type. The first selects the matching tab, and
        /// OnRefreshPanelsClick rebuilds that tab's panels; the second then loads the certificate
        /// into the refreshed tab. A null certificate only returns to the first tab. A store type
        /// with no case leaves the tab unchanged and loads nothing. Exceptions are shown in an
        /// error message box and not rethrown.
        /// </summary>
        protected void ShowRowDetails(Certificate certificate) {
            try {
                if (certificate == null) {
                    this.mainTabs.SelectedTab = this.firstTab;
                } else {
                    switch (certificate.GetStoreType()) {
                        case 0:
                            this.mainTabs.SelectedTab = this.secondTab;
                            break;

                        case 1:
                            this.mainTabs.SelectedTab = this.firstTab;
                            break;

                        case 2:
                            this.mainTabs.SelectedTab = this.controls.FileStoreTab;
                            break;

                        case 6:
                            this.mainTabs.SelectedTab = this.controls.KeyStoreTab;
                            break;

                        case 9:
                            this.mainTabs.SelectedTab = this.controls.BlobStoreTab;
                            break;

                        case 10:
                            this.mainTabs.SelectedTab = this.controls.PublicKeyTab;
                            break;

                        case 14:
                            this.mainTabs.SelectedTab = this.controls.PrivateKeyTab;
                            break;
                    }
                }
                this.OnRefreshPanelsClick(null, null);
                if (certificate != null) {
                    switch (certificate.GetStoreType()) {
                        case 0:
                            this.PopulateItems(this.controls.UserCertificateList, certificate);
                            break;

                        case 1:
                            this.PopulateItems(this.certificateList, certificate);
                            break;

                        case 2:
                            // The stored bytes are decoded to text and used as the store.
                            // SetTextValue points the controller at it before FillListView lists
                            // its certificates, and then the given certificate is shown in the
                            // detail list.
                            this.hostTextBox.Text = ByteConverter.DecodeText(certificate.GetStoreBytes());
                            this.controls.PasswordTextBox.Text = certificate.GetStorePassword();
                            this.SetTextValue(2, this.hostTextBox.Text, this.controls.PasswordTextBox.Text);
                            this.FillListView(this.detailList);
                            this.PopulateItems(this.detailList, certificate);
                            break;

                        case 6:
                            this.DisplayItem(certificate);
                            break;

                        case 9:
                            this.LoadItem(certificate);
                            break;

                        case 10:
                            this.ApplyItemToForm(certificate);
                            break;

                        case 14:
                            this.DisplayDetails(certificate);
                            break;
                    }
                }
            } catch (Exception exception) {
                MessageBox.Show(this, exception.Message, MelmeTro.core.ConnectionOption.DecodeString(9, 1116062005, 0), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void ApplyConnectionText() {
            string domainName = Environment.UserDomainName;
            string userName = Environment.UserName;
            // With no domain, the label shows the bare user name; otherwise it shows the domain, a
            // separator string and the user name.
            if (domainName.Length <= 0) {
                this.controls.UserLabel.Text = userName;
            } else {
                this.controls.UserLabel.Text = domainName + TDS.Core.TDS_Token.DecodeCachedString(typeof(DecompressingDataSink), 7, 1094167584) + userName;
            }
            this.FillComboBox(0, this.controls.UserStoreCombo);
        }

        private void FillComboBox(int storeType, ComboBox comboBox) {
            // Store names arrive only through FireStoreList while ListStores runs. The shared list
            // is cleared before the call so no stale names appear, and cleared again afterwards so
            // the next enumeration starts empty.
            this.controls.StoreNames.Clear();
            comboBox.Items.Clear();
            this.listController.SetStoreType(storeType);
            this.listController.Reset();
            this.listController.ListStores();
            foreach (string storeName in this.controls.StoreNames) {
                comboBox.Items.Add(storeName);
            }
            if (comboBox.Items.Count > 0) {
                // Selecting the first name after Clear changes the index from -1, which raises the
                // combo's SelectedIndexChanged event.
                comboBox.SelectedIndex = 0;
            }
            this.controls.StoreNames.Clear();
        }

        private void SetTextValue(int storeType, string store, string password) {
            this.listController.SetStoreType(storeType);
            this.listController.SetStorePassword(password);
            // The store text reaches the controller as UTF-8 bytes, after the type and password
            // are set.
            this.listController.SetStore(ByteConverter.EncodeUtf8Bytes(store));
        }

        private void OnServerChanged(object sender, EventArgs e) {
            // Points the controller at the chosen store as type 0 with a fixed password, then
            // lists that store's certificates.
            this.SetTextValue(0, (string) ((ComboBox) sender).SelectedItem, ResponseParser.DecodeStringAlternate(8, 333513050, 't'));
            this.FillListView(this.controls.UserCertificateList);
        }

        private void OnTableChanged(object sender, EventArgs e) {
            this.SetTextValue(1, (string) ((ComboBox) sender).SelectedItem, ResponseParser.DecodeStringAlternate(6, 333513044, '»'));
            this.FillListView(this.certificateList);
        }

        /// <summary>
        /// Adds one row per certificate that ListCertificates reports: subject as text, issuer and
        /// formatted expiry as subitems, and the Certificate in Tag so handlers can recover it.
        /// Refresh repaints the emptied view before listing. The shared Certificates list is
        /// cleared before and after, as in FillComboBox. When rows exist, the first certificate is
        /// passed to PopulateItems.
        /// </summary>
        private void FillListView(ListView listView) {
            listView.Items.Clear();
            listView.Refresh();
            this.controls.Certificates.Clear();
            this.listController.ListCertificates();
            foreach (Certificate certificate in this.controls.Certificates) {
                ListViewItem item = new ListViewItem();
                item.Text = certificate.GetSubject();
                item.SubItems.Add(certificate.GetIssuer());
                item.SubItems.Add(FormatDate(certificate.GetExpirationDate()));
                item.Tag = certificate;
                listView.Items.Add(item);
            }
            this.controls.Certificates.Clear();
            if (listView.Items.Count > 0) {
                this.PopulateItems(listView, (Certificate) listView.Items[0].Tag);
            }
        }
    }
}
