using System;

namespace App.Messaging {
    internal sealed class PpmdDecoder : Inflater {
        protected internal const int StateInit = 0;
        protected internal const int StateModelReady = 1;
        protected internal const int StateDecoding = 2;

        protected internal const int MaxModelOrder = 16;
        protected internal const int MinModelOrder = 1;
        protected internal const int MaxAllocSize = 1 << 8;
        protected internal const int StateEnd = 14;
        private long memorySize;

        // Decoder stuff
        private PpmdModel model;

        public PpmdDecoder(long size) {
            memorySize = size;
        }

        /// <summary>
        /// The first 16 bits hold the model parameters. The low 4 bits hold the order minus 1, and
        /// the next 8 bits hold the allocation size minus 1. For example, 0x015 gives order 6 and
        /// allocation 2.
        /// </summary>
        protected internal override bool DecodeStep() {
            try {
                if (blockState == StateInit) {
                    // Read parameters
                    int parameters = bitReader.ReadBits(MaxModelOrder);
                    if (parameters == -1) {
                        throw new CodedException(130, "Out of input.");
                    }

                    int order = (parameters & 15) + 1;
                    int allocSize = ((parameters >> 4) & 255) + 1;

                    // Basic sanity checks
                    if (order < 2 || order > MaxModelOrder) {
                        throw new CodedException(101, "Bad model order.");
                    }
                    if (allocSize < 1 || allocSize > MaxAllocSize) {
                        throw new CodedException(101, "Bad allocation size.");
                    }

                    // Valid parameters, allocate memory
                    model = new PpmdModel(order, allocSize);
                    if (!model.w(memorySize - 2)) {
                        throw new CodedException(153, "Memory allocation for PPMd failed!");
                    }
                    blockState = StateModelReady;
                }

                switch (blockState) {
                    case StateModelReady:
                        // Result 1 marks the end of the data. Every other result waits for more
                        // input or for window space.
                        switch (model.d(bitReader, window)) {
                            case 2:
                                return false;
                            case 0:
                                return false;
                            case 1:
                                blockState = 7;
                                return true;
                            default:
                                return false;
                        }
                    // After the base stream ends, one last decode pass runs, and then the stream
                    // is reported as finished.
                    case StateEnd:
                        model.j(0);
                        model.d(bitReader, window);
                        blockState = 7;
                        return true;

                    case 7:
                        return false;

                    default:
                        throw new CodedException(199, "End of case statement!");
                }
            } catch (CodedException e) {
                if (e.GetCode() == 130) {
                    return false;
                }
                throw e;
            } catch (Exception) {
                throw new CodedException(101, "Error decoding compressed data.");
            }
        }

        public override void OnUnexpectedEnd() {
            blockState = StateEnd;
        }
    }
}
