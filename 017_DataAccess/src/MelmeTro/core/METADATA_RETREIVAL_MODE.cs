/*
 * Three ways to obtain metadata, from data, columns or script info, with explicit values 0 to 2.
 */
namespace MelmeTro.core
{
    public enum METADATA_RETREIVAL_MODE{
        FROM_DATA = 0,
        FROM_COLUMNS = 1,
        FROM_SCRIPTINFO = 2
    };
}
