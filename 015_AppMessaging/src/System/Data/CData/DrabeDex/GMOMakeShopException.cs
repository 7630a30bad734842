/*
 * Provider exception carrying a numeric code: the message is prefixed as "[code] ", so code 500
 * with "x" reads "[500] x", and the code survives serialization under the key "code".
 */
using System;
using System.Data.Common;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;

namespace System.Data.CData.DrabeDex
{
	[Serializable]
	public class GMOMakeShopException : DbException 
	{
		internal int code;


		public GMOMakeShopException(int code, String message) : base("[" + code + "] " + message)
		{
			this.code = code;
		}


		public GMOMakeShopException(int code, String message, Exception innerException) : base("[" + code + "] " + message, innerException)
		{
			this.code = code;
		}


		protected GMOMakeShopException(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
		{
			// Restores the code that GetObjectData stored under the same "code" key.
			this.code = (int)info.GetValue("code", typeof(int));
		}


		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("code", code);
			base.GetObjectData(info, context);
		}
	}
}
