using System.Data.SqlTypes;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
namespace App.Errors
{
	internal sealed partial class StatusCodes : ConstantsBase
	{
		/// <summary>
		/// Three status values: zero for none, one for active, two for closed.
		/// </summary>
		static StatusCodes()
		{
			StatusCodes.None2 = 0;
			StatusCodes.Active = 1;
			StatusCodes.Closed = 2;
		}
	}
}
