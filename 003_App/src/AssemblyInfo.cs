using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("EvdeFen ODBCm - Oracle Oci")]
[assembly: AssemblyDescription("EvdeFen ODBCm - Oracle Oci adapter")]
[assembly: AssemblyCompany("EvdeFen Germany GmbH")]
[assembly: AssemblyProduct("EvdeFen ODBCm Adapters")]
[assembly: AssemblyCopyright("Copyright© EvdeFen Germany GmbH 2012-2015")]
[assembly: AssemblyTrademark("")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("19.0.0.40")]
[assembly: AssemblyFileVersion("19.0.0.40")]
[assembly: AssemblyInformationalVersion("19.0.0.40")]
