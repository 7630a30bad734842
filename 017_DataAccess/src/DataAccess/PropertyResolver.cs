using System;
using System.Collections;
using System.Data.Common;
using DataAccess;
namespace DataAccess
{
	/// <summary>
	/// Exposes a fixed set of named settings over the node held in the context. Setting names are
	/// matched ignoring case; unknown names read back as null.
	/// </summary>
	internal sealed class PropertyResolver:RecordStore
	{
		public string Name2;
		public string Label;
		private ConverterWalker.NodeHolder holder;
		
		public PropertyResolver(FeedContext context)
		{
			holder = new ConverterWalker.NodeHolder();
			Name2 = ResponseParser.DecodeStringFromTable(8, 851956672, 'Q');
			holder.Node = null;
			Label = ResponseParser.DecodeStringAlternate(0, 333513042, 'Ñ');
			holder.Node = context;
			ConnectionString = ResponseParser.DecodeStringFromTable(2, 851951523, '#');
		}
		
		override
		public ConfigNode SelectNode(System.String name, bool create)
		{
			// Returns a fresh resolver on the same context with only the name replaced, so this
			// instance is never changed.
			PropertyResolver node = new PropertyResolver(holder.Node);
			node.Name2 = name;
			return node;
		}
		
		override
		public System.String GetValue(System.String name, bool create)
		{
			System.Object result = null;
			if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(name, StringResolver.DecodeString(7L, null, 994171543, 2)))
			{
				// When a provider exists and reports a non-empty string version, that version is
				// returned. Otherwise the Label set in the constructor is the fallback.
				IProviderContext provider = (IProviderContext) NullFactory.CreateNullValue();
				if (provider != null)
				{
					System.Object version = provider.GetVersion();
					if (version is string && execmodel.ExistsExecutor.ParseOrLength<string>((string) version, '͐', 'ͤ') > 0)
					{
						return (System.String) version;
					}
				}
				return Label;
			}
			if (SmpSessionTable.KeysEqual<string, string>(name, ReturnValueCommand.DecodeTableEntry(1079494061, 30, 0, 8L), 'l', '\u0002'))
			{
				PageNode page = (PageNode) holder.Node.ResultState.Scopes.Peek();
				// Session hosts return their folder path as it stands. Other pages get a
				// canonicalized path, trimmed against the root below.
				if (page is ISessionHost)
				{
					result = page.GetFolderPath();
				}
				else
				{
					System.String folder = (System.String) (System.Object) ConfigParser.ႠႷ(ConfigParser.CanonicalizeText(page.GetFolderPath()));
					IProviderContext provider = (IProviderContext) NullFactory.CreateNullValue();
					result = folder;
					// With no provider, the canonical folder is returned without any trimming.
					if (provider != null)
					{
						System.String root = (System.String) (System.Object) ConfigParser.ႠႷ(holder.Node.ResultState.RootPath);
						// The root must occur inside the folder and be strictly shorter than it.
						// Equal lengths leave the full folder unchanged, so an empty relative path
						// is never produced.
						if (IndexEncoder.IndexOfSequence<string, string>(folder, root, 496, 495) != -1 &&
							execmodel.ExistsExecutor.ParseOrLength<string>(root, '˾', 'ˊ') < execmodel.ExistsExecutor.ParseOrLength<string>(folder, '^', 'j'))
						{
							// Drops the first root-length characters and puts a prefix in front.
							// For example, a 10-character root and a 25-character folder keep the
							// last 15 characters.
							result = QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringFromTable(8, 851948330, '\u001F'), MelmeTro.core.j2cs.Converter.GetSubstring(folder, execmodel.ExistsExecutor.ParseOrLength<string>(root, '½', '\u0089')), 441, 431);
						}
					}
				}
				return (System.String) result;
			}
			if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(name, MelmeTro.Formatters.toitalic.Ⴃ(991538662, 'V', 1)))
			{
				// Output that is not a stream pipeline leaves the result null, not an error.
				if (holder.Node.OutputStream is StreamPipeline)
				{
					StreamPipeline pipeline = (StreamPipeline) (System.Object) holder.Node.OutputStream;
					result = ((RemoteFileStream) (System.Object) pipeline.GetRemoteStream()).GetPath();
				}
			}
			else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(name, ReturnValueCommand.DecodeTableEntry(1079496782, 25, 2, 11L)))
			{
				if (holder.Node.OutputStream is StreamPipeline)
				{
					StreamPipeline pipeline = (StreamPipeline) (System.Object) holder.Node.OutputStream;
					result = ((RemoteFileStream) (System.Object) pipeline.GetRemoteStream()).GetLabel();
				}
			}
			return (System.String) result;
		}
		
		override
		public void  SetValue (System.String name, System.String value)
		{
			if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(name, MelmeTro.Formatters.toitalic.Ⴃ(991538656, '\u001B', 7)))
			{
				if (holder.Node.OutputStream is StreamPipeline)
				{
					StreamPipeline pipeline = (StreamPipeline) (System.Object) holder.Node.OutputStream;
					RemoteFileStream stream = (System.Object) pipeline.GetRemoteStream() as RemoteFileStream;
					// One reserved value clears the path by storing null. Any other value is
					// stored as given.
					if (SmpSessionTable.KeysEqual<string, string>(value, MelmeTro.core.ConnectionOption.DecodeString(0, 1116016134, 0), '«', 'Å'))
					{
						stream.SetPath(null);
					}
					else
					{
						stream.SetPath(value);
					}
				}
				// Returns without an error even when the output is not a pipeline, so the write is
				// simply dropped.
				return;
			}
			if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(name, ReturnValueCommand.DecodeTableEntry(1079496782, 27, 2, 10L)))
			{
				if (holder.Node.OutputStream is StreamPipeline)
				{
					StreamPipeline pipeline = (StreamPipeline) (System.Object) holder.Node.OutputStream;
					RemoteFileStream stream = (System.Object) pipeline.GetRemoteStream() as RemoteFileStream;
					if (SmpSessionTable.KeysEqual<string, string>(value, MelmeTro.core.ConnectionOption.DecodeString(1, 1116016128, 6), '}', '\u0013'))
					{
						stream.SetLabel(null);
					}
					else
					{
						stream.SetLabel(value);
					}
				}
				return;
			}
			// Any name other than the two writable settings fails, and the message includes the
			// name.
			throw new MelmeTro.MIRORELException(ReturnValueCommand.DecodeTableEntry(1079471462, 19, 5, 5L), ResponseParser.DecodeStringFromTable(3, 851951549, 'Æ') + name + DaemonDataSourceFactory.ResolveName('\u001A', 4, 1485125283, typeof(MelmeTro.core.ConnPropCollection)));
		}
		
		override
		public MelmeTro.core.j2cs.JavaVector BuildValueList(System.String name, bool create)
		{
			// Lists the three setting names in a fixed order.
			MelmeTro.core.j2cs.JavaVector v = new MelmeTro.core.j2cs.JavaVector();
			
			System.String[] prps = new System.String[3];
			prps[0] = ReturnValueCommand.DecodeTableEntry(1079494057, 19, 4, 5L);
			prps[1] = MelmeTro.Formatters.toitalic.Ⴃ(991538656, '7', 7);
			prps[2] = ReturnValueCommand.DecodeTableEntry(1079496772, 0, 8, 10L);
			
			for (int i = 0; i < prps.Length; i++)
			{
				MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(v, prps[i], 76, 125);
			}
			
			return v;
		}
		
		static PropertyResolver()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
