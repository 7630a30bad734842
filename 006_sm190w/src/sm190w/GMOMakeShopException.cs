using System;
using System.Runtime.Serialization;
using System.Runtime.Remoting;

namespace sm190w {
    /// <summary>
    /// This is the exception thrown by the data provider.
    /// </summary>
    internal class GMOMakeShopException : System.SystemException
    {
		// The error code of the inner provider exception, -1 if there is none.
		private int code_ = -1;
		
		// This constructor is empty...
		public GMOMakeShopException() {}
		
		// This constructor allows us to initialize from a provider exception.
		internal GMOMakeShopException(tJc e) : this(e.q(), (System.Exception) e)
		{
			
		}
	
		// Builds an exception from a message and an inner exception...
		public GMOMakeShopException(string message, Exception inner) 
			: base(message, inner) {
		
			// Only provider exceptions carry a code; any other inner exception, or none, leaves
			// code_ at -1.
			if(inner != null && inner is tJc)
			{
				code_ = ((tJc) inner).W();
			}	
		}
		
		/// <summary>
		/// Callers need serialization-formatter permission to extract the data.
		/// </summary>
		[System.Security.Permissions.SecurityPermissionAttribute(
			System.Security.Permissions.SecurityAction.Demand, 
			SerializationFormatter=true)]
		// The serializer, adds the code to all usual information.
		public override void GetObjectData(SerializationInfo info, 
			StreamingContext context) {
			base.GetObjectData(info, context);
			// Stored under the key "code", so deserializing code must read that same key.
			info.AddValue("code", code_);
		}
	}
}
