/*
 * Holds one parsed pseudo-column entry: the column name, its table or '*', and the kind
 * ParsePseudoColumnOptions chose for it.
 */
namespace App.Messaging
{
    internal class PseudoColumnOption
    {
    	  public string PseudoColumnName;
    	  public string PseudoColumnTable;
    	  public JoinKind PseudoColumnKindValue;
    }
}
