/*
 * Adapts an inner result set and its source table to the TDS result interface. The constructor
 * reads the column metadata once, and GetColumns turns it lazily into TDS field descriptions
 * cached in the ColumnSet. MoveNext, GetValue and Close forward to the inner result set. Failures
 * from the inner result set or from the metadata conversion are rethrown as TDSProtocolException,
 * with code 20 for metadata, column and value errors and 0 for advancing and closing.
 */
namespace MelmeTro.core {
using System;
using System.Collections.Generic;
using System.Collections;
using System.Security;
using System.ServiceProcess;
using MelmeTro.core;
using MelmeTro.Formatters;
using TDS.Core;
using Microsoft.VisualBasic;
using EvdeFen.Sql;

  
/// <summary>
/// TDSGeneralResult.
/// </summary>
public class TDSGeneralResult : ITDSResult
{
  
    /// <summary>
    /// InnerResult.
    /// </summary>
    private EvdeFen.Sql.IResultSet resultSet;
    
    /// <summary>
    /// TableName.
    /// </summary>
    private EvdeFen.Sql.SqlTable sourceTable;
    
    /// <summary>
    /// Columns.
    /// </summary>
    private DataAccess.ReportWriter2.ColumnSet columnSet = new DataAccess.ReportWriter2.ColumnSet();
    
    /// <summary>
    /// TDSGeneralResult.
    /// </summary>
    public TDSGeneralResult(EvdeFen.Sql.SqlTable table, EvdeFen.Sql.IResultSet innerResult, long tdsVersion)
    {
        // The metadata must be an array of ColumnInfo; any other array type makes the cast throw,
        // which is reported with code 20. A null metadata array stays null, and GetColumns then
        // returns an empty array.
        sourceTable = table;
        resultSet = innerResult;
        try
        {
            Array metadata = resultSet.GetMetadata();
            columnSet.Columns = ((ColumnInfo[])(metadata));
        }
        catch (Exception ex)
        {
            throw new TDSProtocolException(20, DataAccess.ProtocolException.GetMessage(ex));
        }
        // The protocol version is kept in RowCount and later passed to TDSTypes.TypeCode2TDSType,
        // so the column types are chosen per version.
        columnSet.RowCount = tdsVersion;
    }//End-method
    
    /// <summary>
    /// MoveNext.
    /// </summary>
    public bool MoveNext()
    {
        bool hasNext;
        try
        {
            hasNext = resultSet.Next();
        }
        catch (Exception ex)
        {
            // Unlike GetColumns and Close, the wrapping exception here carries only the message
            // and not the original exception; GetValue behaves the same way.
            throw new TDSProtocolException(0, DataAccess.ProtocolException.GetMessage(ex));
        }
        return hasNext;
    }//End-method
    
    /// <summary>
    /// Gets value.
    /// </summary>
    /// <param name="index">The column index.</param>
    /// <returns>Value.</returns>
    public object GetValue(int index)
    {
        object value;
        try
        {
            value = resultSet.GetValue(index);
        }
        catch (Exception ex)
        {
            throw new TDSProtocolException(20, DataAccess.ProtocolException.GetMessage(ex));
        }
        return value;
    }//End-method
    
    /// <summary>
    /// Gets the table of the result, or a default one.
    /// </summary>
    public EvdeFen.Sql.SqlTable GetTableName()
    {
        object result;
        if (sourceTable == null)
        {
            // Without a source table, each call creates a new default SqlTable, so repeated calls
            // return distinct objects.
            result = new EvdeFen.Sql.SqlTable(DataAccess.ResponseParser.DecodeStringAlternate(1, 333513043, 'Æ'));
        }
        else
        {
            result = sourceTable;
        }
        return result as SqlTable;
    }//End-method
    
