#region

using System;
using System.ComponentModel;
using System.Windows.Forms;
using MelmeTro.core;
using prirolor;

#endregion

namespace DataAccess
{
    internal partial class MainForm : Form, nsoftware.core.ICertmgrEvents
    {
        private void HandleListSelectionChanged(object sender, EventArgs e)
        {
            ListView view = sender as ListView;
            // Selection-changed also fires when the selection is cleared, so an empty selection
            // keeps the current entry as it was.
            if (view == null || view.SelectedItems.Count <= 0)
            {
                return;
            }
            // Only the first selected item is used; each item's Tag must hold a Certificate or the
            // cast throws.
            this.currentRow = (Certificate)view.SelectedItems[0].Tag;
            this.listController.SetCertificate(this.currentRow);
            this.actionButton.Enabled = this.controls.Ⴍ.Enabled = this.controls.Ⴗ.Enabled = true;
        }

        private void PopulateItems(ListView list, Certificate certificate)
        {
            list.SelectedItems.Clear();
            nsoftware.IPWorks.EXMLp.FocusControl<Control>(list, 'ɦ', 'ȷ');
            foreach (ListViewItem item in MelmeTro.MIRORELException.GetListItems<ListView>(list, 945, 'Ϭ'))
            {
                Certificate entry = (Certificate)item.Tag;
                // Entries match by case-insensitive ordinal comparison of GetThumbprintSHA1(). If several match,
                // the last one becomes current.
                if (ByteConverter.EqualsOrdinalIgnoreCase(certificate.GetThumbprintSHA1(), entry.GetThumbprintSHA1()))
                {
                    MelmeTro.Formatters.tobool.SetItemSelected<ListViewItem>(item, true, '^', 27);
                    MelmeTro.Formatters.getfilesize.SetItemFocused<ListViewItem>(item, true, 40, 'W');
                    this.currentRow = entry;
                    this.actionButton.Enabled = this.controls.Ⴍ.Enabled = this.controls.Ⴗ.Enabled = true;
                }
            }
        }

        private void HandleSourceButtonClick(object sender, EventArgs e)
        {
            // Each browse button fills its own text box, with its own dialog title. Any sender not
            // listed falls through to hostTextBox2.
            if (sender == this.browseButton2)
            {
                this.BrowseIntoTextBox(this.hostTextBox, StringResolver.DecodeString(6L, null, 994083747, 4));
            }
            else if (sender == this.controls.CredentialsBrowseButton)
            {
                this.BrowseIntoTextBox(this.controls.CredentialsTextBox, MIMEPart.Ⴃ(null, 5, 'ò', 278941567));
            }
            else if (sender == this.closeButton)
            {
                this.BrowseIntoTextBox(this.controls.ProxyTextBox, StringResolver.DecodeString(1L, null, 994083838, 3));
            }
            else if (sender == this.controls.DetailsBrowseButton)
            {
                // The same button uses a different dialog title while isBusy is set.
                if (this.isBusy)
                {
                    this.BrowseIntoTextBox(this.passwordTextBox, ResponseParser.DecodeStringFromTable(6, 851929548, 'M'));
                }
                else
                {
                    this.BrowseIntoTextBox(this.passwordTextBox, MelmeTro.Formatters.toitalic.Ⴃ(991500476, '\u0083', 2));
                }
            }
            else
            {
                this.BrowseIntoTextBox(this.hostTextBox2, ResponseParser.DecodeStringFromTable(6, 851929620, 'â'));
            }
        }

