using System.Data.Common;


namespace DataAccess
{
	internal sealed partial class EntityEncoder : DataSourceSettings
	{
	}
}
