/*
 * Holds one named, typed setting value. The name and TDS type info are fixed at construction,
 * while the value is an untyped object that stays null until SetValue is called.
 */
using System.Runtime.InteropServices;
using EvdeFen.Sql;
using TDS.Core;
using DataAccess;

namespace MelmeTro.core;

public class TDSVariable
{
	[StructLayout(LayoutKind.Auto)]
	internal struct NamedExpression
	{
		internal string Name;

		internal SqlExpression Expression;
	}

	private string name;

	private TDS_TYPE_INFO typeInfo;

	private object value;

	public TDSVariable(string name, TDS_TYPE_INFO typeInfo)
	{
		this.name = name;
		this.typeInfo = typeInfo;
	}

	public string GetName()
	{
		object obj = name;
		return obj as string;
	}

	public TDS_TYPE_INFO GetTypeInfo()
	{
		object c;
		c = typeInfo;
		return c as TDS_TYPE_INFO;
	}

	public object GetValue()
	{
		object a = value;
		return a;
	}

	/// <summary>
	/// A bool value is returned directly and null gives false. Any other value is turned into text
	/// and parsed silently, with false as the fallback.
	/// </summary>
	public bool GetBoolean()
	{
		if (value is bool)
		{
			return (bool)value;
		}
		if (value == null)
		{
			return false;
		}
		return Utilities.GetValueAsBoolSilent(DataAccess.ObjectHelper.ToText<object>(value, 865, '͖'), false);
	}

	public void SetValue(object v)
	{
		value = v;
	}

	/// <summary>
	/// Compares the stored name case-insensitively through Utilities.EqualIgnoreCase.
	/// </summary>
	public bool Match(string name)
	{
		bool a = Utilities.EqualIgnoreCase(this.name, name);
		bool result = a;
		return result;
	}

	static TDSVariable()
	{
		DataAccess.QueryNormalizer2.RegisterResourceResolver();
	}
}
