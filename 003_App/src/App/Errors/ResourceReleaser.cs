namespace App.Errors {
    internal class ResourceReleaser : IReleasable {
        /// <summary>
        /// Closes the handle and clears the field, so calling Release again does nothing.
        /// </summary>
        public void Release() {
            if (Handle != null) {
                Handle.Close();
                Handle = null;
            }
        }

        public ConnectionHandle Handle=null;
    }
}
