/*
 * Wraps a KeyList of segments, created empty with each instance.
 */
namespace App.Caching
{
    // 节点
    internal sealed class SegmentHolder
    {
        public KeyList Segments = new KeyList();
    }
}
