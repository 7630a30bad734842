using System.Drawing.Drawing2D;
using System.Windows.Forms;

using MelmeTro.core;

namespace DataAccess
{
	sealed class ExtendedDbFactory : ColumnTypeDbFactory
	{
		/// <summary>
		/// Only the default driver and clone type differ from ColumnTypeDbFactory.
		/// </summary>
		public override string GetDefaultDriver()				{ return (StringResolver.DecodeString(15L, null, 994151079, 0)) as string; }

		protected internal override DbFactory CloneInternal()	{ return (new ExtendedDbFactory()) as DbFactory; }
	}
}
