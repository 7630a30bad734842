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
	/// Adds no members of its own, so every formatting behaviour comes from implode; this type only
	/// supplies a new name and a first-use hook.
	/// </summary>
	public class JoinFormatter: implode
	{

		/// <summary>
		/// The static constructor runs once per application domain, before the first instance or
		/// static member of this type is used, so the resolver registration happens before any
		/// formatting.
		/// </summary>
		static JoinFormatter()
		{
		DataAccess.QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
