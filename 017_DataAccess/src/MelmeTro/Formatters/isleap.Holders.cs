using System.Collections;
using System.Windows.Forms;

namespace MelmeTro.Formatters
{
	partial class isleap
	{
		/// <summary>
		/// The certificate chooser's (DataAccess.MainForm) controls and lists that its designer
		/// part kept here: the tabs of the store types and of the restricted launches, the panels
		/// and buttons under them, the fields of the key and blob tabs (the Georgian-named ones),
		/// the certificates and store names the store lister reports, and the impersonation helper.
		/// </summary>
		internal struct MainFormControls
		{
			internal global::DataAccess.ImpersonationHelper Impersonation;
			internal ArrayList Certificates;
			internal ArrayList StoreNames;
			internal TabPage ExtendedTab;
			internal TabPage AdvancedTab;
			internal TabPage ServiceTab;
			internal TabPage LoggingTab;
			internal TabPage SecurityTab;
			internal TabPage FileStoreTab;
			internal TabPage KeyStoreTab;
			internal TabPage BlobStoreTab;
			internal TabPage PublicKeyTab;
			internal TabPage PrivateKeyTab;
			internal Panel StatusPanel;
			internal Panel OptionsPanel;
			internal Panel RefreshPanel;
			internal Button ExportButton;
			internal Button Ⴍ;
			internal Button Ⴗ;
			internal Button CredentialsBrowseButton;
			internal Button DetailsBrowseButton;
			internal Label UserLabel;
			internal ComboBox UserStoreCombo;
			internal ListView UserCertificateList;
			internal TextBox PasswordTextBox;
			internal TextBox DetailsPasswordTextBox;
			internal TextBox DetailsTextBox;
			internal TextBox ServerPasswordTextBox;
			internal TextBox ServerTextBox;
			internal TextBox CredentialsTextBox;
			internal TextBox ProxyTextBox;
			internal TextBox ContentTextBox;
		}
	}
}
