/*
 * Event handlers for a form that manages broker services and users, each kept as a list view row
 * whose Tag carries the underlying info object. Removing a service and deleting a user first ask
 * for confirmation, and adding or editing a user runs a user dialog. Each handler then changes the
 * list, updates privilege or settings records as needed, and calls RefreshServiceState. The two
 * validators have the CancelEventHandler shape but receive the candidate name as the sender, and
 * set Cancel when it matches an existing service name.
 */
using System;
using System.ComponentModel;

using System.Windows.Forms;

using MelmeTro;

namespace MelmeTro.core {
	public partial class SQLBrokerForm : Form {
		private void OnRemoveServiceClick(object a, EventArgs b)
		{
			// The as-cast means a selection that is not a ServiceItem, or no selection, is treated
			// as nothing to remove.
			ServiceItem item = GetSelectedService() as ServiceItem;
			if (item == null) {
				return;
			}
			string message = global::DataAccess.StringResolver.DecodeString(0L, null, 994086899, 0);
			if (!ConfirmDialog(this, SQLBrokerExceptions.LocalizedMessage(message, new object[]
			{
				item.Service.Name
			}), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, DialogResult.Yes)) {
				return;
			}
			// The item was captured above, so its service name is still usable for the settings
			// entry after the row is gone.
			RemoveSelectedItems(serviceListView);
			SyncListenerPorts();
			RefreshServiceState(a, b);
			serviceListView.Refresh();
			SetButtonsEnabled();
			// The entry is set to null rather than removed, so the key stays in settingsMap with
			// no value.
			brokerContext.settingsMap[item.Service.Name] = null;
		}

		private void ShowServiceDetails(object a, EventArgs b)
		{
			ServiceItem item = (ServiceItem)GetSelectedService();
			if (item != null) {
				ReloadServiceList(item.Service.Name);
			}
		}

		private void ApplyServiceState(object a, EventArgs b)
		{
			ServiceItem item = (ServiceItem)GetSelectedService();
			if (item != null) {
				RefreshItems(item.Service.Name, false);
			}
		}

		private void OnReloadServicesClick(object a, EventArgs b)
		{
			UpdateToolsState();
		}

		private void OnEditUserClick(object a, EventArgs b)
		{
			EditSelectedUser2(a, b);
		}

		/// <summary>
		/// Delete removes the selected user and Return opens it for editing; other keys are
		/// ignored.
		/// </summary>
		private void OnUserListKeyDown(object a, KeyEventArgs b)
		{
			if (b.KeyCode == Keys.Delete) {
				DeleteUser(a, b);
				return;
			}
			if (b.KeyCode == Keys.Return) {
				EditSelectedUser2(a, b);
			}
		}

		private void OnFormClosing(object a, CancelEventArgs b)
		{
			UpdateToolStripItems();
		}

		private void AddUser(object a, EventArgs b)
		{
			UserForm userForm = new UserForm();
			object prvA = BuildUserInfo();
			SQLBrokerPrivilegeInfo[] prvInfo = CollectServicePrivileges();
			userForm.LoadUser(prvA as SQLBrokerUserInfo, prvInfo as SQLBrokerPrivilegeInfo[]);
			// Any result other than OK leaves the user list and privileges untouched.
			if (userForm.ShowAddDialog(new CancelEventHandler(ConfirmUserSelection)) != DialogResult.OK) {
				return;
			}
			object obj = userForm.GetUserInfo();
			ReplaceUserPrivileges((obj as SQLBrokerUserInfo).Username, userForm.GetPrivileges());
			object value = CreateUserItem(obj as SQLBrokerUserInfo);
			serviceMenuItem.Items.Add(value as ListViewItem);
			// If nothing is selected, the first row gets selected. For example, adding to an empty
			// list gives one row, so row 0 is selected and the edit and delete handlers have a
			// target.
			if (serviceMenuItem.Items.Count > 0 && serviceMenuItem.SelectedItems.Count == 0) {
				serviceMenuItem.Items[0].Selected = true;
			}
			RefreshServiceState(a, b);
		}

