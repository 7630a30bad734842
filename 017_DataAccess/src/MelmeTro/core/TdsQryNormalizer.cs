/*
 * Rewrites parsed queries so that formula columns with either of two fixed names receive the
 * connection ID given to the constructor as an extra string parameter.
 */
using EvdeFen.Sql;
using DataAccess;
namespace MelmeTro.core
{
    public class TdsQryNormalizer : SqlModifier
    {
        protected override SqlColumn Visit(SqlColumn element)
        {
            if (element is SqlFormulaColumn && Utilities.EqualIgnoreCase(ResponseParser.DecodeStringAlternate(3, 333554421, 'Ó'),
                element.GetColumnName()))
            {
                ((SqlFormulaColumn)element).GetParameters().Add(queryParam.Expression);//To house keep on connectionID
                // The first name returns without calling base.Visit, so it is not visited further;
                // the second name falls through to it.
                return element;
            }
            if (element is SqlFormulaColumn && Utilities.EqualIgnoreCase(ConnectionOption.DecodeString(12, 1116064326, 4), element.GetColumnName()))
            {
                ((SqlFormulaColumn)element).GetParameters().Add(queryParam.Expression);
            }
            SqlColumn returnSqlColumn = base.Visit(element);
            return returnSqlColumn;
        }
        /// <summary>
        /// A single expression instance, shared by every formula column this normalizer amends.
        /// </summary>
        private UrlParams.ExpressionHolder queryParam = new UrlParams.ExpressionHolder();
        //this fex func gives some extra information. e.g. which connection to forward the query to. 
        public TdsQryNormalizer(string connectionID)
        {
            this.queryParam.Expression = new SqlValueExpression(new SqlValue(SqlValueType.STRING, connectionID));
        }
    }
}
