// Type keys of the string decoders: these types appear only as typeof() arguments of the
// decoder calls in this part (the decoders ignore them). Declared empty. ChainedReader, ConnectionConfig4,
// DirListingRequest, ItemStreamReader, WaitHelper, CacheWarmer, ResultSetCacheRows, ReportWriter3, WriteCursor,
// ParseNode, SqlExpression3 and ValueStore2 are also the types of holder fields that only left-out files set or
// nothing sets (README), and so are ISessionHost, PathTokenizer and ReportNode (of the left-out script engine);
// WaitHelper and FileDecoder are also the types a stream check tests for (PageConnection, the left-out bzip2 engine's
// entry stream, too), BufferReader the type of ConnectionHandler2's Options,
// which nothing sets, NameValueStatement the type a statement's kind is told by. CryptoRandom is the key of two
// decoder calls outside the classes whose private random source it is. TokenTypes and QueryState are also the types
// of EncryptDataInfoSink's key and XML info fields, which only the left-out RowSetWriter uses; CommandBuilder the type of
// PageCache.PageInfo's Mode, which nothing sets; BaseCommand the type of IdeaAlgorithm.KeyHolder's key, which nothing sets.
// ConnectionState3 (the native security handle of the left-out SSPI classes) is also the type of
// DefaultEDSAEvents.SearchState's Context, which only the left-out EncryptorEventHandler keeps. UriParts is the type of
// QueryStatementBase.ConnectionOptions' Section, a holder only the left-out SessionHandler4 keeps.