    /// <summary>
    /// Gets columns.
    /// </summary>
    /// <returns>TDSFieldInfo[].</returns>
    public TDSFieldInfo[] GetColumns()
    {
        // Fields is built on the first call and the same array is returned afterwards; a null
        // Fields means it has not been built yet.
        if (columnSet.Fields == null)
        {
            if (columnSet.Columns == null)
            {
                columnSet.Fields = new TDSFieldInfo[0];
            }
            else
            {
                columnSet.Fields = new TDSFieldInfo[columnSet.Columns.Length];
                for (int i = 0; i < columnSet.Columns.Length; i++)
                {
                    TDSFieldInfo field = new TDSFieldInfo();
                    ColumnInfo column = columnSet.Columns[i];
                    try
                    {
                        object columnName = column.GetColumnName();
                        // The alias is used when the name is not a string or FunctionBase.Exists
                        // rejects it. Otherwise the upper-cased alias is matched against the name,
                        // and only on a match is a fixed name used instead of the alias.
                        bool useAlias = !(columnName is string) || !DataAccess.FunctionBase.Exists((string)columnName);
                        if (useAlias)
                        {
                            field.ColumnName = column.GetColumnAlias();
                        }
                        else
                        {
                            IEnumerable<char> alias = InfoConsts.ToUpperText<string>(column.GetColumnAlias(), 39, '\u001E');
                            if (!DataAccess.StringMatcher3.Matches<string, string>(((object)alias) as string, (string)columnName, '\u000C', 'l'))
                            {
                                field.ColumnName = column.GetColumnAlias();
                            }
                            else
                            {
                                field.ColumnName = DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, '!');
                            }
                        }

                        int dataType = column.GetDataType();
                        int columnSize = column.GetColumnSize();
                        // The byte casts keep only the low 8 bits in an unchecked context, so a
                        // precision of 300 becomes 44.
                        byte precision = (byte)column.GetPrecision();
                        byte scale = (byte)column.GetScale();
                        bool isNullable;
                        // Key columns are reported as not nullable whatever GetIsNullable says,
                        // and this value also feeds the type conversion below.
                        if (column.GetIsKey())
                        {
                            isNullable = false;
                        }
                        else
                        {
                            isNullable = column.GetIsNullable();
                        }
                        // The TDS type depends on the type code, protocol version, size,
                        // precision, scale and nullability. A result that is not a TDS_TYPE_INFO
                        // makes the casts below throw, and the error is handled by the catch.
                        object typeInfo = TDS.Core.TDSTypes.TypeCode2TDSType(dataType, columnSet.RowCount, columnSize, precision, scale, isNullable);

                        field.TDSType = ((TDS_TYPE_INFO)typeInfo)._Type;
                        field.ColumnSize = ((int)(((TDS_TYPE_INFO)typeInfo).Length));
                        field.Scale = ((TDS_TYPE_INFO)typeInfo).Scale;
                        field.Precision = ((TDS_TYPE_INFO)typeInfo).Precision;
                        field.IsNullable = isNullable;
                        field.IsReadOnly = column.GetIsReadonly();
                        field.IsKey = column.GetIsKey();
                    }
                    catch (Exception ex)
                    {
                        // A failure on any column aborts the whole build; Fields is reset to null,
                        // so later calls rebuild it.
                        columnSet.Fields = null;
                        throw new TDSProtocolException(20, DataAccess.ProtocolException.GetMessage(ex), ex);
                    }
                    // A field is stored only after its whole column has converted, so a partly
                    // described column is never placed in the array.
                    columnSet.Fields[i] = field;
                }
            }
        }
        return columnSet.Fields;
    }//End-method
    
    /// <summary>
    /// Closes.
    /// </summary>
    public void Close()
    {
        
        object V_1;
        
        try{
        resultSet.Close();
        
        }catch(Exception ex){V_1 = ex;
        // Close uses Utilities.GetExceptionMessage rather than ProtocolException.GetMessage and
        // keeps the original exception as the inner exception.
        throw new TDSProtocolException(0, Utilities.GetExceptionMessage(((Exception)(V_1))), ((Exception)(V_1)));
        }
    }//End-method

    /// <summary>
    /// Registers the resource resolver before the type is first used, just as the mapping
    /// function's static constructor does.
    /// </summary>
    static TDSGeneralResult() { DataAccess.QueryNormalizer2.RegisterResourceResolver(); }

    /// <summary>
    /// Waits only when seed XOR key equals 101. For example, key 'a' (97) with seed 4 gives 101, so
    /// Monitor.Wait is called; it requires the caller to hold target's lock, and its result is
    /// returned. In every other case true is returned at once.
    /// </summary>
    internal static bool WaitOnLock<T0>(T0 target, char key, int seed)
    {
        if (((seed ^ key) - 101) == 0)
        {
            return System.Threading.Monitor.Wait(((object)(target)));
        }
        return true;
    }

  /// <summary>
  /// Holds a single MIRORELContext reference in a mutable field.
  /// </summary>
  internal sealed class SessionContext {
    
    internal MIRORELContext Context;
    
    internal SessionContext() : base() {
      
    }
  }
  
}
}
