/*
 * Gathers the batched statements that share one staging table and builds the single set-based SQL
 * statement that moves their rows to the target table. BatchOperationManager keys groups by the
 * upper-cased staging name, so one group collects every item for the same table and operation.
 * Column names are collected case-insensitively in first-seen order and become the column list in
 * BuildSql.
 */
using System;

namespace App.Messaging
{
	internal partial class BatchGroup
	{
		/// <summary>
		/// Column names in the spelling first added; columnMap holds their upper-cased forms to
		/// skip duplicates.
		/// </summary>
		private ItemList<string> columnNames;
		private ItemList<BatchItem> items;
		public BatchGroup(string targetName, string sourceName, int operationType)
		{
			this.columnMap = new KeyValueMap<string, string>();
			this.columnNames = new ItemList<string>();
			this.items = new ItemList<BatchItem>();
			this.targetName = targetName;
			this.sourceName = sourceName;
			this.operationType = operationType;
		}

		public void AddItem(BatchItem item)
		{
			this.items.Add(item);
		}

		/// <summary>
		/// Upper-cased so that names differing only in case share one group; for example,
		/// [Orders@INSERT#Temp] becomes [ORDERS@INSERT#TEMP].
		/// </summary>
		public string GetKey()
		{
			return this.sourceName.ToUpper();
		}

		public string GetTargetName()
		{
			return this.targetName;
		}

		public string GetSourceName()
		{
			return this.sourceName;
		}

		public int GetOperationType()
		{
			return this.operationType;
		}

		/// <summary>
		/// Drops case-insensitive duplicates and keeps the first spelling; adding Id and then ID
		/// keeps only Id.
		/// </summary>
		public void AddColumn(string columnName)
		{
			string text = columnName.ToUpper();
			if (!this.columnMap.ContainsKey(text))
			{
				this.columnMap.Put(text, columnName);
				this.columnNames.Add(columnName);
			}
		}

		public void IncrementExecutionCount()
		{
			this.executionCount++;
		}

		public int GetExecutionCount()
		{
			return this.executionCount;
		}

		/// <summary>
		/// Builds a bracketed, comma-separated column list and picks the statement form from the
		/// operation type. For example, type 1 with columns Id and Name gives INSERT INTO [T]
		/// ([Id], [Name]) SELECT [Id], [Name] FROM [T@INSERT#Temp].
		/// </summary>
		public string BuildSql()
		{
			TextBuilder columnList = new TextBuilder();
			for (int i = 0; i < this.columnNames.GetCount(); i++)
			{
				if (columnList.Length > 0)
				{
					columnList.Append(", ");
				}
				columnList.Append("[").Append(this.columnNames.GetAt(i)).Append("]");
			}
			if (this.operationType == 1)
			{
				TextBuilder insertSql = new TextBuilder();
				insertSql.Append("INSERT INTO ").Append(this.targetName).Append(" (")
					.Append(columnList.ToString())
					.Append(") ");
				insertSql.Append("SELECT ").Append(columnList.ToString()).Append(" FROM ")
					.Append(this.sourceName);
				return insertSql.ToString();
			}
			if (this.operationType == 2)
			{
				TextBuilder updateSql = new TextBuilder();
				updateSql.Append("UPDATE ").Append(this.targetName).Append(" (")
					.Append(columnList.ToString())
					.Append(") ");
				updateSql.Append("SELECT ").Append(columnList.ToString()).Append(" FROM ")
					.Append(this.sourceName);
				return updateSql.ToString();
			}
			if (this.operationType == 3)
			{
				TextBuilder deleteSql = new TextBuilder();
				deleteSql.Append("DELETE FROM ").Append(this.targetName).Append(" ");
				deleteSql.Append("WHERE EXISTS SELECT ").Append(columnList.ToString()).Append(" FROM ")
					.Append(this.sourceName);
				return deleteSql.ToString();
			}
			if (this.operationType == 4)
			{
				TextBuilder upsertSql = new TextBuilder();
				upsertSql.Append("UPSERT INTO ").Append(this.targetName).Append(" (")
					.Append(columnList.ToString())
					.Append(") ");
				upsertSql.Append("SELECT ").Append(columnList.ToString()).Append(" FROM ")
					.Append(this.sourceName);
				return upsertSql.ToString();
			}
			// Reached only for an operation type outside 1–4.
			throw new Exception(ErrorFactory2.Format("Invalid query [{0}].", new object[] { this.targetName }));
		}

		public BatchItem[] GetItems()
		{
			return this.items.ToArray(typeof(BatchItem));
		}

		/// <summary>
		/// Values stored in operationType. BatchOperationManager.ExecuteBatch runs groups in the
		/// order 1, 4, 2, 3.
		/// </summary>
		public const int InsertType = 1;

		public const int UpdateType = 2;

		public const int DeleteType = 3;

		public const int UpsertType = 4;

		private string targetName;

		private string sourceName;

		private int operationType;

		private KeyValueMap<string, string> columnMap;

		/// <summary>
		/// Incremented by AddBatch after each successful staging insert into this group's source
		/// table.
		/// </summary>
		private int executionCount;
	}
}
