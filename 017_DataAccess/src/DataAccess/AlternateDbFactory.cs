using System.Drawing.Drawing2D;
using System.Windows.Forms;

using MelmeTro.core;

namespace DataAccess
{
	/// <summary>
	/// Keeps all MySQL factory behaviour and replaces only the default driver; clones stay this
	/// same subclass.
	/// </summary>
	sealed class AlternateDbFactory : MySqlDbFactory
	{
		public override string GetDefaultDriver()
		{
			return (MelmeTro.core.MIMEPart.Ⴃ(null, 2, '³', 278968856)) as string;
		}

		protected internal override DbFactory CloneInternal()
		{
			return (new AlternateDbFactory()) as DbFactory;
		}
	}
}
