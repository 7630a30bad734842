/*
 * Four static label strings are filled once, when the class is first used, each from a
 * ReturnValueCommand.DecodeTableEntry call made after the resource resolver is registered.
 */
namespace DataAccess
{
    internal sealed class Labels
    {
        /// <summary>
        /// These fields are not readonly, so other code may reassign them.
        /// </summary>
        internal static string PrimaryLabel;
        internal static string SecondaryLabel;
        internal static string TertiaryLabel;
        internal static string FallbackLabel;

        static Labels()
        {
            QueryNormalizer2.RegisterResourceResolver();
            PrimaryLabel = ReturnValueCommand.DecodeTableEntry(1079324589, 10, 1, 1L);
            SecondaryLabel = ReturnValueCommand.DecodeTableEntry(1079324621, 24, 7, 6L);
            TertiaryLabel = ReturnValueCommand.DecodeTableEntry(1079320607, 25, 7, 3L);
            FallbackLabel = ReturnValueCommand.DecodeTableEntry(1079320628, 8, 0, 2L);
        }
    }
}
