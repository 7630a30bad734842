/*
 * Keeps a fixed table of seven named session settings, each typed as bit, 4-byte int or
 * 128-character nvarchar. Callers can look settings up by case-insensitive name or set them from
 * text. Update converts the text according to the variable's TDS type code and returns a status
 * code. Unknown names and unsupported types throw TDSProtocolException.
 */
using System;
using TDS.Core;
using DataAccess;

namespace MelmeTro.core;

public class TDSSettings
{
	private DataAccess.CompositeWriter.VariableList variables;

	public TDSSettings()
	{
		// Names are resolved once, at construction, and the table order is fixed. Values start as
		// null, because the TDSVariable constructor does not set them.
		object obj = new TDSVariable[7]
		{
			new TDSVariable(TDS_Token.DecodeCachedString(typeof(StateStore), 6, 1094137532), TDS_TYPE_INFO.BITNTYPE),
			new TDSVariable(DataAccess.DaemonDataSourceFactory.ResolveName('0', 0, 1485161093, typeof(DataAccess.PartNode)), TDS_TYPE_INFO.BITNTYPE),
			new TDSVariable(DataAccess.ResponseParser.DecodeStringFromTable(0, 851927195, 'r'), TDS_TYPE_INFO.Get_NVARCHARTYPE(128, TDSCollations.GetCollaction(38735446068L))),
			new TDSVariable(DataAccess.StringResolver.DecodeString(15L, null, 994086193, 5), TDS_TYPE_INFO.INT4TYPE),
			new TDSVariable(DataAccess.ResponseParser.DecodeStringAlternate(2, 333554564, 'Í'), TDS_TYPE_INFO.BITNTYPE),
			new TDSVariable(DataAccess.ResponseParser.DecodeStringAlternate(4, 333554568, '¸'), TDS_TYPE_INFO.BITNTYPE),
			new TDSVariable(DataAccess.ResponseParser.DecodeStringFromTable(1, 851927420, '%'), TDS_TYPE_INFO.INT4TYPE)
		};
		Array array = obj as TDSVariable[];
		this.variables.Variables = (TDSVariable[])(object)array;
	}

	public short Update(string key, string value)
	{
		// The key is rewritten by a text replacement before matching, and the rewritten key is
		// also the one quoted in the unknown-setting error.
		key = execmodel.CompilationResult.TargetRankComparator.ReplaceText<string, string, string>(key, DataAccess.ReturnValueCommand.DecodeTableEntry(1079453762, 18, 5, 0L), DataAccess.ResponseParser.DecodeStringAlternate(8, 333518617, '9'), 417, 420);
		TDSVariable[] array = variables.Variables;
		// The scan stops at the first case-insensitive name match.
		for (int num = 0; num < array.Length; num++)
		{
			TDSVariable variable = array[num];
			if (!MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(key, variable.GetName()))
			{
				continue;
			}
			byte type = variable.GetTypeInfo()._Type;
			// 56 is the TDS INT4 type code. If parsing throws, the value 7 is stored instead and
			// the call still returns 0.
			if (type == 56)
			{
				int number = ParseInt(value, 7);
				variable.SetValue((object)number);
				return 0;
			}
			// 104 is the TDS BITN type code. A null value, or text that does not equal the
			// resolved true-string, stores false. The method returns 185 for true and 186 for
			// false.
			if (type == 104)
			{
				bool flag = ParseFlag(value, MelmeTro.Formatters.toitalic.Ⴃ(991533900, '_', 1));
				variable.SetValue((object)flag);
				return flag ? (short)185 : (short)186;
			}
			// 231 is the TDS NVARCHAR type code. Nothing is stored and the method returns 249.
			if (type == 231)
			{
				return 249;
			}
			throw new TDSProtocolException(16, TDSErrors.ERR_INTERNAL_UNSUPPORT_SETTING);
		}
		// Reached only when no setting's name matches the key.
		string text = TDSErrors.ERR_INTERNAL_UNKNOWN_SETTING;
		string[] args = new string[1] { key };
		string message = Utilities.FormatString(text, args);
		throw new TDSProtocolException(16, message);
	}

	/// <summary>
	/// Uses the key exactly as given, with no text replacement, and returns null when no name
	/// matches.
	/// </summary>
	public TDSVariable Get(string key)
	{
		TDSVariable[] array = variables.Variables;
		for (int num = 0; num < array.Length; num++)
		{
			TDSVariable variable = array[num];
			if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(key, variable.GetName()))
			{
				return variable;
			}
		}
		return null;
	}

	private static bool ParseFlag(string value, string trueValue)
	{
		if (value == null)
		{
			return false;
		}
		return MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(value, trueValue);
	}

	/// <summary>
	/// Any exception from Utilities.GetInt is swallowed and replaced by defaultValue.
	/// </summary>
	private static int ParseInt(string value, int defaultValue)
	{
		int result;
		try
		{
			result = Utilities.GetInt(value);
		}
		catch (Exception)
		{
			result = defaultValue;
		}
		return result;
	}

	static TDSSettings()
	{
		DataAccess.QueryNormalizer2.RegisterResourceResolver();
	}
}
