/*
 * Keeps per-user privilege records for one database and answers grant and authorization queries
 * against them. Each public privilege call starts from FindDescriptor, which scans the shared
 * descriptor list for a name equal to the user, ignoring case. Grant adds a new PrivilegeMap when
 * no name matches, while Authorized returns false instead. Privileges arrive either as a single
 * Privileges value or as an integer of bit flags, which Grant decodes into one or two stored
 * privileges per bit. The daemon kind lives in a KeyHolder and is set to MySQL at construction.
 */
using System;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed class MySqlDbInfo : MelmeTro.core.DbInfoBase
	{
		/// <summary>
		/// Searched in insertion order, so the first case-insensitive name match wins. The
		/// constructor seeds it with the local descriptor, so that entry is also listed by
		/// ListUsers.
		/// </summary>
		private readonly JavaArrayList<PrivilegeDescriptor> descriptors;
		 public readonly string DatabaseName;
		 private readonly EmptyPrivilegeMap localPrivileges;
		 private WideBlockEncryptor.KeyHolder keyHolder;
		 public MySqlDbInfo(string name, string first, string second) : base(name, first, second)
		{
			keyHolder = new WideBlockEncryptor.KeyHolder();
			localPrivileges = new EmptyPrivilegeMap("localhost");
			keyHolder.DaemonKind = MelmeTro.core.DaemonType.MySQL;
			DatabaseName = name;
			descriptors = new JavaArrayList<PrivilegeDescriptor>();
			descriptors.Add(localPrivileges);
		}

		/// <summary>
		/// Returns null when no name matches, including when the list is empty; callers treat null
		/// as an unknown user.
		/// </summary>
		private PrivilegeDescriptor FindDescriptor(string user)
		{
			PrivilegeDescriptor result = null;
			for (int i = 0; i < descriptors.Size(); i++)
			{
				object current = descriptors.Get(i);
				if (MelmeTro.core.Utilities.EqualIgnoreCase(((PrivilegeDescriptor)current).GetName(), user))
				{
					result = current as PrivilegeDescriptor;
					break;
				}
			}
			return result;
		}

		public MelmeTro.core.DaemonType GetDaemonType()
		{
			return keyHolder.DaemonKind;
		}

		public void SetDaemonType(MelmeTro.core.DaemonType daemonType)
		{
			keyHolder.DaemonKind = daemonType;
		}

		/// <summary>
		/// Bits are tested independently, so flags 9 (8 | 1) stores both Select_priv and
		/// Insert_priv. Bits above 128 are ignored, and only Y is ever stored, so this overload
		/// never withdraws a privilege.
		/// </summary>
		public override void Grant(string user, int flags)
		{
			PrivilegeDescriptor descriptor = this.FindDescriptor(user);
			if (descriptor == null)
			{
				descriptor = new PrivilegeMap(base.GetName(), user);
				descriptors.Add(descriptor);
			}

			// Bit 32 sets both Create_priv and Create_user_priv.
			if ((32 & flags) > 0)
			{
				descriptor.Store(MelmeTro.core.Privileges.Create_priv, PrivilegeValue.Y);
				descriptor.Store(MelmeTro.core.Privileges.Create_user_priv, PrivilegeValue.Y);
			}

			if ((64 & flags) > 0)
			{
				descriptor.Store(MelmeTro.core.Privileges.Drop_priv, PrivilegeValue.Y);
			}

			if ((128 & flags) > 0)
			{
				descriptor.Store(MelmeTro.core.Privileges.Grant_priv, PrivilegeValue.Y);
			}

			if ((1 & flags) > 0)
			{
				descriptor.Store(MelmeTro.core.Privileges.Insert_priv, PrivilegeValue.Y);
			}

			if ((2 & flags) > 0)
			{
				descriptor.Store(MelmeTro.core.Privileges.Update_priv, PrivilegeValue.Y);
			}

			if ((4 & flags) > 0)
			{
				descriptor.Store(MelmeTro.core.Privileges.Delete_priv, PrivilegeValue.Y);
			}

			if ((8 & flags) > 0)
			{
				descriptor.Store(MelmeTro.core.Privileges.Select_priv, PrivilegeValue.Y);
			}

			// Bit 16 grants the two show privileges.
			if ((16 & flags) > 0)
			{
				descriptor.Store(MelmeTro.core.Privileges.Show_db_priv, PrivilegeValue.Y);
				descriptor.Store(MelmeTro.core.Privileges.Show_view_priv, PrivilegeValue.Y);
			}
		}

		public override void Grant(string user, MelmeTro.core.Privileges privilege)
		{
			PrivilegeDescriptor descriptor = this.FindDescriptor(user);
			if (descriptor == null)
			{
				descriptor = new PrivilegeMap(base.GetName(), user);
				descriptors.Add(descriptor);
			}

			descriptor.Store(privilege, PrivilegeValue.Y);
		}

		/// <summary>
		/// Unlike Grant, flags must equal exactly one bit: a combined value such as 3 matches no
		/// branch, leaves access at N and returns false. Bit 16 checks only Show_view_priv and bit
		/// 32 only Create_priv, although Grant sets two privileges for each of those bits.
		/// </summary>
		public override bool Authorized(string user, int flags)
		{
			PrivilegeDescriptor descriptor = this.FindDescriptor(user);
			if (descriptor == null)
			{
				return false;
			}

			PrivilegeValue access = PrivilegeValue.N;
			if (1 == flags)
			{
				access = descriptor.Fetch(MelmeTro.core.Privileges.Insert_priv);
			}
			else if (2 == flags)
			{
				access = descriptor.Fetch(MelmeTro.core.Privileges.Update_priv);
			}
			else if (4 == flags)
			{
				access = descriptor.Fetch(MelmeTro.core.Privileges.Delete_priv);
			}
			else if (8 == flags)
			{
				access = descriptor.Fetch(MelmeTro.core.Privileges.Select_priv);
			}
			else if (16 == flags)
			{
				access = descriptor.Fetch(MelmeTro.core.Privileges.Show_view_priv);
			}
			else if (32 == flags)
			{
				access = descriptor.Fetch(MelmeTro.core.Privileges.Create_priv);
			}
			else if (64 == flags)
			{
				access = descriptor.Fetch(MelmeTro.core.Privileges.Drop_priv);
			}
			else if (128 == flags)
			{
				access = descriptor.Fetch(MelmeTro.core.Privileges.Grant_priv);
			}

			return access == PrivilegeValue.Y;
		}

		/// <summary>
		/// An unknown user is denied without a descriptor being added, so a query never changes the
		/// stored records.
		/// </summary>
		public override bool Authorized(string user, MelmeTro.core.Privileges privilege)
		{
			PrivilegeDescriptor descriptor = this.FindDescriptor(user);
			if (descriptor == null)
			{
				return false;
			}

			PrivilegeValue access = descriptor.Fetch(privilege);
			return access == PrivilegeValue.Y;
		}

		public override string[] ListUsers()
		{
			JavaArrayList<string> javaArrayList = new JavaArrayList<string>();
			// Disposing the enumerator in the finally block releases it even when GetName throws
			// partway through the list.
			JavaArrayListEnum<PrivilegeDescriptor> enumerator = (JavaArrayListEnum<PrivilegeDescriptor>)descriptors.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					object current = enumerator.Current;
					javaArrayList.Add(((PrivilegeDescriptor)current).GetName());
				}
			}
			finally
			{
				if (enumerator != null)
				{
					((IDisposable)enumerator).Dispose();
				}
			}

			// Names come out in descriptor insertion order, with the local descriptor's name
			// first.
			Array names = javaArrayList.ToArray(typeof(string));
			return (string[])names;
		}
	}
}
