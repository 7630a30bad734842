/*
 * Rewrites bare column references in HAVING, GROUP BY and ORDER BY that name a select-list alias,
 * replacing each with a column built from the aliased select column. The constructor gathers the
 * aliased columns once, and Visit checks each visited column against them.
 */
using EvdeFen.Sql;
using DataAccess;

namespace MelmeTro.core
{
	public sealed class RemoveReferencedAlias : SqlModifier
	{			
		private SqlCollection<SqlColumn> _aliases;
		
		public RemoveReferencedAlias(SqlCollection<SqlColumn> select_list)
		{
			foreach( SqlColumn col in select_list ) {
				if(col.HasAlias()){
					// Stays null when no column has an alias, so Visit returns every element
					// unchanged.
					if(_aliases == null ) {
						_aliases = new SqlCollection<SqlColumn>();
					}
					_aliases.Add(col);
				}
			}
		}
		
		
		protected override SqlColumn Visit(SqlColumn element){
			if(_aliases == null){
				return element;
			}
			if(!_statuses.Empty() && _statuses.Peek().Clause != CLAUSE_TYPE.NONE){
				return element;
			}
			if(_clause != CLAUSE_TYPE.HAVING && _clause != CLAUSE_TYPE.GROUPBY && _clause != CLAUSE_TYPE.ORDERBY){
				return element;
			}
			if(!(element is SqlGeneralColumn)){
				return base.Visit(element);
			}
			if(element.GetTable() != null){
				return element;
			}
			SqlExpression expr = null;
			foreach(SqlColumn col in _aliases){
				// The comparison ignores case and the first match wins, so a column named total
				// picks up the first select column aliased Total.
				if( Utilities.EqualIgnoreCase(col.GetAlias(), element.GetColumnName())){
					expr = col as SqlColumn;						
					break;
				}
			}
			if( expr != null ){
				return (SqlColumn)new QueryColumnBuilder().WithExpression((SqlColumn)expr).Build();
			}
			return element;
		}

		internal static System.Reflection.Assembly LoadAssembly<T0>(T0 assemblyFile, int key1, char key2) where T0 : class
		{
			// An argument that is not a string fails this cast.
			return System.Reflection.Assembly.LoadFrom((string)(object)assemblyFile);
		}
	}
}
