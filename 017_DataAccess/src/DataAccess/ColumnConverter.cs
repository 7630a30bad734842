/*
 * Re-encodes one column's string value: the client converter parses it into an object using the
 * stored type code and scale, and the server converter writes that object back out as a string.
 */
using System;
using System.Collections.Generic;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class ColumnConverter
	{
		private CoreTypeConverter serverConverter;
		private CoreTypeConverter clientConverter;
		private int dataType;
		private int scale;
		
		public ColumnConverter(CoreTypeConverter serverTypeConverter, CoreTypeConverter clientTypeConverter, int type, int scale)
		{
			this.serverConverter = serverTypeConverter;
			this.clientConverter = clientTypeConverter;
			this.dataType = type;
			this.scale = scale;
		}
		
		public string ConvertValue( string value )
		{
			object clientValue = this.clientConverter.ConvertToObject(value, dataType, scale);
			IEnumerable<Char> expr;
			
			expr = this.serverConverter.ConvertToString(clientValue);
			
			// The result is null if the server converter returns anything other than a string.
			return expr as string;
		}
	}
}
