/*
 * Holds a non-null value object, a pending error slot and per-instance settings, plus process-wide
 * line-ending byte arrays and a legacy-mode flag that the static constructor sets up once. The
 * constructor stores the value through SetValue and seeds the count from GetShiftJisFlag. Errors
 * are recorded by CaptureException and raised later by ThrowPending. Both bracket their work with
 * QueryParser3.Release calls on CurrentValue. ReadSettingValue matches a named setting and either
 * reports its current value or applies a new one, which changes static flags, CryptoFactory, or
 * the count and label kept in ValueStore.
 */
using System;
using MelmeTro.core;

namespace DataAccess
{
	internal class DeferredResult : IDisposable
	{
		protected static bool IsInitialized;

		public static byte[] EmptyBytes;

		public static char[] EmptyChars;

		public static byte[] CarriageReturn;

		public static byte[] LineFeed;

		public static byte[] CrLf;

		public static byte[] DoubleCrLf;

		public static string LookupText;

		public static byte[] LookupBytes;

		public static string ModifierKey;

		/// <summary>
		/// Defaults to true; the static constructor replaces it with the platform check only when
		/// initialization succeeds, and SetLegacyMode can change it afterwards.
		/// </summary>
		public static bool IsLegacyMode;

		public static bool IsEnabled;

		internal string CachedText;

		internal bool IsPending;

		internal int Priority;

		internal bool IsMarked;

		internal string Note;

		internal string Tag;

		public bool IsDirty = false;

		/// <summary>
		/// Backs both the count (SetCount/GetCount) and the label (SetLabel/GetText).
		/// </summary>
		protected internal ConfigReader2 ValueStore = new ConfigReader2(false);

		protected internal ProtocolException PendingException = null;

		protected internal ProtocolException SecondaryException = null;

		protected internal bool IsDisposed = false;

		/// <summary>
		/// Never null once constructed, because SetValue rejects null.
		/// </summary>
		protected internal object CurrentValue = null;

		protected internal bool IsSealed = false;

