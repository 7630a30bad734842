/*
 * Provides a result set with this provider's Columns and no rows, plus a helper that copies bytes
 * from a managed array into native memory.
 */
using System;

namespace DataAccess
{
  internal sealed class EmptyBufferedResultSet
    : ResultSetProvider
  {
    public EmptyBufferedResultSet(DataSourceRegistry cmd, EvdeFen.Sql.ColumnInfo[] cols)
      : base(cmd, cols)
    {
    }

    public override EvdeFen.Sql.IResultSet BuildResultSet()
    {
      return new
               MelmeTro.core.DaemonSysResultSet(
                 this.Columns,
                 new MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem>(),
                 MelmeTro.core.CoreTypeConverter.Default) as EvdeFen.Sql.IResultSet;
    }

    public override void CloseResources()
    {
    }

    static EmptyBufferedResultSet()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }

    /// <summary>
    /// Copies length bytes from src, starting at startIndex, to dest through Marshal.Copy;
    /// byteToCopy and element are not used. Out-of-range indexes make Marshal.Copy throw.
    /// </summary>
    internal static void CopyToNative(
      byte[]
        src,
      int
        startIndex,
      IntPtr
        dest,
      int
        length,
      int
        byteToCopy,
      int
        element)
    {
      System.Runtime.InteropServices.Marshal.Copy(src, startIndex, dest, length);
    }
  }
}
