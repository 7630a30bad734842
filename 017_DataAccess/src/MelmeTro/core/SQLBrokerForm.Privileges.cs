/*
 * Reads and edits per-service state held on the items of serviceListView, each of whose Tag is
 * cast to ServiceItem. Two helpers scan those items for status and startup type, and two build
 * default service and user records. The rest collect, filter or replace SQLBrokerPrivilegeInfo
 * entries on each listed service's Privileges list. Every scan follows list view order, and
 * privilege matching compares service and user names ignoring case under the current culture.
 */
namespace MelmeTro.core
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using DataAccess;

    public partial class SQLBrokerForm : Form
    {
        private bool HasAutoStartService()
        {
            foreach (ListViewItem item in this.serviceListView.Items)
            {
                ServiceItem node = (ServiceItem)item.Tag;
                // Returns at the first item whose status is anything but Started and whose
                // StartupType is 0, so an empty list yields false.
                if ((node.Status != ServiceStatus.Started) && (node.Service.StartupType == 0))
                {
                    return true;
                }
            }
            return false;
        }

        private bool HasStoppedService()
        {
            foreach (ListViewItem item in this.serviceListView.Items)
            {
                ServiceItem node = (ServiceItem)item.Tag;
                if (node.Status == ServiceStatus.Started)
                {
                    return true;
                }
            }
            return false;
        }

        private SQLBrokerServiceInfo BuildServiceInfo()
        {
            // Creates a new record with empty Databases and Privileges lists, SSL on, not exposed
            // on the gateway, port 1433 and StartupType 0; nothing is read from the list view.
            return new SQLBrokerServiceInfo { Databases = new j2cs.JavaArrayList<SQLBrokerDatabaseInfo>(), Privileges = new j2cs.JavaArrayList<SQLBrokerPrivilegeInfo>(), EnableSSL = true, ExposeOnGateway = false, LocalHost = MIMEPart.Ⴃ(null, 2, '\u0085', 278955655), LocalPort = 1433, ServiceType = ResponseParser.DecodeStringAlternate(4, 333516967, '\u009f'), StartupType = 0, Logs = new SQLBrokerLogInfo { LogFile = null, LogMode = 0, LogRotation = 0 } };
        }

        private SQLBrokerUserInfo BuildUserInfo()
        {
            return new SQLBrokerUserInfo { Username = ResponseParser.DecodeStringAlternate(8, 333513050, '#'), Password = ResponseParser.DecodeStringAlternate(2, 333513040, '\u0085'), IsAdmin = true };
        }

        private SQLBrokerPrivilegeInfo[] CollectServicePrivileges()
        {
            List<SQLBrokerPrivilegeInfo> list = new List<SQLBrokerPrivilegeInfo>();
            foreach (ListViewItem item in this.serviceListView.Items)
            {
                SQLBrokerServiceInfo info = ((ServiceItem)item.Tag).Service;
                // Adds one placeholder per listed service, with no user and Privileges 0, so the
                // array length equals the item count.
                SQLBrokerPrivilegeInfo item2 = new SQLBrokerPrivilegeInfo();
                item2.ServiceName = info.Name;
                item2.Username = null;
                item2.Privileges = 0;
                list.Add(item2);
            }
            return list.ToArray();
        }

        private SQLBrokerPrivilegeInfo[] GetPrivilegesForUser(string userName)
        {
            List<SQLBrokerPrivilegeInfo> list = new List<SQLBrokerPrivilegeInfo>();
            foreach (ListViewItem item in this.serviceListView.Items)
            {
                SQLBrokerServiceInfo node = ((ServiceItem)item.Tag).Service;
                foreach (SQLBrokerPrivilegeInfo info3 in node.Privileges)
                {
                    // An entry is kept only if it names its own service and the requested user.
                    // With a null userName, entries whose Username is null match, since
                    // string.Equals treats two nulls as equal.
                    if (string.Equals(node.Name, info3.ServiceName, StringComparison.CurrentCultureIgnoreCase) && string.Equals(info3.Username, userName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        list.Add(info3);
                    }
                }
            }
            return list.ToArray();
        }

        private void ReplaceUserPrivileges(string userName, SQLBrokerPrivilegeInfo[] privileges)
        {
            // The loop below only appends, so any clearing of older entries for userName rests on
            // this call coming first.
            this.RemovePrivilegesForUser(userName);
            foreach (ListViewItem item in this.serviceListView.Items)
            {
                SQLBrokerServiceInfo node = ((ServiceItem)item.Tag).Service;
                foreach (SQLBrokerPrivilegeInfo info3 in privileges)
                {
                    // Entries that name another user or a service not in the list are dropped. If
                    // two items share a name, the same entry object is added to both.
                    if (string.Equals(node.Name, info3.ServiceName, StringComparison.CurrentCultureIgnoreCase) && string.Equals(info3.Username, userName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        node.Privileges.Add(info3);
                    }
                }
            }
        }
    }
}
