namespace DataAccess
{
    partial class TdsSession2
    {
        /// <summary>
        /// ReportNode's state: the session name its node gives and the node.
        /// </summary>
        internal sealed class SessionInfo
        {
            internal string SessionName;

            internal TreeNode Connection;
        }
    }
}
