/*
 * Sealed RecordBase subclass whose constructor passes its id and name to the base constructor.
 */
using Microsoft.ReportingServices.QueryDesigners;

namespace Aggregates
{
    sealed class NamedRecord:RecordBase
    {
        public NamedRecord(int id,string name):base(id,name)
        {
        }
    }
}
