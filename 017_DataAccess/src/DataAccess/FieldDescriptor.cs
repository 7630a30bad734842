/*
 * Describes one result column by name and zero-based position, along with a width and a maximum
 * size.
 */
using MelmeTro.core.j2cs;
using MelmeTro.core;
using EvdeFen.Sql;

namespace DataAccess
{
    // Sp parameters MetaTypes metaType class
    internal sealed class FieldDescriptor
    {
        public readonly string ColumnName;
        public readonly int Ordinal;
        public readonly int Width;
        public readonly int MaxSize;

        public FieldDescriptor(string name, int ordinal, int width, int maxSize)
        {
            ColumnName = name;
            Ordinal = ordinal;
            Width = width;
            MaxSize = maxSize;
        }
        /// <summary>
        /// Shorthand for the common case, which sets width 16 and maximum size 2000.
        /// </summary>
        public FieldDescriptor(string name, int ordinal)
        {
            ColumnName = name;
            Ordinal = ordinal;
            Width = 16;
            MaxSize = 2000;
        }
    }
}
