/*
 * Maintains the form's log box and service state for a set of brokered services. Log entries are
 * handed to AppendLogEntries from any thread and marshalled onto the UI thread, where
 * WriteLogEntries appends them under sharedLock, caps the box at 1000 lines and shows Error and
 * Critical entries in red. ReloadServiceList saves and applies services while connected, builds a
 * list of service names from freshly read settings while disconnected, and dispatches actions on
 * that list once validation passes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using DataAccess;

namespace MelmeTro.core
{
	public partial class SQLBrokerForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Removes every privilege of every listed service whose username matches, ignoring case
		/// under the current culture.
		/// </summary>
		private void RemovePrivilegesForUser(string userName)
		{
			foreach (ListViewItem item in serviceListView.Items)
			{
				SQLBrokerServiceInfo service = ((ServiceItem)item.Tag).Service as SQLBrokerServiceInfo;
				List<SQLBrokerPrivilegeInfo> matches = new List<SQLBrokerPrivilegeInfo>();
				foreach (SQLBrokerPrivilegeInfo privilege in service.Privileges)
				{
					if (string.Equals(privilege.Username, userName, StringComparison.CurrentCultureIgnoreCase))
					{
						matches.Add(privilege);
					}
				}
				// Matches are gathered first so the privilege collection is not changed while it
				// is being enumerated.
				foreach (SQLBrokerPrivilegeInfo privilege in matches)
				{
					service.Privileges.Remove(privilege);
				}
			}
		}

		/// <summary>
		/// Restores the form from the tray or minimized state, brings it to the front and repaints
		/// it with its child controls.
		/// </summary>
		private void RefreshView()
		{
			this.Show();
			this.ShowInTaskbar = true;
			this.WindowState = FormWindowState.Normal;
			this.Activate();
			this.BringToFront();
			this.Invalidate(true);
		}

		private void AppendLogEntries(TextBoxStyler[] entries)
		{
			if (!this.InvokeRequired)
			{
				// Reading Handle forces the window handle to exist, which BeginInvoke needs as its
				// target.
				IntPtr handle = this.Handle;
			}
			this.BeginInvoke(new Action<TextBoxStyler[]>(WriteLogEntries), new object[] { entries });
		}

		private void WriteLogEntries(TextBoxStyler[] entries)
		{
			lock (sharedLock)
			{
				// An empty array leaves the box unchanged.
				if (entries.Length <= 0)
				{
					return;
				}

				TextBoxStyler[] batch = new TextBoxStyler[1000];
				if (entries.Length <= 1000)
				{
					Array.Copy(entries, 0, batch, 0, entries.Length);
				}
				else
				{
					// With more than 1000 entries only the newest 1000 are kept.
					Array.Copy(entries, entries.Length - 1000, batch, 0, 1000);
				}

				if (entries.Length <= 1000)
				{
					// Trims the oldest lines so existing plus new stays within 1000; for example,
					// 300 entries onto 900 lines gives an excess of 200, leaving 700 old lines.
					int excess = entries.Length + logBox.Lines.Length - 1000;
					if (excess > 0)
					{
						string[] lines = logBox.Lines;
						string[] kept = new string[lines.Length - excess];
						Array.Copy(lines, excess, kept, 0, lines.Length - excess);
						logBox.Lines = kept;
					}
				}
				else
				{
					// The kept batch alone fills the limit, so all earlier text is dropped.
					logBox.Clear();
				}

				foreach (TextBoxStyler entry in batch)
				{
					if (entry == null)
					{
						continue;
					}
					string line = entry.Label + nsoftware.IPWorksEncrypt.DefaultEHashEvents.BuildRandomToken(538, 512);
					logBox.AppendText(line);
					if (entry.EventType == TraceEventType.Error || entry.EventType == TraceEventType.Critical)
					{
						// Selects the text just appended so only this entry is coloured.
						logBox.SelectionStart = logBox.Text.Length - line.Length < 0 ? 0 : logBox.Text.Length - line.Length;
						logBox.SelectionLength = line.Length;
						logBox.SelectionColor = Color.Red;
					}
				}

				// Puts the caret on the last character and scrolls it into view, clamped to 0 for
				// an empty box.
				logBox.SelectionStart = logBox.TextLength - 1 > 0 ? logBox.TextLength - 1 : 0;
				logBox.SelectionLength = 1;
				logBox.ScrollToCaret();
			}
		}

		private List<string> GetAutoStartServiceNames(SQLBrokerSettings settings)
		{
			List<string> names = new List<string>();
			foreach (SQLBrokerServiceInfo service in settings.Services)
			{
				// Startup type 0 is automatic: the services the start-all button and tray item
				// are enabled for (HasAutoStartService).
				if (service.StartupType == 0)
				{
					names.Add(service.Name);
				}
			}
			return names;
		}

		private void ReloadServiceList(string serviceName)
		{
			// While connected, the list is updated and, depending on the dialog, services are
			// saved and applied; isInitialized is set only if that succeeds.
			if (isConnected && brokerContext.logPanel.IsValidName(null))
			{
				UpdateItems(serviceName, true);
				if (ConfirmDialog(this, SQLBrokerExceptions.LocalizedMessage(StringResolver.DecodeString(6L, null, 994086661, 7), new object[0]), MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk, DialogResult.Cancel))
				{
					return;
				}
				if (SaveAndApplyServices())
				{
					isInitialized = true;
				}
				else
				{
					TraceLog.WriteCritical(SQLBrokerExceptions.LocalizedMessage(ConnectionOption.DecodeString(3, 1116063050, 5), new object[0]));
				}
			}

			// Stays empty when connected, so DispatchActions then receives no names.
			List<string> serviceNames = new List<string>();
			if (!isConnected)
			{
				SQLBrokerSettings settings = SQLBrokerConfig.SettingsBuilder.ReadSettings() as SQLBrokerSettings;
				TraceLog.ReportBuilderErrors(SQLBrokerConfig.SettingsBuilder);
				// A named service takes precedence; otherwise every automatic-startup service from
				// the settings is used.
				if (!string.IsNullOrEmpty(serviceName))
				{
					serviceNames.Add(serviceName);
				}
				else
				{
					serviceNames.AddRange(GetAutoStartServiceNames(settings));
				}
			}

			// Actions are dispatched only when validation passes.
			if (ValidateServices())
			{
				DispatchActions(serviceNames, false);
			}
		}
	}
}