namespace DataAccess
{
	internal class AddressSizeReader { }
	internal class AesCipher2
	{
		internal class CipherTransform { }
	}
	internal class AggregateOperator
	{
		internal class AverageAccumulator { }
		internal class CountBigAccumulator { }
		internal class FirstAccumulator { }
		internal class MedianAccumulator { }
		internal class MinAccumulator { }
		internal class SumAccumulator { }
	}
	internal class AggregatePushdownMocker { }
	internal class AliasResolver { }
	internal class AlternateDbFactory { }
	internal class ArchiveReader { }
	internal class ArgumentHolder { }
	internal class AssemblyMarker { }
	internal class AssemblyResolver
	{
		internal class ResultHandler { }
	}
	internal class AuthSettings { }
	internal class Base32Tea { }
	internal class BaseCommand { }
	internal class BasePushOptimizer { }
	internal class BatchProcessor { }
	internal class BatchStatement { }
	internal class BigEndianHasher { }
	internal class BinaryExpression2 { }
	internal class BitStream { }
	internal class BlockEncoder2 { }
	internal class BlockEncoder4 { }
	internal class BlockFormatter { }
	internal class BufferedFileStream { }
	internal class BufferedSink2 { }
	internal class BTreeCore
	{
		internal class CursorPosition { }
		internal class CursorState { }
		internal class ValueReader { }
	}
	internal class BufferedSocketBase { }
	internal class BufferedStream { }
	internal class BufferedTransport { }
	internal class BufferReader { }
	internal class BulkRowsManager
	{
		internal class RowBatch { }
	}
	internal class BulkWriter { }
	internal class BulkWriterBase2 { }
	internal class BundleExportTask { }
	internal class CachedPage { }
	internal class CacheResetStatement { }
	internal partial class CacheSession { }
	internal class CacheWarmer { }
	internal class CertificateHolder2
	{
		internal class CertificateEntry { }
	}
	internal class CertificateStoreHandler { }
	internal class ChaCha20Algorithm { }
	internal class ChainedCodec { }
	internal class ChainedDecoder { }
	internal partial class ChainedReader { }
	internal class ChannelHelper { }
	internal class ChannelSession { }
	internal class ChannelSetup { }
	internal class ChannelState2 { }
	internal class ChannelTokens { }
	internal class CloneTableHandler { }
	internal class ClusterChannel { }
	internal class CmsPropertyHolder { }
	internal class CodecHelpers { }
	internal class ColumnBinder
	{
		internal class Binding { }
		internal class ႷႨႣ { }
	}
	internal class ColumnInfoRowMapper { }
	internal class ColumnKey { }
	internal class ColumnMetadata { }
	internal class ColumnTypeDbFactory { }
	internal class ColumnTypeInfoFunction { }
	internal class ColumnWriter { }
	internal class CommandBase { }
	internal class CommandBuilder { }
	internal class CommandExecutor { }
	internal class CommandHeader { }
	internal class CommandRunner { }
	internal class CommandScriptRunner { }
	internal class CompactEncryptor { }
	internal class CompositeWriter3 { }
	internal class CompressingStream { }
	internal class CompositeFilter { }
	internal class CompositePageProvider { }
	// ConnectionBase is also the MIME part type of the left-out mail classes (MimeSession,
	// FilemailerEventsAdapter) and the type of a holder field nothing sets (yuirte.ConnectionState2).
	internal class ConnectionBase { }
	internal class ConnectionConfig4 { }
	internal class ConnectionPool2 { }
	internal class ConnectionProfile { }
	internal class ConnectionSession { }
	internal class ConnectionState3 { }
	internal class ConnectionSettings2 { }
	internal class ContainerWriter { }
	internal class ConversionFunctions { }
	internal class CryptoRandom { }
	internal class CsvUtilities { }
	internal class CursorSerializer { }
	// CursorSession is also the type the left-out Session casts a parameter to.
	internal class CursorSession { }
	internal class CustomerRecord { }
	internal class DaemonFactory { }
	internal class DaemonMetadataProvider { }
	internal class DataConfig { }
	internal class DataConnection { }
	internal class DataExporter { }
	internal partial class DataSession { }
	internal class DataSourceConnection { }
	internal class DateFunctions { }
	internal class DateTimeHolder { }
	internal class DecoderKey { }
	internal class DecompressingDataSink { }
	internal class DeepJoinPushdownOptimizer { }
	internal class DerHolder { }
	internal class DialectDbFactory { }
	internal class DialectDbFactory2 { }
	internal class DirListingItem { }
	internal class DirListingRequest { }
	internal class DispositionLine { }
	internal class DistinctValueSet { }
	internal partial class DsaKeyDecoder { }
	internal class EmptyResultStatement { }
	internal partial class EncoderFactory
	{
		internal class PairEncoder { }
	}
	internal class EncodingKeySource { }
	internal class EncryptedEnvelopeStream { }
	internal class EncryptingStream { }
	internal class EntryCache { }
	internal class EntryList { }
	internal class ErrorInfo { }
	internal class ErrorMessages2 { }
	internal class ErrorTable { }
	internal class EventForwarder { }
	internal class ExistsSubQuery { }
	internal class ExtendedDbFactory2 { }
	internal class FeedJsonWriter { }
	internal class FeedParser { }
	internal class FeedRenderer { }
	internal class FileDecoder { }
	internal class FileDialogHelper { }
	internal class FilemailerEventsAdapter { }
	internal class FileSink { }
	internal class FileWriter { }
	internal class FooterInfo { }
	internal class FormCloser { }
	internal class FormulaFunction { }
	internal class FormulaWindowFunction
	{
		internal class WindowFrame { }
	}
	internal class ForwardEntry { }
	internal class ForwardingWriter { }
	internal class FrameParser { }
	internal class FunctionResolver { }
	internal class GroupEntity { }
	internal class HandlerRegistry
	{
		internal class DatabaseHandler { }
		internal class LoggerHandler { }
		internal class MailHandler { }
		internal class MenuHandler { }
		internal class ProxyHandler { }
		internal class RouterHandler { }
		internal class ServerHandler { }
		internal class SocketHandler { }
		internal class TimerHandler { }
		internal class TokenHandler { }
	}
	internal class HandshakeSession2 { }
	internal class Hash384Algorithm { }
	internal class HeaderFilter { }
	internal class HeaderToken { }
	internal class HmacCalculator { }
	internal class HttpRequest { }
	internal class ICacheItem { }
	internal class IndexBlock { }
	internal class IndexSegment { }
	internal class InflateReader { }
	internal class InflateState { }
	internal class InflateStream { }
	internal class InnerStream
	{
		internal class Entry { }
		internal class Segment { }
	}
	internal class InnerStream2 { }
	internal class InputStream { }
	internal class IntFieldSerializer { }
	internal class IntParameterFormula { }
	internal class IntRecord { }
	internal interface ISessionHost { }
	internal class ItemMarker { }
	internal class ItemQueue { }
	internal class ItemStreamReader { }
	internal class JoinDesc { }
	internal class JsonBuilder { }
	internal class JsonParser { }
	internal class JsonStreamRow { }
	internal class KerberosClient { }
	internal class KeyScheduleEntry
	{
		internal class ႷႭႳ { }
	}
	internal class KeyTable { }
	internal class KeyTag { }
	// Also the marker interface TunnelSession declares; nothing calls through it.
	internal class KeyValueFilter { }
	internal interface KeywordMarker { }
	internal class KillStatement { }
	internal class ListItemWriter { }
	internal class LiteralExpression { }
	internal class LogServiceAdapter { }
	internal class LookupTableSet { }
	internal class MarkerType { }
	internal class MasterKeyEncryptor { }
	internal class Message2
	{
		internal class ႳႣႰ { }
	}
	internal class MessageBase2 { }
	internal class MessageBuilder3 { }
	internal class MessageHolder { }
	internal class MessageTable { }
	internal class MimeSession { }
	internal class MockingQueryRewriter { }
	internal class MirorelItemReader
	{
		internal class ColumnBinding { }
		internal class ReaderSnapshot { }
	}
	internal class ModuleLoader { }
	internal class ModuleLoader2 { }
	internal class MultiQueryPageProvider { }
	internal class MultiStageDecoder { }
	internal class MySqlDbFactory { }
	internal class NameValueStatement { }
	internal class NativeApi
	{
		internal class BindParameterDelegate { }
		internal class ConnectHandlerDelegate { }
		internal class DisposeHandleDelegate { }
		internal class FetchRowDelegate { }
		internal class InitializeModuleDelegate { }
		internal class OpenHandleDelegate { }
		internal class QueryInfoDelegate { }
		internal class ReadBufferDelegate { }
		internal class ReleaseModuleDelegate { }
		internal class SetValueDelegate { }
	}
	internal class NativeBridge { }
	internal class NativeEntry { }
	internal class NativeInvoker { }
	internal class NativeSqliteFactory
	{
		internal class ValueNormalizingModifier { }
	}
	internal class NativeStringRef { }
	internal class NntpConnection { }
	internal class NodeFactory
	{
		internal class PairConverter { }
	}
	internal class NodeVisitor { }
	internal class OpmlRssReader { }
	internal class PacketWriter2 { }
	internal class PageConnection { }
	internal class PagedStreamBuffer { }
	internal class PairEncoder { }
	internal class ParameterizedQueryModifier { }
	internal class ParameterSet { }
	internal class ParameterTypeMarker { }
	internal class ParentTelnetHandler { }
	internal class ParseNode { }
	internal class ParseToken { }
	internal class PartNode { }
	internal class PassThroughTransform { }
	internal class PathResolver { }
	internal class PathTokenizer { }
	internal class PatternFilter { }
	internal class PayloadBuffer { }
	internal partial class PayloadWriter { }
	internal class PlainPump { }
	internal class PlainReader { }
	internal class PooledHTTPS { }
	internal class PrimaryEncoder { }
	internal class ProcedureListQuery { }
	internal class ProbeTypeFour { }
	internal class ProgressRelay { }
	internal class ProtocolHelper { }
	internal class ProviderKindD { }
	internal class ProviderKindE { }
	internal class ProviderTypeFour { }
	internal class ProxyHelper { }
	internal class ProxySettings { }
	internal class PsClientEventAdapter { }
	internal class PseudoRandomGenerator { }
	internal class QueryBuilder { }
	internal class QueryCommand4 { }
	internal class QueryNode { }
	internal class QueryState { }
	internal class QueryTokenizer { }
	internal class RangeSet { }
	internal class ReadAdapter { }
	internal class ReadCursor { }
	internal class ReaderLoader { }
	internal class ReaderSession { }
	internal class RecordCursor { }
	internal class RecordEncoder { }
	internal class RecordWriter { }
	internal class ReportFormatter { }
	internal class ReportNode { }
	internal class ReportWriter3 { }
	internal class ResourceAnchor { }
	internal class ResourceHolder { }
	internal class ResourceLoader { }
	internal class ResourceLoader2 { }
	internal class ResourceMarker { }
	internal class ResponseBuilder { }
	internal class ResponseStream { }
	internal class ResultCursor2 { }
	internal class ResultRowProcessor { }
	internal class ResultSetCacheRows { }
	internal class ResultSetExporter { }
	internal class ResultSetExporter2 { }
	internal class ResultSetWrapper { }
	internal class ResultType { }
	internal class RsaPrivateKeyBlobDecoder { }
	internal class RsaPublicKeyDecoder { }
	internal class ScopeMarker { }
	internal partial class ScriptInvoker { }
	internal class SecondaryDbFactory { }
	internal class SecTrustResultType { }
	internal class SecureConnection { }
	internal class SecureRandom { }
	internal class SecureSession2 { }
	internal class SeekableCursor { }
	internal class SeekableStream { }
	internal class SegmentEncoder { }
	internal class ServerSession { }
	internal class ServerSettings { }
	internal class SessionChannel { }
	internal class SessionCommandHandler { }
	internal class SessionHandler4 { }
	// Also the owner type TunnelSession tests its owner against (and keeps in its decrypt context);
	// nothing implements it.
	internal class SessionHandler5 { }
	internal interface SessionOwner { }
	internal class SettingsSchemaMarker { }
	internal class SessionInfo2 { }
	internal class SettingsStore { }
	internal class SexecClient { }
	internal class SftpServerAdapter { }
	internal class ShellChannel2 { }
	internal class SidList { }
	internal class SignedKeyDecoder { }
	internal class SinkForwarder { }
	internal class SmimeCipherStream { }
	internal class SmimeProcessor { }
	internal class SmimeSession { }
	internal class SocketConnection2
	{
		internal class CallbackState { }
	}
	internal class SocketTransfer { }
	internal class SourceColumn { }
	internal class SpInfoRowMapper { }
	internal class Source { }
	internal class SpecializedWindowFunction { }
	internal class SQLBrokerRegistrySettingsBuilder { }
	internal class SimpleEntity { }
	internal class SocketSession2 { }
	internal class SqlCommandWriter { }
	internal class SqlDbFactory
	{
		internal class QueryModifier { }
	}
	internal class SqlExpression3 { }
	internal class StateHolder { }
	internal class SqlQueryOperation { }
	internal class StatusHolder { }
	internal class StreamCursor { }
	internal class StreamDecoder { }
	internal class StreamMarker { }
	internal class StringConverter { }
	internal class StringLookup { }
	internal class StringValueFormula { }
	internal class SubItemLocator { }
	internal class SubqueryPushOptimizer { }
	internal class Subsystem
	{
		internal class Descriptor { }
		internal class Entry { }
		internal class Handle { }
		internal class Strings { }
		internal class ႷႨႠ { }
		internal class ႷႨႭ { }
		internal class ႷႨႼ { }
		internal class ႷႭႨ { }
	}
	internal class SymmetricStream { }
	internal class SyncSession { }
	internal class SyslogSession { }
	internal class TableInfoMapper { }
	internal class TableNode { }
	internal class TaggedEntry { }
	internal class TaggedRange { }
	internal class TdsRecord { }
	internal class TeeStage { }
	internal class TempTableBulkWriter { }
	internal class TextLineFormatter { }
	internal class TextPager { }
	internal class TextRecord { }
	internal class TextTransformer { }
	internal class TftpTransfer { }
	internal class ThrottledStream { }
	internal class TimedLoader { }
	internal class TlsHandshakePump
	{
		internal class HandshakeState { }
	}
	internal class TlsPassthroughPump { }
	internal class TokenTable { }
	internal class TokenType { }
	internal class TokenType2 { }
	internal class TokenTypeA { }
	internal class TokenTypeB { }
	internal class TokenTypes { }
	internal class TransferChannel { }
	internal class TypeCheckFormula { }
	internal class TypeMarkerD { }
	internal class TypeMarkerFour { }
	internal class TypeMarkerThree { }
	internal class UnionValueType { }
	internal class UnsupportedSession { }
	internal class UriParts { }
	internal class UserListQuery { }
	internal class ValueKind { }
	internal class ValueSet { }
	internal class ValueStore { }
	internal class ValueStore2 { }
	internal class ValueTag { }
	internal class ValueWriter { }
	internal class WaitHelper { }
	internal class WebformEventHandler { }
	internal class WebUploadEventForwarder { }
	internal class WorkItem { }
	internal class WriterDecorator { }
	internal class WrappedResultSet { }
	internal class WriteCursor { }
	internal class XmlAggregateList { }
	internal class XmlEventHandler { }
	internal class XmlEventWriter { }
	internal class XmlParserAdapter { }
	internal class XmlParserBase { }
	internal class XmlRowCursor { }
	internal class XmlTreeCursor { }
	internal class XPathCursor { }
	internal class XxteaCipher { }
	internal class ႭႠႰႤ { }
	internal class ႭႠႳႼ { }
	internal class ႭႣႤႣ { }
	internal class ႭႣႤႥ { }
	internal class ႭႣႤႷ { }
	internal class ႭႣႷႼ { }
	internal class ႭႣႼႨ { }
	internal class ႭႰႨႷ { }
	internal class ႭႳႣႤ { }
	internal class ႭႳႨႨ { }
	internal class ႰႭႣ { }
	internal class ႷႣႰ { }
	internal class ႷႤႼႭ { }
	internal class ႷႥႠႣ { }
	internal class ႷႥႷႤ { }
	internal class ႷႨႤႨ { }
}
