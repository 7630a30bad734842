/*
 * Abstract base for message objects: it inherits the shared protocol constants from
 * ProtocolDefaults and keeps per-message state in plain fields, and Clone copies that state
 * shallowly.
 */
using System;
using DataAccess;

namespace DataAccess
{
	internal abstract class AbstractMessage : ProtocolDefaults, ICloneable
	{
		public virtual object Clone()
		{
			// MemberwiseClone is shallow, so a clone shares Buffer, Stream and the node objects
			// with the original.
			return MemberwiseClone();
		}

		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		internal ParseNode Reader;

		internal ParseNode Writer;

		internal TreeNode Header;

		internal TreeNode Footer;

		internal TreeNode Trailer;

		internal string Name;

		internal string Value;

		internal MelmeTro.core.j2cs.CoreStream Stream;

		internal byte[] Buffer;

		internal string Content;

		internal sealed class JoinBinding
		{
			internal EvdeFen.Sql.JoinType Kind;

			internal EvdeFen.Sql.SqlTable Table;

			internal bool IsOuter;
		}
	}
}
