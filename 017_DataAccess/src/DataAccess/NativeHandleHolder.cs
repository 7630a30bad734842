/*
 * Keeps two native handles for one object: a module handle stored in the nested `state` holder,
 * and a second handle in `handle` that is filled from the module handle. `LogMessage` frees both
 * handles, takes a numeric code off the data string, and opens the module. It retries once with an
 * extra flag on one specific error. `TryAcquire`, `GetValidHandle`, `ConfigureWithFlags` and
 * `WriteBytes` pass `state.Handle` to get `handle`, so they depend on a module having been opened
 * first. `Release` frees both handles.
 */
using System;

namespace DataAccess
{
	internal sealed class NativeHandleHolder
	{
		/// <summary>
		/// Written through `ref` by `ReadStream`, `ConnectHandler` or `ResetState`, and set back to
		/// zero once `ReleaseHandle` frees it.
		/// </summary>
		private IntPtr handle;

		private ChunkMessage.HandleHolder state = new ChunkMessage.HandleHolder();

		internal NativeHandleHolder()
		{
			state.Handle = IntPtr.Zero;
			handle = IntPtr.Zero;
		}

		internal IntPtr GetStateHandle()
		{
			return state.Handle;
		}

		internal IntPtr GetHandle()
		{
			return handle;
		}

		/// <summary>
		/// Frees the module handle before the handle that came from it.
		/// </summary>
		internal void Release()
		{
			ReleaseState();
			ReleaseHandle();
		}

		private void ReleaseState()
		{
			if (ScriptBuilder.HandlesDiffer(state.Handle, IntPtr.Zero, 96, '\u0001'))
			{
				NativeApi.ReleaseModule(state.Handle, 0U);
				// Setting the field to zero makes a second `Release` skip the native call.
				state.Handle = IntPtr.Zero;
			}
		}

