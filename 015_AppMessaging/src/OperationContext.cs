/*
 * Holds the inputs of one operation: a data access, SQL parser, command parameters, schema,
 * table-info map, catalog, transaction id and object-list text. The constructor stores each
 * argument, and each getter returns its stored value. No member of the class assigns the fields
 * afterwards, so a context keeps what it was built with.
 */
namespace App.Messaging
{
internal class OperationContext
{
    /// <summary>
    /// Constructor
    /// </summary>
    public OperationContext(EvdeFen.Sql.IDataAccess info, EvdeFen.Sql.SqlParser parser,
                                       EvdeFen.Sql.QueryParameterCollection commandParam,
                                       string schema, PropertyMap opTableInfo,
                                       string catalog, long transId, string objListInfo)
    {
      // No argument is checked, so a null passed in is stored and later returned as null.
      this.dataAccess        = info;
      this.parser            = parser;
      this.commandParameters = commandParam;
      this.schema            = schema;
      // Parameter and getter names differ: opTableInfo comes back from GetTableInfo, and
      // objListInfo from GetObjectListInfo.
      this.tableInfo         = opTableInfo;
      this.catalog           = catalog;
      this.transactionId     = transId;
      this.objectListInfo    = objListInfo;
    }

    /// <summary>
    /// Get AccessInfo
    /// </summary>
    public EvdeFen.Sql.IDataAccess GetDataAccess()
    {
      return dataAccess;
    }

    /// <summary>
    /// Get parser
    /// </summary>
    public EvdeFen.Sql.SqlParser GetParser()
    {
      return parser;
    }

    /// <summary>
    /// Get commandParam
    /// </summary>
    public EvdeFen.Sql.QueryParameterCollection GetCommandParameters()
    {
      return commandParameters;
    }

    /// <summary>
    /// Get schema
    /// </summary>
    public string GetSchema()
    {
      return schema;
    }

    /// <summary>
    /// Get op_table_info
    /// </summary>
    public PropertyMap GetTableInfo()
    {
      return tableInfo;
    }

    /// <summary>
    /// Get catalog
    /// </summary>
    public string GetCatalog()
    {
      return catalog;
    }

    /// <summary>
    /// Get transId
    /// </summary>
    public long GetTransactionId()
    {
      return transactionId;
    }

    /// <summary>
    /// Get obj_list_info
    /// </summary>
    public string GetObjectListInfo()
    {
      return objectListInfo;
    }

    /* Member */
    private EvdeFen.Sql.IDataAccess dataAccess;
    private EvdeFen.Sql.SqlParser parser;
    private EvdeFen.Sql.QueryParameterCollection commandParameters;
    private string schema;
    private PropertyMap tableInfo;
    private string catalog;
    private long transactionId;
    private string objectListInfo;
}
} /* namespace App.Messaging */
