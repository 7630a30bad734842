/*
 * ChunkReaderBase subclass passing an optional IChunkWriter straight to its base constructor.
 */
namespace App.Messaging { 
    internal class ReaderAdapter : ChunkReaderBase {

        public ReaderAdapter() : this((IChunkWriter)null) { }


        public ReaderAdapter(IChunkWriter cfg) : base(cfg) { }


    }

} 
