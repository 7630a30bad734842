/*
 * Holds four static byte tables that the static constructor fills once, right after
 * QueryNormalizer2.RegisterResourceResolver runs; the instance constructor does nothing.
 */
namespace DataAccess
{
    internal sealed class LookupTables2
    {
        public static byte[] ShortTable;
        public static byte[] TinyTable;
        public static byte[] WideTable;
        public static byte[] QuadTable;

        public LookupTables2()
        {
        }

        static LookupTables2()
        {
            QueryNormalizer2.RegisterResourceResolver();

            ShortTable = new byte[] {2, 8, 9, 10, 11, 1, 3};
            TinyTable = new byte[] {1, 16, 17};

            WideTable = new byte[] {3, 2, 9, 8, 7, 4, 10, 1};
            QuadTable = new byte[] {1, 2, 3, 0};
        }
    }
}
