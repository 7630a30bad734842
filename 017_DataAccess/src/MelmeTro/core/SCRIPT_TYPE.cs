namespace MelmeTro.core
{
    /// <summary>
    /// The kind of object a script defines: a stored procedure, a table or a view.
    /// </summary>
    public enum SCRIPT_TYPE {
        ST_STORED_PROCEDURE,
        ST_TABLE,
        ST_VIEW
    }; // END enum - SCRIPT_TYPE
}
