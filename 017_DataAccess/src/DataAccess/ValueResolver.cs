/*
 * Builds a string by running the FeedItemWriter objects in Entries as a chain: the first writer
 * computes a value from the context, and each later writer reworks the previous result through
 * FormatSingle. Primary and Secondary read path segments from the context for that first step.
 * Mode picks the Format2 route when 0 and the ResolveValue route otherwise. The static constructor
 * makes its registration call once, before the type is first used.
 */
using System;

namespace DataAccess
{
    internal sealed partial class ValueResolver
    {
        internal PathTokenizer Primary;

        internal PathTokenizer Secondary;

        internal int Mode = 0;

        /// <summary>
        /// Each element is cast to FeedItemWriter in Resolve, so any other element type throws
        /// InvalidCastException.
        /// </summary>
        internal MelmeTro.core.j2cs.JavaVector Entries = new MelmeTro.core.j2cs.JavaVector();

        static ValueResolver()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public string Resolve(FeedContext context, TreeNode node)
        {
            // With an empty Entries this decoded starting value is returned unchanged.
            string result = ResponseParser.DecodeStringAlternate(5, 333513047, 'I');

            for (int index = 0; index < Entries.Size(); index++)
            {
                FeedItemWriter writer = (FeedItemWriter)Entries.ElementAt(index);

                // Only index 0 reads the context; later writers receive the running result, so the
                // order of Entries decides the output.
                if (index != 0)
                {
                    result = writer.FormatSingle(context, result);
                    continue;
                }

                string path = Primary != null ? Primary.ReadSegment(context) : null;

                if (Mode == 0)
                {
                    object source = null;
                    int kind = 2;
                    bool isRoot = false;

                    if (Secondary != null)
                    {
                        // isRoot is set when Secondary's segment matches a decoded string, as
                        // StringMatcher3 judges it.
                        if (StringMatcher3.Matches<string, string>(Secondary.ReadSegment(context), ResponseParser.DecodeStringAlternate(5, 333518612, 'W'), 'ư', 'ǐ'))
                        {
                            isRoot = true;
                        }

                        // A missing entry, or one that is not a ConfigNode, raises QueryException
                        // naming the segment and carrying node.
                        source = context.TryGetEntry(Secondary.ReadSegment(context));
                        if (source as ConfigNode == null)
                        {
                            throw new QueryException(
                                TDS.Core.TDS_Token.DecodeCachedString(typeof(ConnectionSettings6), 5, 1094185342),
                                ConditionNormalizer2.ConcatOrReplace<string, string, string>(
                                    ReturnValueCommand.DecodeTableEntry(1079499567, 13, 2, 9L),
                                    Secondary.ReadSegment(context),
                                    MelmeTro.core.ConnectionOption.DecodeString(15, 1116037551, 5),
                                    'ʓ',
                                    761),
                                node);
                        }
                    }
                    else
                    {
                        isRoot = true;
                        // With no Secondary, the entry is taken with PopEntry rather than looked
                        // up by name.
                        source = context.PopEntry();

                        // A non-empty path whose first character is '@' switches to kind 4 and a
                        // different context entry.
                        if (path is string
                            && execmodel.ExistsExecutor.ParseOrLength<string>(path, '˰', '˄') > 0
                            && EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(path, 0, 'ɶ', 536) == '@')
                        {
                            kind = 4;
                            source = context.GetOrAddEntry(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.EAtom), 5, 1094188384));
                        }
                    }

                    if (kind == 4)
                    {
                        // The leading character is dropped, so "@x" is passed as "x"; the as cast
                        // passes null for a non-ConfigNode.
                        result = writer.Format2(context, source as ConfigNode, isRoot, MelmeTro.core.j2cs.Converter.GetSubstring(path, 1), kind);
                    }
                    else
                    {
                        // This direct cast throws InvalidCastException when source is not a
                        // ConfigNode.
                        result = writer.Format2(context, (ConfigNode)source, isRoot, path, kind);
                    }
                }
                else
                {
                    // Without Secondary, ResolveValue receives a null segment.
                    string segment = Secondary != null ? Secondary.ReadSegment(context) : null;
                    result = writer.ResolveValue(context, segment, path);
                }
            }

            return result;
        }
    }
}
