/*
 * Holds at most one pending callback for a CommandExecutor and replays it later. Each setter
 * stores its arguments and sets eventType (1 progress, 2 directory listing, 3 data, 4 end).
 * Execute then dispatches that kind of event to the owner and disposes the wait object. A newer
 * setter call overwrites any event that has not yet been executed.
 */
namespace DataAccess {
    internal sealed class DirListingRequest {
        private CommandExecutor owner;
        private object waitHandle;
        private int eventType;
        private int handle;
        private bool isDir;
        private long fileSize;
        private byte[] data;
        private ConcatFlattenNormalizer.FlattenState listing;

        /// <summary>
        /// The request starts idle (eventType 0) with an empty data buffer. The state argument
        /// becomes the object disposed at the end of each Execute.
        /// </summary>
        internal DirListingRequest(CommandExecutor parent, object state) {
            this.listing = new ConcatFlattenNormalizer.FlattenState();
            owner = null;
            waitHandle = null;
            eventType = 0;
            handle = 0;
            this.listing.prefix = ((string)(ResponseParser.DecodeStringAlternate(0, 333513042, '£')));
            this.listing.separator = ((string)(ResponseParser.DecodeStringAlternate(8, 333513050, 's')));
            isDir = false;
            this.listing.maxLength = 0;
            fileSize = 0;
            this.data = DataChannelBase.EmptyBytes;
            this.listing.suffix = ((string)(ResponseParser.DecodeStringAlternate(0, 333513042, '÷')));
            owner = parent as CommandExecutor;
            waitHandle = state;
        }

        internal void Execute() {
            int fireType = eventType;

            // eventType is cleared before dispatch, so IsIdle is already true during the callback.
            // An event set from inside the callback therefore survives instead of being wiped
            // afterwards.
            eventType = 0;

            switch (fireType) {
                case 1:
                    owner.OnProgress(handle);

                    break;
                case 2:
                    owner.RaiseDirectoryListing(this.listing.prefix, this.listing.separator, isDir, this.listing.maxLength, this.listing.suffix);

                    break;
                case 3:
                    owner.OnData(handle, fileSize, data);

                    break;
                case 4:
                    owner.OnEnd(handle);

                    break;
            }

            // This runs on every call, even when nothing was pending, so a second Execute disposes
            // waitHandle again.
            NetworkUtilities.DisposeObject(waitHandle);
        }

        internal bool IsIdle() {
            return eventType == 0;
        }

        internal void SetHandle(int State) {
            handle = State;
            eventType = 1;
        }

        /// <summary>
        /// These are the same listing fields the constructor seeded, so an executed listing replays
        /// exactly the five values passed in here.
        /// </summary>
        internal void LoadArguments(string dns, string str, bool flag, long val, string directoryListing) {
            this.listing.prefix = ((string)(dns));
            this.listing.separator = ((string)(str));
            isDir = flag;
            this.listing.maxLength = val;
            this.listing.suffix = ((string)(directoryListing));
            eventType = 2;
        }

        /// <summary>
        /// The byte array is stored by reference, not copied, so the caller's later changes to it
        /// are visible when Execute runs.
        /// </summary>
        internal void SetContinuation(int handle, long fileSize, byte[] fileData) {
            this.handle = handle;
            this.fileSize = fileSize;
            this.data = fileData;
            eventType = 3;
        }

        internal void MarkAborted(int handle) {
            this.handle = handle;
            eventType = 4;
        }

        static DirListingRequest() {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
