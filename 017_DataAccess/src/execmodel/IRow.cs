/*
 * Row of values that is also an IList, with id, version and instance numbers, head and tail
 * append, copying and joining.
 */
using System;
using System.Collections.Generic;
using MelmeTro.core.j2cs;

namespace execmodel
{
    public interface IRow : IList<IValue>
    {
        int Id();
        int Version();
        int InstanceId();
        IValue Get(int columnIndex);
        void Append(IValue value);
        void AppendHead(IValue value);
        IRow Copy();
        int JoinedHashCode();
        void Join(IRow row);
    }
}