		private void ReleaseHandle()
		{
			if (ScriptBuilder.HandlesDiffer(handle, IntPtr.Zero, 32, 'A'))
			{
				NativeApi.ExecuteQuery(handle);
				handle = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Returns 1 for null or empty input, and also when no rule matches. If a colon appears
		/// after position 0, the text after it is parsed as the code and `str` is cut to the text
		/// before it. For "name:5", the colon is at index 4, so parsing starts at index 5 and
		/// "name" is kept.
		/// </summary>
		public static uint ParseCode(ref string str)
		{
			uint result;
			if (StringDecoder.IsNullOrEmpty(str))
			{
				result = 1U;
				return result;
			}
			int num = Sha256Variant.IndexOfChar(str, ':', 856, 814);
			if (num > 0)
			{
				// If the suffix fails to parse, the exception is swallowed and the whole string,
				// colon included, goes on to the name comparisons below.
				try
				{
					uint val = SessionRowLoader.ParseUnsigned(ManagedRsa.DecodeConstant(str, num + 1, 1019, '\u03C9'), '\u0302', 845);
					str = QueryFormatter.ExtractSegment(str, 0, num, 107, 82);
					result = val;
					return result;
				}
				catch (Exception)
				{
				}
			}
			if (RowFilterBuilder.CompareStrings(str, nsoftware.IPWorks.ECertMgr.DecodeString(12, 3, 675245347), true, 802, 777) == 0)
			{
				result = 13U;
				return result;
			}
			if (RowFilterBuilder.CompareStrings(str, ResponseParser.DecodeStringFromTable(8, 851934061, '\u008F'), true, 56, 19) == 0)
			{
				result = 3U;
				return result;
			}
			if (RowFilterBuilder.CompareStrings(str, ReturnValueCommand.DecodeTableEntry(1079431424, 4, 8, 4L), true, 436, 415) == 0)
			{
				result = 18U;
				return result;
			}
			if (RowFilterBuilder.CompareStrings(str, DaemonDataSourceFactory.ResolveName('\u00C9', 0, 1485162731, typeof(nsoftware.core.IEncryptDataInfoEvents)), true, 620, 583) == 0)
			{
				result = 13U;
				return result;
			}
			if (RowFilterBuilder.CompareStrings(str, MelmeTro.Formatters.toitalic.DecodeString(991496578, '\u00DF', 5), true, 422, 397) == 0)
			{
				result = 24U;
				return result;
			}
			// This is the standard `string.Compare` with `ignoreCase` set to true.
			if (string.Compare(str, nsoftware.IPWorks.ECertMgr.DecodeString(9, 2, 675245409), true) == 0)
			{
				result = 12U;
				return result;
			}
			result = 1U;
			return result;
		}

		internal void Log(string data, string option)
		{
			LogMessage(data, option, 0U);
		}

		internal void LogMessage(string data, string option, uint limit)
		{
			// Frees any earlier handles so that opening the module again does not replace live
			// handles.
			Release();
			if (data != null && execmodel.ExistsExecutor.GetLength(data, '\u02E1', '\u02D5') == 0)
			{
				data = null;
			}
			// `data` is passed by `ref`, so any colon suffix is removed before `data` reaches
			// `InitializeModule`.
			uint d = ParseCode(ref data);
			if (!NativeApi.InitializeModule(ref state.Handle, option, data, d, limit))
			{
				// If flag 16 is set in `limit`, the call fails right away with no retry.
				if ((limit & 16U) == 16U)
				{
					object obj = DecodingFilter.FormatMessage<object, string>(ResponseParser.DecodeStringFromTable(4, 851933716, '\u0084'), NativeSocketMethods.GetLastErrorMessage(), 745, '\u02A4');
					throw new AppException(221, obj as string);
				}
				// Retries once with bit 8 added, and only when the last error equals this code.
				// Any other error, or a failed retry, throws code 221.
				if (-2146893802 != NativeSocketMethods.GetLastErrorCode() || !NativeApi.InitializeModule(ref state.Handle, option, data, d, 8U | limit))
				{
					object obj = DecodingFilter.FormatMessage<object, string>(MelmeTro.Formatters.toitalic.DecodeString(991496651, '\u0013', 4), NativeSocketMethods.GetLastErrorMessage(), 37, 'h');
					throw new AppException(221, (string)obj);
				}
			}
		}

		internal IntPtr GetValidHandle(int ind)
		{
			if (!TryAcquire(ind))
			{
				throw new AppException(221, DaemonDataSourceFactory.ResolveName('\u0092', 6, 1485153909, typeof(EvdeFen.Functions.CEILING)));
			}
			return handle;
		}

		internal bool TryAcquire(int ind)
		{
			// Frees the earlier handle before `ReadStream` writes over the field.
			ReleaseHandle();
			return NativeApi.ReadStream(state.Handle, ind, ref handle);
		}

		internal void Configure(int ind, uint val)
		{
			ConfigureWithFlags(ind, val, 1);
		}

		internal void ConfigureWithFlags(int ind, uint val, int typ)
		{
			// Puts `val` in the high 16 bits and `typ` in the low bits. For example, val=3 and
			// typ=1 gives 0x00030001.
			uint val2 = val << 16 | (uint)typ;
			if (!NativeApi.ConnectHandler(state.Handle, ind, val2, ref handle))
			{
				throw new AppException(222, ResponseParser.DecodeStringAlternate(7, 333553118, '\u00F9'));
			}
		}

		internal void WriteBytes(byte[] data, uint secure)
		{
			// A null `data` throws when `data.Length` is read, before the native call runs.
			if (!NativeApi.ResetState(state.Handle, data, data.Length, IntPtr.Zero, secure, ref handle))
			{
				throw new ChannelFault(NativeSocketMethods.GetLastErrorCode(), MelmeTro.core.MIMEPart.DecodeString(null, 7, '\t', 278944261));
			}
		}

		static NativeHandleHolder()
		{
			// Runs once, before the type is first used.
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