        private void BrowseIntoTextBox(TextBox target, string title)
        {
            EvdeFen.Sql.SqlColumn.SetDialogTitle<string, FileDialog>(this.fileDialog, title + TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.IndexSample), 5, 1094143133), 724, 703);
            // The text box is changed only when the dialog is confirmed. Cancelling leaves its
            // current text as it was.
            if (this.fileDialog.ShowDialog() == DialogResult.OK)
            {
                target.Text = this.fileDialog.FileName;
            }
        }

        private void DisplayItem(Certificate item)
        {
            this.passwordTextBox.Text = ByteConverter.ႠႣ(item.GetStoreBytes());
            this.controls.DetailsPasswordTextBox.Text = item.GetPassword();
            this.controls.DetailsTextBox.Text = item.GetSerialNumberHex();
            string extra = ByteConverter.ႠႣ(item.GetEncoded());
            // The GetEncoded() part is added to the box only when it is not empty.
            if (extra.Length > 0)
            {
                TextBox box = this.controls.DetailsTextBox;
                box.Text = ConditionNormalizer2.ConcatOrReplace<string, string, string>(box.Text, DaemonDataSourceFactory.ResolveName('c', 8, 1485138182, typeof(MelmeTro.Formatters.Core)), extra, 'ń', 302);
            }
            this.currentRow = item;
            this.actionButton.Enabled = this.controls.Ⴍ.Enabled = this.controls.Ⴗ.Enabled = true;
        }

        private void DisplayDetails(Certificate item)
        {
            this.hostTextBox2.Text = ByteConverter.ႠႣ(item.GetStoreBytes());
            this.controls.ServerPasswordTextBox.Text = item.GetPassword();
            this.controls.ServerTextBox.Text = item.GetSerialNumberHex();
            string extra = ByteConverter.ႠႣ(item.GetEncoded());
            if (extra.Length > 0)
            {
                TextBox box = this.controls.ServerTextBox;
                box.Text = ConditionNormalizer2.ConcatOrReplace<string, string, string>(box.Text, DaemonDataSourceFactory.ResolveName(']', 5, 1485138187, typeof(ConnectionSetting2)), extra, 'Ɵ', 501);
            }
            this.currentRow = item;
            this.actionButton.Enabled = this.controls.Ⴍ.Enabled = this.controls.Ⴗ.Enabled = true;
        }

        private void HandleRunClick(object sender, EventArgs e)
        {
            // Run does nothing unless the text was edited since the last load, which avoids
            // rebuilding the same entry from the form's own output.
            if (!this.passwordBox.Modified)
            {
                return;
            }
            try
            {
                string text = this.passwordBox.Text;
                // An empty box clears the current entry and disables the action buttons instead of
                // building an entry from zero bytes.
                if (text.Length == 0)
                {
                    this.LoadItem(null);
                }
                else
                {
                    this.LoadItem(new Certificate(ByteConverter.EncodeUtf8Bytes(text)));
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(this, exception.Message, MelmeTro.Formatters.toitalic.Ⴃ(991500302, 'Q', 1), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// A null item clears the current entry and disables the action buttons. Otherwise the
        /// buttons are enabled and the entry's fields are written back into the form.
        /// </summary>
        private void LoadItem(Certificate item)
        {
            if (item == null)
            {
                this.actionButton.Enabled = this.controls.Ⴍ.Enabled = this.controls.Ⴗ.Enabled = false;
            }
            else
            {
                // Entries whose GetStoreType() is 8 fill both boxes from their own data; any other kind
                // shows a fixed label in CredentialsTextBox and puts GetStoreBytes() in the password box.
                if (item.GetStoreType() == 8)
                {
                    this.controls.CredentialsTextBox.Text = ByteConverter.ႠႣ(item.GetStoreBytes());
                    this.passwordBox.Text = ByteConverter.ႠႣ(item.GetEncoded());
                }
                else
                {
                    this.controls.CredentialsTextBox.Text = ResponseParser.DecodeStringAlternate(3, 333513041, 'Ø');
                    this.passwordBox.Text = ByteConverter.ႠႣ(item.GetStoreBytes());
                }
                this.actionButton.Enabled = this.controls.Ⴍ.Enabled = this.controls.Ⴗ.Enabled = true;
            }
            // Cleared after the text box is refilled, so the refill itself does not count as a
            // user edit and a second Run click with no typing returns early.
            this.passwordBox.Modified = false;
            this.currentRow = item;
        }

        private void HandleSaveClick(object sender, EventArgs e)
        {
            if (!this.controls.ContentTextBox.Modified)
            {
                return;
            }
            try
            {
                string text = this.controls.ContentTextBox.Text;
                if (text.Length == 0)
                {
                    this.ApplyItemToForm(null);
                }
                else
                {
                    this.ApplyItemToForm(new Certificate(10, ByteConverter.EncodeUtf8Bytes(text), ResponseParser.DecodeStringAlternate(4, 333513046, '\u009C'), ResponseParser.DecodeStringFromTable(2, 851956682, '3')));
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(this, exception.Message, ResponseParser.DecodeStringFromTable(0, 851929594, 'º'), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Same rule as LoadItem. Null disables the actions, otherwise the entry's GetEncoded() text is
        /// shown again.
        /// </summary>
        private void ApplyItemToForm(Certificate item)
        {
            if (item == null)
            {
                this.actionButton.Enabled = this.controls.Ⴍ.Enabled = this.controls.Ⴗ.Enabled = false;
            }
            else
            {
                this.controls.ContentTextBox.Text = ByteConverter.ႠႣ(item.GetEncoded());
                this.actionButton.Enabled = this.controls.Ⴍ.Enabled = this.controls.Ⴗ.Enabled = true;
            }
            // Cleared after the text is rewritten, so only a later user edit lets Save build a new
            // entry again.
            this.controls.ContentTextBox.Modified = false;
            this.currentRow = item;
        }
    }
}
