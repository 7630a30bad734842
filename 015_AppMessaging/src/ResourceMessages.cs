/*
 * Supplies the message templates used in log lines, and an IKeyComposer that maps each template to
 * the text used for the alternate language. Each template's own text doubles as its lookup key.
 * The constructor fills that map, mostly with the same text and in some cases with an added space
 * or different wording. Format hands the shared Instance, the template and its arguments to
 * Localizer.Translate.
 */
using App.Messaging;
using System;

namespace App.Messaging {
	internal class ResourceMessages : IKeyComposer  {
		/// <summary>
		/// Callers pass the literal template text rather than the constant, as RequestContext2 and
		/// SchemaDataAccessBase do, so the string must match a key character for character.
		/// </summary>
		public static String Format(String format, params System.Object[] args) {
			return Localizer.Translate(ResourceMessages.Instance, format, args);
		}

		/// <summary>
		/// Format passes whatever composer this field holds; it is created once when the type is
		/// first used.
		/// </summary>
		public static ResourceMessages Instance = new ResourceMessages();

		/// <summary>
		/// Placeholders {0}, {1} and so on are numbered in the order of the arguments a caller
		/// gives Format.
		/// </summary>
		public const String PageSuccessMessage = "Page successful: {0} results ({1} ms).";

		public const String SuccessResultsMessage = "Success: {0} results ({1} ms).";

		public const String SuccessTimeMessage = "Success: ({0} ms).";

		public const String NextPageMessage = "NextPage: [{0}].";

		public const String ExecutedQueryMessage = "Executed query: [{0}].";

		public const String ExecutingQueryMessage = "Executing query: [{0}].";

		public const String SchemaOnlyModeMessage = "Mode: [Schema Only].";

		public const String CacheRowsUpdatedMessage = "Cache: {0} rows inserted or updated.";

		public const String ConnectionOpenedMessage = "Opened {0} connection. Version: {1}.";

		public const String EditionMessage = "Edition: [{0}].";

		public const String ConnectionStringMessage = "Connection String: {0}";

		public const String ConnectionClosedMessage = "Closed {0} connection.";

		/// <summary>
		/// Several "Executed ..." templates end in a comma and others in a period; because the text
		/// is also the key, a caller's string has to keep that punctuation to find its entry.
		/// </summary>
		public const String ExecutedCatalogQueryMessage = "Executed catalog query,";

		public const String ExecutingCatalogQueryMessage = "Executing catalog query.";

		public const String ExecutedSchemaQueryMessage = "Executed schema query: [{0}],";

		public const String ExecutingSchemaQueryMessage = "Executing schema query: [{0}].";

		public const String ExecutedTableSchemaQueryMessage = "Executed table schema query: Table: [{0}],";

		public const String ExecutingTableSchemaQueryMessage = "Executing table schema query: [{0}].";

		public const String ExecutedViewSchemaQueryMessage = "Executed view schema query: [{0}],";

		public const String ExecutingViewSchemaQueryMessage = "Executing view schema query: [{0}].";

		public const String ExecutedColumnSchemaQueryMessage = "Executed column schema query: [{0}],";

		public const String ExecutingColumnSchemaQueryMessage = "Executing column schema query: [{0}].";

		public const String ExecutedProcedureSchemaQueryMessage = "Executed procedure schema query: [{0}],";

		/// <summary>
		/// This template has no entry in the constructor, so Compose hands it back unchanged in
		/// either language.
		/// </summary>
		public const String ExecutingProcedureSchemaQueryMessage = "Executing procedure schema query: [{0}],";

		public const String ExecutedProcedureParametersMessage = "Executed procedure parameters schema query: [{0}].";

		public const String ExecutingProcedureParametersMessage = "Executing procedure parameters schema query: [{0}],";

		public const String ExecutedIndexesSchemaMessage = "Executed indexes schema query: [{0}],";

		public const String ExecutingIndexesSchemaMessage = "Executing indexes schema query: [{0}].";

		public const String ExecutingCacheQueryMessage = "Executing cache query: [{0}]";

		public const String ExecutedCacheQueryMessage = "Executed cache query: [{0}]";

