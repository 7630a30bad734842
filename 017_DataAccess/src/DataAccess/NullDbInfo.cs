/*
 * Grants nothing and reports a fixed set of permissions for every user: both Grant overloads do
 * nothing, and ListUsers returns an empty array.
 */
using System.IO;
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class NullDbInfo : MelmeTro.core.DbInfoBase
	{
		private readonly int allowedMask = 24;
		public NullDbInfo() : base(typeof(TdsRecord).FullName, "ijasl8DyUjjseu9bf7S06l", "jkl!#fAjIIAIs0129")
		{
			
		}
		 public NullDbInfo(string name) : base(name, "ijasl8DyUjjseu9bf7S06l", "jkl!#fAjIIAIs0129")
		{

		}

		public override void Grant(string user, int flags)
		{
		}

		public override void Grant(string user, MelmeTro.core.Privileges privilege)
		{
		}

		/// <summary>
		/// Mask 24 is bits 8 and 16, so any flags sharing either bit passes: 9 gives true, 1 gives
		/// false. The user is not consulted.
		/// </summary>
		public override bool Authorized(string user, int flags)
		{
			return (this.allowedMask & flags) > 0;
		}

		/// <summary>
		/// Select, Show_db, Show_view and Execute are allowed for any user; every other privilege
		/// is denied.
		/// </summary>
		public override bool Authorized(string user, MelmeTro.core.Privileges privilege)
		{
			if (privilege == MelmeTro.core.Privileges.Select_priv)
			{
				return true;
			}
			if (privilege == MelmeTro.core.Privileges.Show_db_priv)
			{
				return true;
			}
			if (privilege == MelmeTro.core.Privileges.Show_view_priv)
			{
				return true;
			}
			return privilege == MelmeTro.core.Privileges.Execute_priv;
		}

		public override string[] ListUsers()
		{
			return new string[0];
		}

		internal sealed class ExecutionState
		{
			internal TextWriter logWriter;

			internal SQLQuery currentQuery;

			internal string pendingText;

			internal ExecutionState()
			{
			}
		}
	}
}
