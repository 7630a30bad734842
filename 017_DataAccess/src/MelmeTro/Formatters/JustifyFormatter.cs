using MelmeTro.core.j2cs;
using Microsoft.Win32;
using MelmeTro;
using System.Resources;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Xml.Serialization;
using EvdeFen.Sql;
using System.ServiceProcess;
using System.Security.Permissions;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using MelmeTro.Formatters;
namespace MelmeTro.Formatters
{
	/// <summary>
	/// Adds no members of its own, so every formatting behaviour comes from ljust; this type only
	/// supplies a new name and a first-use hook.
	/// </summary>
	public class JustifyFormatter: ljust
	{

		/// <summary>
		/// Runs the same registration as JoinFormatter, so the resolver is set up whichever
		/// formatter is loaded first; the call may therefore run more than once per application
		/// domain.
		/// </summary>
		static JustifyFormatter()
		{
		DataAccess.QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
