/*
 * Keeps a title, description, location, organizer and sequence number, and can be bound to a
 * CalDavClient. Before Bind, setters and getters use only the local fields. Bind pushes the
 * current local values into the client. After that, each setter writes to both the client and the
 * local field, and each getter returns what the client reports. Clone is shallow, so a clone stays
 * bound to the same client.
 */
namespace App.Messaging
{
	internal sealed class PropertyHolder
	{
		private CalDavClient target;
		private string title;
		private string description;
		private string location;
		private string organizer;
		private int sequence;

		// コンストラクタ
		public PropertyHolder()
		{
			// The chained assignment sets all four strings to "", so an unbound holder starts with
			// empty strings rather than null.
			this.title = description = location = organizer = "";
			sequence = 0;
		}

		public void Bind(CalDavClient client)
		{
			// Title goes to SetLockToken, description to SetLockScope, location to SetLockOwner,
			// organizer to SetLockType and sequence to SetTimeout. The setters below use the same
			// pairing.
			target = client;
			target.SetLockOwner(location);
			target.SetLockScope(description);
			target.SetTimeout(sequence);
			target.SetLockToken(title);
			target.SetLockType(organizer);
		}

		public CalDavClient GetTarget()
		{
			return target;
		}

		public void SetTitle(string value)
		{
			if (target != null)
			{
				target.SetLockToken(value);
			}
			title = value;
		}

		public void SetDescription(string value)
		{
			if (target != null)
			{
				target.SetLockScope(value);
			}
			description = value;
		}

		public void SetLocation(string value)
		{
			if (target != null)
			{
				target.SetLockOwner(value);
			}
			location = value;
		}

		public void SetOrganizer(string value)
		{
			if (target != null)
			{
				target.SetLockType(value);
			}
			organizer = value;
		}

		public void SetSequence(int value)
		{
			if (target != null)
			{
				target.SetTimeout(value);
			}
			sequence = value;
		}

		public string GetTitle()
		{
			if (target != null)
			{
				return target.GetHashAlgorithm();
			}
			else
			{
				return title;
			}
		}

		public string GetDescription()
		{
			if (target != null)
			{
				return ((DavClient) target).IsOaepEnabled();
			}
			return description;
		}

		public string GetLocation()
		{
			if (target != null)
			{
				return ((DavClient) target).GetLockOwner();
			}
			return location;
		}

		public string GetOrganizer()
		{
			if (target != null)
			{
				return target.IsWrapped();
			}
			return organizer;
		}

		public int GetSequence()
		{
			if (target != null)
			{
				return ((DavClient) target).IsFinished();
			}
			return sequence;
		}

		// オブジェクトをコピーして返す
		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