		/// <summary>
		/// Four placeholders: the statement, the deleted count, the inserted or updated count, and
		/// the elapsed milliseconds.
		/// </summary>
		public const String ExecutedQueryRowsDeletedMessage = "Executed query: [{0}].  Success: {1} rows deleted {2}  rows inserted/updated ({3} ms).";

		public const String ArgsMessage = "Args: [{0}].";

		public const String ErrorMessage = "Error: {0}";

		public const String CacheFailedMessage = "Cache failed: {0}";

		public const String WarningMessage = "Warning: {0}";

		public const String InvalidObjectNameMessage = "Invalid object name '{0}'.";

		public const String ColumnDatatypeMismatchMessage = "Column {0} datatype '{1}' does not match the datatype found in the cache.";

		public const String ColumnSizeMismatchMessage = "Column {0} size ({1}) does not match the column size found in the cache ({2}).";

		public const String ReplicateIgnoreDeletedWarningMessage = "Warning: ReplicateIgnoreDeletedErrors is set to true, an error occured in GETDELETED but was ignored.";

		public const String PacketParsingErrorMessage = "Packet parsing error";

		/// <summary>
		/// The connection-stage labels from here to LoginMessage carry no placeholders and are used
		/// as fixed text.
		/// </summary>
		public const String PreLoginMessage = "Connection: PreLogin";

		public const String TlsHelloMessage = "Connection: TLS Negotiation Hello";

		public const String TlsKeyExchangeMessage = "Connection: TLS Key Exchange";

		public const String ApplicationDataMessage = "Connection: Application Data";

		public const String LoginMessage = "Connection: Login";

		public const String SqlBatchMessage = "SQL Batch: {0}";

		public const String SystemQueryMessage = "System Query: {0}";

		public const String RpcBatchMessage = "RPCBatch: {0}";

		public const String ParameterMessage = "Parameter: {0}";

		public const String ParameterTypedMessage = "Parameter: {0} - {1}";

		public const String SmpRequestRawMessage = "SMP Request Raw: ";

		public const String SmpRequestMessage = "SMP Request: {0}";

		public const String TdsRequestRawFragmentMessage = "TDS Request Raw(Fragment):";

		public const String TdsRequestRawMessage = "TDS Request Raw:";

		public const String TdsRequestMessage = "TDS Request: {0}";

		public const String SynSmpMissedMessage = "The SYN SMP packet is missed";

		/// <summary>
		/// The two schema-read failures, RetryRequestMessage and InvalidColumnValueMessage have no
		/// entry in the constructor and are returned as passed.
		/// </summary>
		public const String ReadTableSchemaFailedMessage = "Failed to read schema for table: [{0}]. Details: {1}";

		public const String ReadSourceColumnSchemaFailedMessage = "Failed to read schema for table: [{0}]. Source column: [{1}]. Details: {2}";

		public const String RetryRequestMessage = "Retrying the request attempt number [{0}] after finding error: {1}";

		public const String InvalidColumnValueMessage = "The value [{0}] for column [{1}] is not suitable for type: [{2}].";

		public const String ParameterColumnMessage = "[Parameter Column:{0}, DataType:{1}, Value:{2}]";

		public const String PreparedParametersMessage = "Batch Processor: Prepared Parameters: {0}.";

		public const String PreparingStatementMessage = "Batch Processor: Preparing statement: [{0}].";

		/// <summary>
		/// A single space, with no entry in the map.
		/// </summary>
		public const String WhitespaceMessage = " ";

		public const String LastModifiedMessage = "Get last modified datetime from '{0}' cache table.";

		public const String CacheTableLockedMessage = "The [{0}] cache table is locked.";

		/// <summary>
		/// Maps each template text to its alternate-language text; only the constructor adds
		/// entries, and Compose only reads them.
		/// </summary>
		KeyValueMap<String, String> translations;