		static DeferredResult()
		{
			QueryNormalizer2.RegisterResourceResolver();
			IsInitialized = false;
			EmptyBytes = new byte[0];
			EmptyChars = new char[0];
			// The arrays are allocated first and then filled with the byte values 13 (carriage
			// return) and 10 (line feed).
			CarriageReturn = new byte[1];
			LineFeed = new byte[1];
			CrLf = new byte[2];
			DoubleCrLf = new byte[4];
			IsLegacyMode = true;
			IsEnabled = false;
			CarriageReturn[0] = 13;
			LineFeed[0] = 10;
			CrLf[0] = 13;
			CrLf[1] = 10;
			DoubleCrLf[0] = 13;
			DoubleCrLf[1] = 10;
			DoubleCrLf[2] = 13;
			DoubleCrLf[3] = 10;
			LookupText = DaemonDataSourceFactory.ResolveName('<', 2, 1485138188, typeof(CALL_TYPE));
			LookupBytes = ByteConverter.EncodeUtf8Bytes(LookupText);
			ModifierKey = TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlModifierStatus), 2, 1094167589);
			try
			{
				// Any exception from this call is swallowed, so it cannot stop type
				// initialization.
				MelmeTro.Formatters.islower.InvokeChecked<string>(ResponseParser.DecodeStringAlternate(1, 333513043, 'Ô'), 'û', 170);
			}
			catch (Exception)
			{
			}
			// Only a non-null result here sets IsInitialized and re-evaluates IsLegacyMode;
			// otherwise IsLegacyMode stays true.
			if (MelmeTro.Formatters.toutc.ResolveValue<string>(ConnectionOption.DecodeString(9, 1116041350, 7), 'É', 129) != null)
			{
				IsInitialized = true;
				IsLegacyMode = IsLegacyPlatform();
			}
		}

		public static bool GetIsInitialized()
		{
			return IsInitialized;
		}

		public static bool IsLegacyPlatform()
		{
			return Environment.OSVersion.Platform == PlatformID.Win32NT || Environment.OSVersion.Platform == PlatformID.Win32S || Environment.OSVersion.Platform == PlatformID.Win32Windows || Environment.OSVersion.Platform == PlatformID.WinCE;
		}

		/// <summary>
		/// Only enabling is checked: after successful initialization on a non-Windows platform,
		/// passing true throws code 702 and leaves IsLegacyMode unchanged. Passing false is always
		/// accepted.
		/// </summary>
		public static void SetLegacyMode(bool value)
		{
			if (value)
			{
				string message = StringResolver.DecodeString(15L, null, 994126596, 1);
				if (GetIsInitialized() && !IsLegacyPlatform())
				{
					throw new ProtocolException(702, message);
				}
			}
			IsLegacyMode = value;
		}

		protected internal DeferredResult(object input)
		{
			// SetValue runs first, so a null input throws before the count is set; SetCount and
			// GetShiftJisFlag are virtual and may be overridden.
			this.SetValue(input);
			this.SetCount(this.GetShiftJisFlag());
		}

		public void SetSealed(bool value)
		{
			IsSealed = value;
		}

		public bool CanUseFastPath()
		{
			// True when the instance is sealed or legacy mode is off; for example, IsSealed false
			// with IsLegacyMode true gives false.
			return IsSealed || !IsLegacyMode;
		}

		public void Dispose()
		{
			try
			{
				// The first call passes true and later calls pass false. The finally block still
				// marks the instance disposed and calls Release if DisposeManaged throws.
				this.DisposeManaged(!this.IsDisposed);
			}
			finally
			{
				this.IsDisposed = true;
				QueryParser3.Release<object>(this, 997, 963);
			}
		}

		public virtual void DisposeManaged(bool disposing)
		{
		}

		public object GetValue2()
		{
			return CurrentValue;
		}

		public void SetValue(object value)
		{
			if (value == null)
			{
				throw new ProtocolException(202, ResponseParser.DecodeStringAlternate(8, 333539979, '\u0085'));
			}
			CurrentValue = value;
		}

		protected internal virtual int GetShiftJisFlag()
		{
			// Returns 1 when the default encoding uses code page 932, otherwise 0; the constructor
			// passes this to SetCount.
			return (ByteConverter.GetDefaultEncoding().CodePage != 932) ? 0 : 1;
		}

		public virtual void OnStateChanged(bool value)
		{
		}

		public virtual bool IsEndOfData()
		{
			return false;
		}

		public virtual void SetCount(int value)
		{
			ValueStore.SetMode(value);
		}

		public virtual int GetCount()
		{
			return ValueStore.GetCrLf();
		}

		public virtual void SetLabel(string value)
		{
			ValueStore.ToBytesFromText(value);
		}

		public virtual string GetText()
		{
			return ValueStore.GetQuoteString();
		}

		/// <summary>
		/// Keeps only the first non-null error until it is cleared: a null argument clears it, and
		/// a later error is ignored while one is pending. A non-ProtocolException is wrapped. The
		/// Release call in the finally block runs even if the body throws.
		/// </summary>
		public virtual void CaptureException(Exception error)
		{
			object syncRoot;
			QueryParser3.Release<object>(syncRoot = CurrentValue, 12, 40);
			try
			{
				if (error == null)
				{
					PendingException = null;
				}
				else if (PendingException == null)
				{
					PendingException = error is ProtocolException ? (ProtocolException)error : new ProtocolException(error);
				}
			}
			finally
			{
				QueryParser3.Release<object>(syncRoot, 823, 786);
			}
		}

		protected internal ProtocolException GetException()
		{
			return PendingException;
		}

		/// <summary>
		/// Raises at most one exception per call. PendingException takes priority, and
		/// SecondaryException is thrown only on a call where no pending error remains. Each field
		/// is cleared in a finally block, so the next call does not rethrow it.
		/// </summary>
		protected internal void ThrowPending()
		{
			object syncRoot;
			QueryParser3.Release<object>(syncRoot = CurrentValue, 537, 573);
			try
			{
				if (PendingException != null)
				{
					try
					{
						throw PendingException;
					}
					finally
					{
						PendingException = null;
					}
				}
				if (SecondaryException != null)
				{
					try
					{
						throw SecondaryException;
					}
					finally
					{
						SecondaryException = null;
					}
				}
			}
			finally
			{
				QueryParser3.Release<object>(syncRoot, 302, 267);
			}
		}

		/// <summary>
		/// Every recognised setting follows one pattern: a query returns the current value as text,
		/// and otherwise the new value is applied and a fixed decoded string is returned. An
		/// unrecognised property throws code 202 with the property name in the message.
		/// </summary>
		protected internal virtual string ReadSettingValue(ConfigSetting setting)
		{
			if (setting.Matches(ResponseParser.DecodeStringFromTable(1, 851946381, '²')))
			{
				if (setting.IsQuery())
				{
					return SubExpressionWrapper.ToText<object>(IsLegacyMode, '˲', 689);
				}
				SetLegacyMode(setting.GetValueAsBoolean());
			}
			else if (setting.Matches(TDS.Core.TDS_Token.DecodeCachedString(typeof(XteaCore), 1, 1094167397)) || setting.Matches(ResponseParser.DecodeStringFromTable(3, 851953002, 'ÿ')))
			{
				if (setting.IsQuery())
				{
					return SubExpressionWrapper.ToText<object>(!IsLegacyMode, 'Ź', 314);
				}
				// These names map to the inverse of IsLegacyMode, so setting true turns legacy
				// mode off through the same platform check.
				SetLegacyMode(!setting.GetValueAsBoolean());
			}
			else if (setting.Matches(MIMEPart.DecodeString(null, 6, '|', 278982619)))
			{
				if (setting.IsQuery())
				{
					return SubExpressionWrapper.ToText<object>(IsEnabled, 'Ő', 275);
				}
				IsEnabled = setting.GetValueAsBoolean();
				// The new flag is also passed on to CryptoFactory, so the static field and the
				// factory stay in step.
				CryptoFactory.ApplyFlag(IsEnabled);
			}
			else if (setting.Matches(StringResolver.DecodeString(14L, null, 994126710, 0)))
			{
				if (setting.IsQuery())
				{
					return CryptoFactory.GetInstance().GetProviderName();
				}
				CryptoFactory.Initialize(setting.GetValue());
			}
			else if (setting.Matches(ResponseParser.DecodeStringFromTable(2, 851957634, 'á')) || setting.Matches(ResponseParser.DecodeStringFromTable(6, 851944720, '7')))
			{
				if (setting.IsQuery())
				{
					return this.GetText();
				}
				SetLabel(setting.GetValueAsString());
			}
			else if (setting.Matches(DaemonDataSourceFactory.ResolveName('h', 8, 1485111879, typeof(CCmdBehavior))))
			{
				if (setting.IsQuery())
				{
					return SubExpressionWrapper.ToText<object>(GetCount(), 'ɂ', 513);
				}
				SetCount(setting.GetValueAsInteger());
			}
			else
			{
				throw new ProtocolException(202, ConnectionOption.DecodeString(10, 1116041394, 2) + setting.GetProperty() + TDS.Core.TDS_Token.DecodeCachedString(typeof(SqlQueryOperation), 8, 1094186469));
			}
			return ResponseParser.DecodeStringAlternate(0, 333513042, 'í');
		}

		public string GetSetting(string name)
		{
			// Whether this reads or writes depends on how ConfigSetting interprets the name.
			return this.ReadSettingValue(new ConfigSetting(name));
		}

		public void ReportError(ProtocolException error)
		{
			if (error == null)
			{
				// A null error is reported with code 0 and a fixed decoded message rather than
				// being skipped.
				OnError(0, ReturnValueCommand.DecodeTableEntry(1079453174, 7, 5, 11L));
			}
			else
			{
				OnError(error.GetErrorCode(), error.GetErrorMessage());
			}
		}

		public virtual void OnError(int code, string message)
		{
		}

		public virtual int CompareOrdinal(string first, string second)
		{
			return LiteralTypes.CompareText<string, string>(first, second, StringComparison.Ordinal, 'ϫ', 908);
		}

		public virtual int CompareTrimmed(string first, string second)
		{
			return CompareOrdinal(StringConverter2.Normalize<string>(first, 'ƚ', 'ƀ'), StringConverter2.Normalize<string>(second, 'ƫ', 'Ʊ'));
		}

		/// <summary>
		/// Each side's cut length comes from TableBuilder.ComputeSlot, given that string's length
		/// and the requested length. The first string is passed through StringConverter2.Normalize,
		/// while the second is lowercased with ToLower. The two prefixes are then compared with
		/// CompareOrdinal.
		/// </summary>
		public virtual int CompareSubstringIgnoreCase(string first, string second, int length)
		{
			int firstLength = TableBuilder.ComputeSlot(execmodel.ExistsExecutor.GetTextLength<string>(first, 'Ǯ', 'ǚ'), length, 122, '\u001B');
			int secondLength = TableBuilder.ComputeSlot(execmodel.ExistsExecutor.GetTextLength<string>(second, 'ϡ', 'ϕ'), length, 930, 'σ');
			return CompareOrdinal(ByteConverter.SubstringRange(StringConverter2.Normalize<string>(first, '˒', 'ˈ'), 0, firstLength), ByteConverter.SubstringRange(second.ToLower(), 0, secondLength));
		}

		/// <summary>
		/// Same length computation as CompareSubstringIgnoreCase, but both prefixes are compared
		/// without any normalization.
		/// </summary>
		public virtual int CompareSubstring(string first, string second, int length)
		{
			int firstLength = TableBuilder.ComputeSlot(execmodel.ExistsExecutor.GetTextLength<string>(first, 'ʿ', 'ʋ'), length, 144, 'ñ');
			int secondLength = TableBuilder.ComputeSlot(execmodel.ExistsExecutor.GetTextLength<string>(second, 'Ì', 'ø'), length, 905, 'Ϩ');
			return CompareOrdinal(ByteConverter.SubstringRange(first, 0, firstLength), ByteConverter.SubstringRange(second, 0, secondLength));
		}
	}
}
