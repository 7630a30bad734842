/*
 * Turns a column value into the result of DateValue.e with a format and context.n: null becomes
 * DBNull, a DateTime is first rebuilt as a DateValue from its ticks, a DateValue is used as is,
 * and any other type raises ServiceException "DateValueCast" naming the runtime type.
 */
namespace App.Errors {
    using System;
    
    
    internal sealed class DateValueConverter : ValueConverter {
        
        public object Convert(object value, ConversionContext context) {
            string format;
            DateValue date;
            object result;
            bool check = !(value == null);
            if (!check) {
                result = System.DBNull.Value;
                return result;
            }
            // Default format, kept only when RequestHelpers.wU(context.bod) is true; otherwise
            // context.bod replaces it.
            format = "yyyy-MM-dd";
            check = RequestHelpers.wU(context.bod);
            if (!check) {
                format = context.bod;
            }
            check = value is System.DateTime;
            if (!check) {
                check = value is DateValue;
                if (!check) {
                    throw new ServiceException("DateValueCast", ("The column type is not the same as the object type(" + value.GetType().Name + ")"));
                }
                result = ((DateValue)(value)).e(format, context.n);
                return result;
            }
            date = new DateValue(((System.DateTime)(value)).Ticks);
            result = date.e(format, context.n);
            return result;
        }
    }
}
