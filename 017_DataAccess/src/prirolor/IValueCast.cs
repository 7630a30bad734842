/*
 * Contract for converting a source value to another object under the given bulk-write options.
 */
using MelmeTro.core;

namespace prirolor
{
    internal interface IValueCast
    {
        object Cast(object sourceValue, BulkWriteOptions options);
    }
}
