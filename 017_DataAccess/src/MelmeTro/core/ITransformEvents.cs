using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
    /** 
     * {@summary <p>
     * Provides the event model around which to implement whatever transformation. </p>}
     */
    public interface ITransformEvents {
        /// <summary>
        /// The schema transform is raised separately from the row transform.
        /// </summary>
        void FireTransformSchema(TransformEventArgs args);
        void FireTransformRows(TransformEventArgs args);
    }
}
