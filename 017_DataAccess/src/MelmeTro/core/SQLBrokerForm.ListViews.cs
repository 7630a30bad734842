/*
 * Owner-drawn list views for the broker form and a helper that starts worker threads.
 * ServiceListView paints each service row column by column: the name, a status icon, the type, the
 * local port, a gateway address built from the form's host box, and a startup type label.
 * UserListView shows each user's name and a separated list of the services they hold. ActionRunner
 * keeps the callbacks, sync invoker and item list it is given, and starts threads for
 * DispatchPrimary and DispatchSecondary, logging any failure to start instead of throwing it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;
using System.ComponentModel;
using System.Threading;
using System.Management;
using MelmeTro;
using EvdeFen.SQLBroker;
using DataAccess;

namespace MelmeTro.core
{
	public partial class SQLBrokerForm : Form
	{
		private sealed partial class ServiceListView : RendererBase
		{
			/// <summary>
			/// The row's Tag must hold a ServiceItem. Column 1 paints an icon and leaves text at
			/// its initial value, which is still drawn at the end unless null or empty.
			/// </summary>
			protected override void DrawSubItem(DrawListViewSubItemEventArgs e, Color foreColor)
			{
				ServiceItem item = (ServiceItem) e.Item.Tag;
				SQLBrokerServiceInfo service = item.Service;
				string text = ResponseParser.DecodeStringAlternate(5, 333513047, 'r');
				Color color = foreColor;
				switch (e.ColumnIndex)
				{
					case 0:
						text = service.Name;
						break;
					case 1:
						DrawStatusImage(e.Graphics, e.Bounds, item.Status);
						break;
					case 2:
						text = service.ServiceType;
						break;
					case 3:
						text = service.LocalPort.ToString();
						// Rows whose Kind is 1 draw the port in the color from GetDisabledColor,
						// and all other rows use the row's fore color.
						if (item.Kind == 1)
						{
							color = MelmeTro.Formatters.arraymax.GetDisabledColor('\u031A', '\u035F');
						}
						break;
					case 4:
					{
						string host = Owner.hostTextBox.Text;
						// An empty host box falls back to a resolved default host, so the gateway
						// text always has a host to format.
						if (string.IsNullOrEmpty(host))
						{
							host = ConnectionOption.DecodeString(12, 1116061782, 2);
						}
						if (service.ExposeOnGateway)
						{
							// The format string receives the host and the remote listening port as
							// its two arguments.
							text = string.Format(ReturnValueCommand.DecodeTableEntry(1079453177, 29, 1, 12L), host, service.RemoteListeningPort);
						}
						else
						{
							text = ResponseParser.DecodeStringAlternate(7, 333513045, '\u00EE');
						}
						break;
					}
					case 5:
						// Only startup types 0, 1 and 2 get a label. Any other value keeps the
						// initial text.
						if (service.StartupType == 0)
						{
							text = ResponseParser.DecodeStringFromTable(8, 851922716, '\u008F');
						}
						else if (service.StartupType == 1)
						{
							text = ReturnValueCommand.DecodeTableEntry(1079324387, 31, 4, 7L);
						}
						else if (service.StartupType == 2)
						{
							text = MIMEPart.ResolveString(null, 3, '\u00BE', 278941051);
						}
						break;
				}
				if (!string.IsNullOrEmpty(text))
				{
					DrawCellText(e.Graphics, e.Bounds, TextFormatFlags.VerticalCenter, text, e.Item.Font, color);
				}
			}

			private void DrawStatusImage(Graphics graph, Rectangle rect, ServiceStatus status)
			{
				Image image = null;
				// Started uses images[0], and every other status uses images[1]. A null slot, as
				// LoadImage returns on failure, draws nothing.
				if (status == ServiceStatus.Started)
				{
					image = this.images[0];
				}
				else
				{
					image = this.images[1];
				}
				if (image != null)
				{
					Rectangle destRect;
					// Fits a square inset by 1 pixel, centred along the longer edge. For example,
					// a 20x16 cell at (0,0) gives (3,1,14,14).
					if (rect.Width <= rect.Height)
					{
						destRect = new Rectangle(rect.X + 1, rect.Y + (rect.Height - rect.Width) / 2 + 1, rect.Width - 2, rect.Width - 2);
					}
					else
					{
						destRect = new Rectangle(rect.X + (rect.Width - rect.Height) / 2 + 1, rect.Y + 1, rect.Height - 2, rect.Height - 2);
					}
					graph.DrawImage(image, destRect);
				}
			}

			protected override void Dispose(bool disposing)
			{
				// Images are disposed after the base call whatever the disposing flag is.
				base.Dispose(disposing);
				Image[] array = this.images;
				foreach (Image image in array)
				{
					if (image != null)
					{
						image.Dispose();
					}
				}
			}

			private static Image LoadImage(string name)
			{
				try
				{
					// Any exception, including one from a missing resource stream, yields null
					// rather than propagating.
					return Image.FromStream(typeof(SQLBrokerForm).Assembly.GetManifestResourceStream(name));
				}
				catch (Exception)
				{
					return null;
				}
			}
		}

		private sealed class UserListView : RendererBase
		{
			protected override void DrawSubItem(DrawListViewSubItemEventArgs e, Color foreColor)
			{
				// The row's Tag must hold an SQLBrokerUserInfo. Columns other than 0 and 1 keep
				// the initial text, and the cell is always drawn.
				SQLBrokerUserInfo user = (SQLBrokerUserInfo) e.Item.Tag;
				string text = ResponseParser.DecodeStringAlternate(8, 333513050, 'v');
				switch (e.ColumnIndex)
				{
					case 0:
						text = user.Username;
						break;
					case 1:
					{
						StringBuilder val = new StringBuilder();
						// Admins list every service from CollectServicePrivileges without checking
						// its value. Other users list only privileges above 0.
						if (user.IsAdmin)
						{
							SQLBrokerPrivilegeInfo[] array = Owner.CollectServicePrivileges();
							foreach (SQLBrokerPrivilegeInfo privilege in array)
							{
								// The separator goes before every name but the first.
								if (val.Length > 0)
								{
									val.Append(ResponseParser.DecodeStringAlternate(2, 333517660, '\u008D'));
								}
								val.Append(privilege.ServiceName);
							}
						}
						else
						{
							SQLBrokerPrivilegeInfo[] array = Owner.GetPrivilegesForUser(user.Username);
							foreach (SQLBrokerPrivilegeInfo privilege in array)
							{
								if (privilege.Privileges <= 0)
								{
									continue;
								}
								if (val.Length > 0)
								{
									val.Append(ResponseParser.DecodeStringAlternate(0, 333517662, '\u0013'));
								}
								val.Append(privilege.ServiceName);
								// A privilege value of exactly 8 adds an extra resolved suffix
								// after the service name.
								if (privilege.Privileges == 8)
								{
									val.Append(StringResolver.DecodeString(6L, null, 994083423, 5));
								}
							}
						}
						text = val.ToString();
						break;
					}
				}
				DrawCellText(e.Graphics, e.Bounds, TextFormatFlags.VerticalCenter, text, e.Item.Font, foreColor);
			}

			public UserListView()
			{
			}
		}

		private sealed partial class ActionRunner
		{
			private Action<IList<string>> callback;

			private ISynchronizeInvoke syncInvoker;

			private IList<string> items;

			private MelmeTro.Formatters.rand2.ArmState armOwner = new MelmeTro.Formatters.rand2.ArmState();

			public ActionRunner(IList<string> allactions, ISynchronizeInvoke synprovider, Action<IList<string>> finishedCallback, Action<IList<string>> armCallback, ISettingsValidator validator)
			{
				syncInvoker = synprovider;
				callback = finishedCallback;
				// armOwner is a fresh ArmState per runner and holds the arm callback and
				// validator.
				this.armOwner.arm = armCallback;
				this.armOwner.Validator = validator;
				items = allactions;
			}

			public void StartWorker()
			{
				try
				{
					// Each call starts a new foreground thread, which keeps the process alive
					// until DispatchPrimary returns.
					Thread thread = new Thread(DispatchPrimary);
					thread.Start();
				}
				catch (Exception ex)
				{
					TraceLog.WriteCritical(SQLBrokerExceptions.LocalizedMessage(StringResolver.DecodeString(11L, null, 994086858, 7), new object[] { ex.Message }));
				}
			}

			public void StartMonitor()
			{
				try
				{
					// Same pattern as StartWorker, but the thread runs DispatchSecondary and has
					// its own log message.
					Thread thread = new Thread(DispatchSecondary);
					thread.Start();
				}
				catch (Exception ex)
				{
					TraceLog.WriteCritical(SQLBrokerExceptions.LocalizedMessage(ResponseParser.DecodeStringFromTable(1, 851928533, 'p'), new object[] { ex.Message }));
				}
			}
		}
	}
}
