/*
 * Holds one native module handle: the constructor derives a provider type from the name with
 * ResolveFlags and, for a non-empty name, calls NativeApi.InitializeModule, retrying once with bit
 * 8 added to the flags after one specific last-error code and throwing RasException if that also
 * fails. ReleaseHandle passes a non-zero handle to NativeApi.ReleaseModule. CreateDataReader
 * stands apart and only runs a command's reader when its two integer arguments match.
 */
using System;
using System.Data;
using System.Data.Common;

namespace DataAccess
{
	internal sealed class ModuleLoader2
	{
		private IntPtr handle;

		public void ReleaseHandle()
		{
			bool isEmpty = !ScriptBuilder.HandlesDiffer(handle, IntPtr.Zero, 976, 'α');
			if (!isEmpty)
			{
				NativeApi.ReleaseModule.Invoke(handle, 0u);
				// Zeroing the field after release makes a repeated ReleaseHandle call do nothing
				// instead of releasing the same handle twice.
				handle = IntPtr.Zero;
			}
		}

		public IntPtr GetHandle()
		{
			return handle;
		}

		public ModuleLoader2(string name) : this(name, 0u)
		{
		}

		public ModuleLoader2(string name, uint flags)
		{
			uint providerType = ResolveFlags(ref name);
			IConvertible container = null;
			ReleaseHandle();
			bool flag = (name != null && execmodel.ExistsExecutor.ParseOrLength<string>(name, 'ǉ', 'ǽ') != 0);
			if (flag)
			{
				flag = !NativeApi.InitializeModule.Invoke(ref handle, (string)(object)container, name, providerType, flags);
				if (!flag)
				{
					return;
				}

				// Only this one error code earns the retry; any other failure goes straight to the
				// throw.
				flag = !(RuntimeProxies.GetLastWin32Error() == -2146893802);
				if (!flag)
				{
					flag = !NativeApi.InitializeModule.Invoke(ref handle, (object)container as string, name, providerType, 8u | flags);
					if (!flag)
					{
						return;
					}
				}
				throw new RasException(MelmeTro.Formatters.toitalic.Ⴃ(991501548, 'T', 8));
			}
		}

		/// <summary>
		/// A name with a ':' found after position 0 has the text after the colon parsed into the
		/// returned value, and name is cut to the part before it; if parsing throws, the full name
		/// is matched against the fixed names below instead. A null or empty name gives 1, as does
		/// a name that matches none of them.
		/// </summary>
		public static uint ResolveFlags(ref string name)
		{
			if (name == null || execmodel.ExistsExecutor.ParseOrLength<string>(name, 'Ȋ', 'Ⱦ') == 0)
			{
				return 1u;
			}
			int separator = Sha256Variant.IndexOfChar<string>(name, ':', 331, 317);
			if (separator > 0)
			{
				try
				{
					uint result = SessionRowLoader.ParseUnsigned<string>(ManagedRsa.DecodeConstant<string>(name, separator + 1, 916, 'Φ'), 'ʾ', 753);
					name = QueryFormatter.ExtractSegment<string>(name, 0, separator, 402, 427);
					return result;
				}
				catch (Exception)
				{
				}
			}
			if (RowFilterBuilder.CompareStrings<string, string>(name, nsoftware.IPWorks.ECertMgr.Ⴍ(11, 0, 675245344), true, 117, 94) == 0)
			{
				return 13u;
			}
			if (RowFilterBuilder.CompareStrings<string, string>(name, ResponseParser.DecodeStringFromTable(0, 851934053, '\u0085'), true, 7, 44) == 0)
			{
				return 3u;
			}
			if (RowFilterBuilder.CompareStrings<string, string>(name, ReturnValueCommand.DecodeTableEntry(1079431437, 21, 5, 15L), true, 35, 8) == 0)
			{
				return 18u;
			}
			if (RowFilterBuilder.CompareStrings<string, string>(name, DaemonDataSourceFactory.ResolveName('c', 8, 1485162723, typeof(DesDecryptor)), true, 287, 308) == 0)
			{
				return 13u;
			}
			if (RowFilterBuilder.CompareStrings<string, string>(name, MelmeTro.Formatters.toitalic.Ⴃ(991496578, 'á', 5), true, 654, 677) == 0)
			{
				return 24u;
			}
			if (string.Compare(name, nsoftware.IPWorks.ECertMgr.Ⴍ(13, 6, 675245413), true) == 0)
			{
				return 12u;
			}
			return 1u;
		}

		static ModuleLoader2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static DbDataReader CreateDataReader<TCommand>(TCommand command, CommandBehavior behavior, int key, short check) where TCommand : DbCommand
		{
			object reader = null;
			// The command runs only when check XOR key equals 19, for example key 1 and check 18
			// (1 ^ 18 = 19); any other pair returns null without executing the command.
			if (((check ^ key) - 19) == 0)
			{
				reader = command.ExecuteReader(behavior);
			}
			return (DbDataReader)reader;
		}
	}
}