		protected internal ResourceMessages () : base(){
			// Most entries map a key to itself, so Compose returns the same text.
			// ConnectionClosedMessage, ExecutingProcedureSchemaQueryMessage, the two schema-read
			// failures, RetryRequestMessage, InvalidColumnValueMessage and WhitespaceMessage get
			// no entry at all.
			this.translations = new KeyValueMap<String, String>();
			this.translations.Add(ResourceMessages.PageSuccessMessage, ResourceMessages.PageSuccessMessage);
			this.translations.Add(ResourceMessages.SuccessResultsMessage, ResourceMessages.SuccessResultsMessage);
			this.translations.Add(ResourceMessages.SuccessTimeMessage, ResourceMessages.SuccessTimeMessage);
			// The alternate text differs only by a trailing space after the period.
			this.translations.Add(ResourceMessages.NextPageMessage, "NextPage: [{0}]. ");
			this.translations.Add(ResourceMessages.ExecutedQueryMessage, ResourceMessages.ExecutedQueryMessage);
			this.translations.Add(ResourceMessages.ExecutingQueryMessage, ResourceMessages.ExecutingQueryMessage);
			// The alternate text starts with a space, so this note is spaced off from whatever
			// text comes before it.
			this.translations.Add(ResourceMessages.SchemaOnlyModeMessage, " Mode: [Schema Only].");
			this.translations.Add(ResourceMessages.CacheRowsUpdatedMessage, ResourceMessages.CacheRowsUpdatedMessage);
			this.translations.Add(ResourceMessages.ConnectionOpenedMessage, ResourceMessages.ConnectionOpenedMessage);
			this.translations.Add(ResourceMessages.EditionMessage, ResourceMessages.EditionMessage);
			this.translations.Add(ResourceMessages.ConnectionStringMessage, ResourceMessages.ConnectionStringMessage);
			this.translations.Add(ResourceMessages.ExecutedCatalogQueryMessage, ResourceMessages.ExecutedCatalogQueryMessage);
			this.translations.Add(ResourceMessages.ExecutingCatalogQueryMessage, ResourceMessages.ExecutingCatalogQueryMessage);
			this.translations.Add(ResourceMessages.ExecutedSchemaQueryMessage, ResourceMessages.ExecutedSchemaQueryMessage);
			this.translations.Add(ResourceMessages.ExecutingSchemaQueryMessage, ResourceMessages.ExecutingSchemaQueryMessage);
			// The entries below that are given as literals differ from their keys only by a
			// trailing space, unless noted otherwise.
			this.translations.Add(ResourceMessages.ExecutedTableSchemaQueryMessage, "Executed table schema query: Table: [{0}], ");
			this.translations.Add(ResourceMessages.ExecutingTableSchemaQueryMessage, "Executing table schema query: [{0}]. ");
			this.translations.Add(ResourceMessages.ExecutedViewSchemaQueryMessage, ResourceMessages.ExecutedViewSchemaQueryMessage);
			this.translations.Add(ResourceMessages.ExecutingViewSchemaQueryMessage, ResourceMessages.ExecutingViewSchemaQueryMessage);
			this.translations.Add(ResourceMessages.ExecutedColumnSchemaQueryMessage, "Executed column schema query: [{0}], ");
			this.translations.Add(ResourceMessages.ExecutingColumnSchemaQueryMessage, "Executing column schema query: [{0}]. ");
			this.translations.Add(ResourceMessages.ExecutedProcedureSchemaQueryMessage, "Executed procedure schema query: [{0}], ");
			this.translations.Add(ResourceMessages.ExecutedProcedureParametersMessage, "Executed procedure parameters schema query: [{0}]. ");
			this.translations.Add(ResourceMessages.ExecutingProcedureParametersMessage, ResourceMessages.ExecutingProcedureParametersMessage);
			this.translations.Add(ResourceMessages.ExecutedIndexesSchemaMessage, ResourceMessages.ExecutedIndexesSchemaMessage);
			this.translations.Add(ResourceMessages.ExecutingIndexesSchemaMessage, ResourceMessages.ExecutingIndexesSchemaMessage);
			this.translations.Add(ResourceMessages.ExecutingCacheQueryMessage, "Executing cache query: [{0}] ");
			this.translations.Add(ResourceMessages.ExecutedCacheQueryMessage, "Executed cache query: [{0}] ");
			this.translations.Add(ResourceMessages.ExecutedQueryRowsDeletedMessage, ResourceMessages.ExecutedQueryRowsDeletedMessage);
			this.translations.Add(ResourceMessages.ArgsMessage, ResourceMessages.ArgsMessage);
			this.translations.Add(ResourceMessages.ErrorMessage, ResourceMessages.ErrorMessage);
			this.translations.Add(ResourceMessages.CacheFailedMessage, ResourceMessages.CacheFailedMessage);
			this.translations.Add(ResourceMessages.WarningMessage, ResourceMessages.WarningMessage);
			this.translations.Add(ResourceMessages.InvalidObjectNameMessage, ResourceMessages.InvalidObjectNameMessage);
			this.translations.Add(ResourceMessages.ColumnDatatypeMismatchMessage, ResourceMessages.ColumnDatatypeMismatchMessage);
			this.translations.Add(ResourceMessages.ColumnSizeMismatchMessage, ResourceMessages.ColumnSizeMismatchMessage);
			this.translations.Add(ResourceMessages.ReplicateIgnoreDeletedWarningMessage, ResourceMessages.ReplicateIgnoreDeletedWarningMessage);
			this.translations.Add(ResourceMessages.PacketParsingErrorMessage, ResourceMessages.PacketParsingErrorMessage);
			this.translations.Add(ResourceMessages.PreLoginMessage, ResourceMessages.PreLoginMessage);
			this.translations.Add(ResourceMessages.TlsHelloMessage, ResourceMessages.TlsHelloMessage);
			this.translations.Add(ResourceMessages.TlsKeyExchangeMessage, ResourceMessages.TlsKeyExchangeMessage);
			this.translations.Add(ResourceMessages.ApplicationDataMessage, ResourceMessages.ApplicationDataMessage);
			this.translations.Add(ResourceMessages.LoginMessage, ResourceMessages.LoginMessage);
			this.translations.Add(ResourceMessages.SqlBatchMessage, ResourceMessages.SqlBatchMessage);
			// The alternate text lowercases "query"; nothing else changes.
			this.translations.Add(ResourceMessages.SystemQueryMessage, "System query: {0}");
			this.translations.Add(ResourceMessages.RpcBatchMessage, ResourceMessages.RpcBatchMessage);
			this.translations.Add(ResourceMessages.ParameterMessage, ResourceMessages.ParameterMessage);
			this.translations.Add(ResourceMessages.ParameterTypedMessage, ResourceMessages.ParameterTypedMessage);
			this.translations.Add(ResourceMessages.SmpRequestRawMessage, ResourceMessages.SmpRequestRawMessage);
			this.translations.Add(ResourceMessages.SmpRequestMessage, ResourceMessages.SmpRequestMessage);
			// Both raw-request labels gain a space after the colon, while TdsRequestMessage and
			// SynSmpMissedMessage gain a trailing space.
			this.translations.Add(ResourceMessages.TdsRequestRawFragmentMessage, "TDS Request Raw(Fragment): ");
			this.translations.Add(ResourceMessages.TdsRequestRawMessage, "TDS Request Raw: ");
			this.translations.Add(ResourceMessages.TdsRequestMessage, "TDS Request: {0} ");
			this.translations.Add(ResourceMessages.SynSmpMissedMessage, "The SYN SMP packet is missed ");
			// This entry is reworded rather than respaced: "[Parameter Column:{0}, DataType:{1},
			// Value:{2}]" becomes "Param @{0}: DataType: {1}, Value: {2}.". The placeholders keep
			// their numbering, so the same three arguments fit both texts.
			this.translations.Add(ResourceMessages.ParameterColumnMessage, "Param @{0}: DataType: {1}, Value: {2}.");
			this.translations.Add(ResourceMessages.PreparedParametersMessage, ResourceMessages.PreparedParametersMessage);
			this.translations.Add(ResourceMessages.PreparingStatementMessage, ResourceMessages.PreparingStatementMessage);
			this.translations.Add(ResourceMessages.LastModifiedMessage, ResourceMessages.LastModifiedMessage);
			this.translations.Add(ResourceMessages.CacheTableLockedMessage, ResourceMessages.CacheTableLockedMessage);
		}

		/// <summary>
		/// The map is used only when kind equals the alternate language. For any other kind, or for
		/// a value with no entry, the value comes back as passed. kind must not be null, because
		/// Equals is called on it.
		/// </summary>
		public String Compose (String kind, String value) {
			String rc = value;
			if (kind.Equals(Localizer.AlternateLanguage)) {
				String tmp = this.translations.Get(value);
				if (null != tmp) rc = tmp;
			}
			return rc;
		}
	}
}
