/*
 * Sets up the main window according to a mode number. The constructor resets the shared state and
 * builds the controls. It then creates the certificate builder and the impersonation helper,
 * removes and selects tab pages according to the mode, and refreshes the panels. FormatDate turns
 * date text into display text through a parse step and a format step. RefreshLayout sets a flag on
 * the refresh panel.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using nsoftware.IPWorks;

namespace DataAccess
{
	internal partial class MainForm : Form, nsoftware.core.ICertmgrEvents
	{
		private static IFormatProvider formatProvider;
		private Certificate currentRow;
		private CertificateBuilder listController;
		/// <summary>
		/// True for any mode other than 1. It decides whether tab pages are removed at start-up.
		/// </summary>
		private bool isBusy;
		private Button actionButton;
		private TabControl mainTabs;
		private TabPage firstTab;
		private TabPage secondTab;
		private GroupBox pathGroup;
		private GroupBox optionsGroup;
		private ComboBox formatCombo;
		private ListView certificateList;
		private ColumnHeader fileNameColumn;
		private ColumnHeader fileSizeColumn;
		private GroupBox listGroup;
		private GroupBox detailsGroup;
		private ListView detailList;
		private ColumnHeader detailColumn;
		private Button browseButton2;
		private GroupBox credentialsGroup;
		private TextBox hostTextBox;
		private TextBox passwordBox;
		private GroupBox logGroup;
		private Button cancelButton;
		private OpenFileDialog fileDialog;
		private Button browseButton;
		private Label statusLabel;
		private Label hintLabel;
		private GroupBox serverGroup;
		private TextBox passwordTextBox;
		private Label portLabel;
		private TextBox hostTextBox2;
		private GroupBox proxyGroup;
		private Button runButton;
		private Button closeButton;
		private MelmeTro.Formatters.isleap.MainFormControls controls;

		private static string FormatDate(string text)
		{
			DateTime value = EvdeFen.Sql.DbOption.ParseDate<string, IFormatProvider, string>(text, ECertMgr.DecodeString(11, 0, 675232933), formatProvider, 903, 899);
			ICloneable result = execmodel.Debug.FormatDate(ref value, 996, 970);
			// The helper's result is cast to string, so a result that is not a string throws
			// InvalidCastException.
			return (string)(object)result;
		}

		/// <summary>
		/// Mode 1 keeps every tab and opens on the second tab.
		/// </summary>
		public MainForm() : this(1)
		{
		}

		public MainForm(int mode)
		{
			currentRow = null;
			listController = null;
			controls.Impersonation = null;
			controls.Certificates = new ArrayList();
			controls.StoreNames = new ArrayList();
			isBusy = false;
			// Mode 1 gives false, and modes 2 and 3 give true.
			isBusy = mode != 1;
			InitializeComponent();
			// Created only after InitializeComponent has built the controls. The form itself is
			// passed as both arguments.
			listController = new CertificateBuilder(this, this);
			controls.Impersonation = new ImpersonationHelper();
			if (isBusy)
			{
				IPWorksException.SetText<string, Control>(this, TDS.Core.TDS_Token.DecodeCachedString(typeof(ValueWriter), 2, 1094142753), 700, 'ʛ');
				KeyedHashAlgorithmBase.SetControlText<Control, string>(this, DaemonDataSourceFactory.ResolveName('Ï', 2, 1485167394, typeof(QueryResultBuilder)), '˦', 'ʭ');
				// Any mode other than 1 drops the extended and advanced tabs. Mode 3 also drops
				// the service, logging, security and second tabs, which leaves the first tab
				// showing.
				TextItem.GetTabPages<TabControl>(mainTabs, '\u031B', 817).Remove(controls.ExtendedTab);
				TextItem.GetTabPages<TabControl>(mainTabs, '\u0355', 895).Remove(controls.AdvancedTab);
				if (mode == 3)
				{
					TextItem.GetTabPages<TabControl>(mainTabs, 'ǵ', 479).Remove(controls.ServiceTab);
					TextItem.GetTabPages<TabControl>(mainTabs, '\u0382', 936).Remove(controls.LoggingTab);
					TextItem.GetTabPages<TabControl>(mainTabs, '\u0018', 50).Remove(controls.SecurityTab);
					TextItem.GetTabPages<TabControl>(mainTabs, 'ŀ', 362).Remove(secondTab);
				}
				mainTabs.SelectedTab = firstTab;
			}
			else
			{
				mainTabs.SelectedTab = secondTab;
			}
			// Calls the refresh handler directly with a null sender and null arguments, after the
			// tab set is final, so the handler must accept nulls.
			OnRefreshPanelsClick(null, null);
		}

		public void RefreshLayout()
		{
			// Acts only on the refresh panel held in controls. No other part of the layout is
			// changed here.
			MelmeTro.Formatters.round.SetState<Control>(controls.RefreshPanel, true, '\u001D', 'U');
		}
	}
}
