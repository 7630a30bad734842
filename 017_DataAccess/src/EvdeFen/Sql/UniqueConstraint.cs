/*
 * Defines a unique table constraint that adds no behavior beyond its base TableConstraint.
 */
using System.Net.Sockets;
using System.Xml.Serialization;

namespace EvdeFen.Sql
{
    public class UniqueConstraint : TableConstraint
    {
        #region "Constructor"

        /// <summary>
        /// Hands the constraint type and column list unchanged to the base constructor.
        /// </summary>
        public UniqueConstraint(TableConstraintType cnType,  SqlCollection<SqlColumn> column_list):base(cnType, column_list)
        {
        }

        #endregion

    }
}
