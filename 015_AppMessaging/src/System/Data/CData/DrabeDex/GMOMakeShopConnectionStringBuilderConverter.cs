using System;
using System.ComponentModel;
using System.Globalization;

namespace System.Data.CData.DrabeDex {
  /// <summary>
  /// A custom type converter for the GMOMakeShopConnectionStringBuilder.
  /// </summary>
  public class GMOMakeShopConnectionStringBuilderConverter : TypeConverter {
    /// <summary>
    /// Every destination type is reported as convertible, but ConvertTo only ever yields a string
    /// or null.
    /// </summary>
    public override bool CanConvertTo(ITypeDescriptorContext context, Type destType) {
      return true;
    }

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType) {
      return true;
    }

    /// <summary>
    /// A value that is not a string converts to null rather than throwing.
    /// </summary>
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType) {
      return value as String;
    }

    /// <summary>
    /// Non-string input yields null, so only string values round-trip through the designer.
    /// </summary>
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
      return value as String;
    }

    public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
      return true;
    }

    /// <summary>
    /// Returns standard values for any property with a CandidateValueAttribute.
    /// </summary>
    public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
      // Only return values if the property has a CandidateValueAttribute.
      CandidateValueAttribute val = (CandidateValueAttribute)context.PropertyDescriptor.Attributes[typeof(CandidateValueAttribute)];
      // The attribute value is split on commas with no trimming, so "a, b" gives " b" as a
      // candidate.
      if (val != null) {
        // Use the candidate values attribute to determine the result.
        return new StandardValuesCollection(val.Value.Split(','));
      }
      return base.GetStandardValues(context);
    }
  }
}
