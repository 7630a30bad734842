/*
 * Describes the ten columns of a table-metadata result and returns them as a ColumnCollection. The
 * column descriptors are built once into a static list shared by all instances, under a static
 * lock. Later calls reuse that list, but each call still wraps its array in a new
 * ColumnCollection.
 */
using EvdeFen.Sql;
using System;
using MelmeTro.core.j2cs;
namespace MelmeTro.core
{
	internal partial class MetadataQueryContext : ProxyIDataAccess, IQueryEvaluation
    {		
private ColumnCollection BuildColumnCollection()
		{
			ColumnCollection columnCollection = null;
			// The lock makes concurrent first calls wait, so no caller reads the shared list while
			// it is only partly filled.
			lock (MetadataQueryContext.syncRoot)
			{
				// The null test sits inside the lock, so only the first caller fills the list and
				// the descriptors are never added twice.
				if (MetadataQueryContext.columnInfos == null)
				{
					MetadataQueryContext.columnInfos = new JavaArrayList<ColumnInfo>();
					// The post-increments give the columns ordinals 0 to 9, in the order they are
					// added.
					int num = 0;
					// TableId is the only column whose first boolean argument is true, and its
					// numeric argument is Int32.MaxValue rather than Int16.MaxValue.
					MetadataQueryContext.columnInfos.Add(MetadataUtil.GetColumnDescriptor("TableId", typeof(string), typeof(string), true, Int32.MaxValue, num++, false, true, null, false, false, false, null, false));
					// Catalog and Schema are the only columns whose eleventh argument is true.
					MetadataQueryContext.columnInfos.Add(MetadataUtil.GetColumnDescriptor("Catalog", typeof(string), typeof(string), false, Int16.MaxValue, num++, false, true, null, false, true, false, null, false));
					MetadataQueryContext.columnInfos.Add(MetadataUtil.GetColumnDescriptor("Schema", typeof(string), typeof(string), false, Int16.MaxValue, num++, false, true, null, false, true, false, null, false));
					MetadataQueryContext.columnInfos.Add(MetadataUtil.GetColumnDescriptor("Name", typeof(string), typeof(string), false, Int16.MaxValue, num++, false, true, null, false, false, false, null, false));
					MetadataQueryContext.columnInfos.Add(MetadataUtil.GetColumnDescriptor("Kind", typeof(string), typeof(string), false, Int16.MaxValue, num++, false, true, null, false, false, false, null, false));
					MetadataQueryContext.columnInfos.Add(MetadataUtil.GetColumnDescriptor("Description", typeof(string), typeof(string), false, Int16.MaxValue, num++, false, true, null, false, false, false, null, false));
					// For bool, long and int columns the numeric argument equals the type's size
					// in bytes: 1, 8 and 4.
					MetadataQueryContext.columnInfos.Add(MetadataUtil.GetColumnDescriptor("IsUpdateable", typeof(bool), typeof(bool), false, 1, num++, false, true, null, false, false, false, null, false));
					MetadataQueryContext.columnInfos.Add(MetadataUtil.GetColumnDescriptor("Cost", typeof(long), typeof(long), false, 8, num++, false, true, null, false, false, false, null, false));
					MetadataQueryContext.columnInfos.Add(MetadataUtil.GetColumnDescriptor("Precedence", typeof(int), typeof(int), false, 4, num++, false, true, null, false, false, false, null, false));
					MetadataQueryContext.columnInfos.Add(MetadataUtil.GetColumnDescriptor("Createable", typeof(bool), typeof(bool), false, 1, num++, false, true, null, false, false, false, null, false));
				}
				// A new ColumnCollection is created on every call, including calls that skip
				// initialization.
				columnCollection = new ColumnCollection(MetadataQueryContext.columnInfos.ToArray(typeof(ColumnInfo)));
			}
			return columnCollection;
		}
    }
}
