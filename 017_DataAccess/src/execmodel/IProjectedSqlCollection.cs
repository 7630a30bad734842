using MelmeTro.core.j2cs;

namespace execmodel
{
    /**
     * Java like interface provides methods for building a processed SQL object contained inside.
     */
    public interface IProjectedSqlCollection
    {
        /// <summary>
        /// Collects the SQL objects that are processed inside.
        /// </summary>
        void AddSqlElement(object sqlObject);
        /// <summary>
        /// Reports whether a non-pushable SQL element is present, for one object or for a list.
        /// </summary>
        bool ContainsNonPushableSqlElement(object sqlObject);
        bool ContainsNonPushableSqlElement(JavaArrayList<object> sqlObject);
    }
}