		private void EditSelectedUser2(object a, EventArgs b)
		{
			if (serviceMenuItem.SelectedItems.Count <= 0) {
				return;
			}
			ListViewItem selectedItem = serviceMenuItem.SelectedItems[0];
			SQLBrokerUserInfo userInfo = (SQLBrokerUserInfo)selectedItem.Tag;
			SQLBrokerPrivilegeInfo[] servicePrivileges = CollectServicePrivileges();
			SQLBrokerPrivilegeInfo[] userPrivileges = GetPrivilegesForUser(userInfo.Username);
			// Overlays the user's saved privileges onto the full service list, so the dialog shows
			// every service. Services with no match keep what CollectServicePrivileges returned,
			// and if several user entries share a service name, the last one wins.
			for (int i = 0; i < servicePrivileges.Length; i++) {
				SQLBrokerPrivilegeInfo sQLBrokerPrivilegeInfo = servicePrivileges[i];
				for (int j = 0; j < userPrivileges.Length; j++) {
					SQLBrokerPrivilegeInfo sQLBrokerPrivilegeInfo2 = userPrivileges[j];
					// userPrivileges hold only this user's entries, so the service name alone matches.
					if (string.Equals(sQLBrokerPrivilegeInfo.ServiceName, sQLBrokerPrivilegeInfo2.ServiceName, StringComparison.CurrentCultureIgnoreCase)) {
						sQLBrokerPrivilegeInfo.Privileges = sQLBrokerPrivilegeInfo2.Privileges;
					}
				}
			}
			UserForm userForm = new UserForm();
			userForm.LoadUser(userInfo, servicePrivileges);
			if (userForm.ShowEditDialog(new CancelEventHandler(CheckUserNotDuplicate)) == DialogResult.OK) {
				SQLBrokerUserInfo value = (SQLBrokerUserInfo)userForm.GetUserInfo();
				// The dialog's result replaces the row's Tag, so a later edit or delete reads the
				// new username.
				selectedItem.Tag = value;
				ReplaceUserPrivileges(value.Username, userForm.GetPrivileges());
				RefreshServiceState(a, b);
			}
			// This runs even when the dialog is cancelled.
			serviceMenuItem.Refresh();
		}

		private void DeleteUser(object a, EventArgs b)
		{
			if (serviceMenuItem.SelectedItems.Count <= 0) {
				return;
			}
			// The Tag is read before the row is removed because the username is still needed for
			// the privilege cleanup.
			SQLBrokerUserInfo obj = (SQLBrokerUserInfo)serviceMenuItem.SelectedItems[0].Tag;
			string message = global::DataAccess.ResponseParser.DecodeStringFromTable(5, 851928560, '¡');
			if (MessageBox.Show(this, SQLBrokerExceptions.LocalizedMessage(message, new object[]
			{
				obj.Username
			}), this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes) {
				return;
			}
			RemoveSelectedItems(serviceMenuItem);
			RemovePrivilegesForUser(obj.Username);
			RefreshServiceState(a, b);
		}

		private void ValidateServiceName(object a, CancelEventArgs b)
		{
			// The first case-insensitive match, such as "Main" against an existing "MAIN", sets
			// Cancel and stops the scan. An empty list never cancels.
			string name = (string)a;
			foreach (ListViewItem item in serviceListView.Items) {
				SQLBrokerServiceInfo service = ((ServiceItem)item.Tag).Service;
				if (string.Equals(name, service.Name, StringComparison.CurrentCultureIgnoreCase)) {
					b.Cancel = true;
					break;
				}
			}
		}

		private void ValidateUserName(object a, CancelEventArgs b)
		{
			string name = (string)a;
			// With no service selected, the check is skipped and Cancel keeps its incoming value.
			if (serviceListView.SelectedItems.Count <= 0) {
				return;
			}
			ListViewItem selectedItem = serviceListView.SelectedItems[0];
			foreach (ListViewItem item in serviceListView.Items) {
				// The selected row is skipped, so a name may equal that row's own current service
				// name.
				if (item == selectedItem) {
					continue;
				}
				SQLBrokerServiceInfo service = ((ServiceItem)item.Tag).Service;
				if (string.Equals(name, service.Name, StringComparison.CurrentCultureIgnoreCase)) {
					b.Cancel = true;
					break;
				}
			}
		}
	}
}
