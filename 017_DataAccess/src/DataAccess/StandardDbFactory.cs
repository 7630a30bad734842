using System.Drawing.Drawing2D;
using System.Windows.Forms;

using MelmeTro.core;

namespace DataAccess
{
	/// <summary>
	/// Reuses the SQLite factory's behaviour and changes only the default driver; cloning keeps
	/// this subclass's type.
	/// </summary>
	sealed class StandardDbFactory : NativeSqliteFactory
	{
		public override string GetDefaultDriver()
		{
			return (MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'æ', 278968885)) as string;
		}

		protected internal override DbFactory CloneInternal()
		{
			return (new StandardDbFactory()) as DbFactory;
		}
	}
}
