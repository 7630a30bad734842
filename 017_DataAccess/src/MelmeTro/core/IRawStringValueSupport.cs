using System.Text;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
    /** 
     * {@summary <p>
     * Provide the mechanism to write a string as byte array without its conversion to UTF-16.
     * </p> }
     */
    public interface IRawStringValueSupport
    {
        /// <summary>
        /// Returns false when no raw bytes exist for the column; when true, only the bytes from
        /// offset for length, decoded with enc, make up the value.
        /// </summary>
        bool GetRawValue(int columnIndex, out byte[] data, out int offset, out int length, out Encoding enc);
    } 
}
