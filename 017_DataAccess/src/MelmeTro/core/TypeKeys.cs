// Type keys of the string decoders: these types appear only as typeof() arguments of the
// decoder calls in this part (the decoders ignore them). Declared empty. IBulkTransfer and IConnectionPoolEvents
// are also the types of holder fields that nothing sets (BatchTransferHelper, PoolEntryLoader), as is
// XmlFlattenNode (MIRORELInfoContext.ScanState, ProtocolSession4's ContextState), and BatchOperation and Option the
// element types of DefaultESNPPEvents.OperationBatch's and KeyedCodecBase.OptionSet's lists, which nothing uses.

namespace MelmeTro.core
{
	internal class Accumulator { }
	internal class AWSSignatureDateTime { }
	internal class BigDecimalImp { }
	internal class BaseHTTPReceiver { }
	internal class BatchOperation { }
	internal class BitReader2 { }
	internal class CacheStatement { }
	internal class CacheTableModifier { }
	internal class CallContext { }
	internal class CertificateGeneratorForm { }
	internal class ChannelHandler { }
	internal class ClusterDataContext { }
	internal class CommonErrorParser { }
	internal class ConnectionConfig3 { }
	internal class ConnectionPoolOptions { }
	internal class ConnectionStringParser2 { }
	internal class ConnPropCollection { }
	internal class ConstantModifier { }
	internal class CreateSchema { }
	internal class CreateSchemaBase { }
	internal class CriteriaValue { }
	internal class CrossApplyDataAccess
	{
		internal class ႠႨ { }
	}
	internal class DaemonConfigs { }
	internal class DataOAuthContext { }
	internal class datepart { }
	internal class DbFactory { }
	internal class DerbyDialect { }
	internal class DesKeyScheduler { }
	internal class DoneToken { }
	internal class EHttpRequest
	{
		internal class BodyBuffer { }
	}
	internal class EHttpRequest2
	{
		internal class ႭႭ { }
	}
	internal class EHttpRequestSink { }
	internal class EncodedMessage { }
	internal class ExprEval { }
	internal class EncryptedKeyDecoder { }
	internal class EncUtilities { }
	internal class ESysLog { }
	internal class EvdeFenConnectionLogEvent { }
	internal class Events
	{
		internal class ႭႠ { }
	}
	internal class ExtendedDateTime { }
	internal class FeedFormatterAdapter { }
	internal class FixedLengthParser { }
	internal class FlattenEntity
	{
		internal class ႷႤ { }
	}
	internal class FlattenSchemaBuilder { }
	internal class FlushStage { }
	internal class FuncAliasModifier { }
	internal class FunctionResolver { }
	internal class GeneralBatchOperationMgr { }
	internal class GeneralDialectProcessor { }
	internal class GeneralQueryEvaluation { }
	internal class HeaderBytesItem { }
	internal class highlightword { }
	internal class HttpOfflineTestWriter { }
	internal class HTTPReceiver { }
	internal class IBulkTransfer { }
	internal class IConnectionPoolEvents { }
	internal class ICriteriaValue { }
	internal class IDataConnectionEvents { }
	internal class IErrorParser { }
	internal class InputArgsBuilder { }
	internal class InternalWinAdminTaskExecutor { }
	internal class isbetween { }
	internal class JsonElement { }
	internal class JsonStream { }
	internal class JsonStreamCore { }
	internal class JsonStreamFlatten { }
	internal class JsonStreamIndexed { }
	internal class JsonWriter { }
	internal class JsonWriter2 { }
	internal class MemoryDbBatchOperationMgr
	{
		internal class ႥႠ { }
	}
	internal class MetaQueryStatement { }
	internal class MIMEDecodeResult { }
	internal class MIMEEncodeResult { }
	internal class MimeExportWriter { }
	internal class MIRORELCaller { }
	internal class MIRORELXmlNode { }
	internal class MIRORELXmlWriter { }
	internal class MySQLSysSchemaQueryEvaluation { }
	internal class MySqlIDialect { }
	internal class NextResultToken { }
	internal class Option { }
	internal class OrderBy { }
	internal class OutputNode { }
	internal class ParallelOpsPageProvider { }
	internal class prod { }
	internal class PropertyIterator { }
	internal class PublicKeyForm { }
	internal class ProviderFunctionsFilter { }
	internal class QueryStatus { }
	internal class RecordItem { }
	internal class RequestState { }
	internal class ResourceWrapper { }
	internal class ResultSetBuilder { }
	internal class ResultSetCacheRow { }
	internal class rjust { }
	internal class RowScanColumns { }
	internal class RowScanDataType { }
	internal class RsaPrivateKeyDecoder { }
	internal class SAXParser { }
	internal class SchemaCollection { }
	internal class SchemaRestrictions { }
	// Also the type MIRORELSysContext's GetScriptManager returns; its members (IsBuiltIn) are declared nowhere.
	internal class ScriptManager { }
	internal class space { }
	internal class SQLBrokerAppInfo { }
	internal class SQLBrokerCliConfig { }
	internal class SQLBrokerConfigBase { }
	internal class SqlInfoCollection { }
	internal class SQLStandardDialect { }
	internal class SqlTokenizerImpl { }
	internal class StateStore { }
	internal class StatusWriter { }
	internal class StringTableAnchor { }
	internal class TeaCipher3 { }
	internal class TypeAnchor1 { }
	internal class TypeAnchor2 { }
	internal class UidHelper { }
	internal class Updategrams { }
	internal class UpgSync { }
	internal class ValueBuilder { }
	internal class ViewCommandHandler { }
	internal class WinCharsetMap { }
	internal class WrapperResultSet
	{
		internal class ColumnIdentifier { }
	}
	internal class XmlFlattenNode { }
	internal class XmlFlattenNodeList { }
	internal class XmlStreamCore
	{
		internal class XMLElementStack { }
	}
	internal class XmlStreamFlatten { }
	internal class XmlUtilities { }
}
