/*
 * Converts a non-null value with NumberFormatHelper.ayi after passing its N a culture built from
 * context.T; null becomes DBNull, and any failure, including an unknown culture name, becomes
 * ServiceException "NumberValueCast" with the original message.
 */
namespace App.Errors {
    using System;
    using System.Globalization;
    
    
    internal sealed class NumberValueConverter : ValueConverter {
        
        public object Convert(object value, ConversionContext context) {
            object result;
            bool check = !(value == null);
            if (!check) {
                result = System.DBNull.Value;
                return result;
            }
            try {
                NumberFormatHelper.ayi.N(new System.Globalization.CultureInfo(context.T));
                result = NumberFormatHelper.ayi.xx(value);
                return result;
            }
            catch (System.Exception ex) {
                throw new ServiceException("NumberValueCast", ex.Message);
            }
        }
    }
}
