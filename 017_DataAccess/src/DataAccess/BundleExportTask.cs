namespace DataAccess
{
	internal sealed class BundleExportTask : ExportTaskBase
	{
		internal sealed class MimeEventSinks
		{
			internal MimeSession Context;

			internal nsoftware.IPWorks.IEMIMEEvents MimeEvents;

			internal MimeEventSinks()
			{
			}
		}

		internal sealed class MxEventSinks
		{
			internal ResponseParser Attributes;

			internal nsoftware.IPWorks.IEMXEvents MxEvents;

			internal MxEventSinks()
			{
			}
		}

		static BundleExportTask()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public BundleExportTask()
		{
		}

		public override ItemBase Execute()
		{
			// Column layout of the cursor comes from the shared catalog, not from the table, so
			// every cursor has the same shape whatever the table.
			object columnSet = ColumnCatalog2.BuildColumnSet(false);
			MelmeTro.core.j2cs.JavaVector columns = ItemExportTask.LoadColumns(this.Schema, this.TableName, this.DataSource);
			// Rows are the raw attribute records, unfiltered, unlike ItemExportTask.
			return new ResultSetCursor(this.Schema, columnSet as ColumnDefinition[], columns);
		}
	}
}
