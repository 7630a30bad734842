using System;
using System.IO;

namespace DataAccess
{
	/// <summary>
	/// Holds per-connection identity: the target, a header name, a fingerprint kept in description,
	/// and the certificate file text kept in the state holder.
	/// </summary>
	internal abstract class ClientBase : RecordBase
	{
		public ClientBase()
		{
			// Every field starts as an empty string, so getters never return null unless a setter
			// or the settings store supplies one.
			this.stateHolder = new FeedSession.StringHolder();
			this.target = "";
			this.headerName = "";
			this.description = "";
			this.stateHolder.Text = "";
			this.Mode2 = 1;
		}

		public ClientBase(string target, FileTransfer settings, int mode)
		{
			this.stateHolder = new FeedSession.StringHolder();
			this.target = "";
			this.headerName = "";
			this.description = "";
			this.stateHolder.Text = "";
			this.Mode2 = 1;
			this.target = target;
			this.headerName = settings.FindValueByName("0");
			// Certificate file and fingerprint are read only for modes 0 and 1; for higher modes
			// both stay empty.
			if (mode < 2)
			{
				object prefix = settings.GetPendingText2();
				if (settings.TryLoadEntry(QueryPreparationStatement.ConcatenateValues<string, string>(prefix as string, "certfile", 963, 981)))
				{
					this.stateHolder.Text = settings.ReadTag();
				}
				if (settings.TryLoadEntry(QueryPreparationStatement.ConcatenateValues<string, string>(prefix as string, "fingerprint", 425, 447)))
				{
					this.description = settings.ReadTag();
				}
				// Called only on the mode < 2 path, after the certificate file and fingerprint
				// lookups.
				settings.ValidateInput(prefix as string);
			}
			// Mode2 is set last, so the lookups above always run while it is still 1.
			this.Mode2 = mode;
		}

		public string GetTarget()
		{
			return this.target;
		}

		public string GetHeaderName()
		{
			return this.headerName;
		}

		public string GetDescription()
		{
			return this.description;
		}

		public void SetDescription(string value)
		{
			this.description = value;
		}

		public string GetStateValue()
		{
			return this.stateHolder.Text;
		}

		public void SetStateValue(string value)
		{
			this.stateHolder.Text = value;
		}

		protected internal string TrimAfterTarget(string value)
		{
			// When value begins with the target, drops the target plus one following separator
			// character; for target "db" and value "db/x" the result is "x".
			if (!EventRouter.IsBlank(value) && StringMatcher3.HasPrefix<string, string>(value, this.target, '̲', '͒'))
			{
				value = StringDecoder.SubstringFrom(value, execmodel.ExistsExecutor.GetLength<string>(this.target, '[', 'o') + 1);
			}
			return value;
		}

		internal static void MoveDirectory<T0, T1>(T1 source, T0 destination, char key1, int key2) where T0 : class where T1 : class
		{
			if (((key2 ^ key1) - 106) == 0)
			{
				Directory.Move(source as string, destination as string);
			}
		}

		internal static long PointerToLong(ref IntPtr pointer, char key1, char key2)
		{
			if (((key1 ^ key2) - 98) == 0)
			{
				return pointer.ToInt64();
			}
			return 1L;
		}

		private string target;

		private string headerName;

		private string description;

		protected internal int Mode2;

		private FeedSession.StringHolder stateHolder;

		internal int Sequence;

		internal int Flags4;

		internal string QueryText;

		internal string RootPath;

		internal int TimeoutSeconds;
	}
}
