/*
 * Carries a field's name, length and SQL type code as public fields. Its static constructor
 * registers the resource resolver through QueryNormalizer2 before the class is first used.
 */
using System.Reflection;
using System.Windows.Forms;

#pragma warning disable
namespace prirolor;

public class RealDbMetaField
{
	public string FieldName;

	public int Length;

	public int SqlType;

	public RealDbMetaField(string fieldName, int length, int sqlType)
	{
		FieldName = fieldName;
		Length = length;
		SqlType = sqlType;
	}

	static RealDbMetaField()
	{
		global::DataAccess.QueryNormalizer2.RegisterResourceResolver();
	}

	/// <summary>
	/// Sets the property only when key XOR check equals 92; otherwise does nothing.
	/// </summary>
	internal static void SetPropertyValue<TProperty, TValue, TTarget>(TProperty property, TTarget target, TValue value, object[] index, char check, int key) where TProperty : PropertyInfo
	{
		if ((key ^ check) - 92 == 0)
		{
			property.SetValue(target, value, index);
		}
	}

	internal static void ShowControl<TControl>(TControl control, char first, char second) where TControl : Control
	{
		if ((first ^ second) - 100 == 0)
		{
			control.Show();
		}
	}
}
