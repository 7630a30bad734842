/*
 * Plain holder pairing a database info object and a user proxy in public fields.
 */
namespace DataAccess
{
	sealed class DatabaseInfoHolder
	{
		public MelmeTro.core.DbInfoBase DbInfo;
		public UserProxy Cache;

		static DatabaseInfoHolder()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

        public DatabaseInfoHolder()
        {
        }
    }
}
