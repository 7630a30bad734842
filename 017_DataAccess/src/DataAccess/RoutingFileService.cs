using System;
using System.IO;

namespace DataAccess {
    internal sealed class RoutingFileService : IFileServiceExtended, MelmeTro.MIRORELFileService {
        private ConverterWalker.NodeHolder contextHolder = new ConverterWalker.NodeHolder();
        public RoutingFileService(FeedContext context) {
            this.contextHolder.Node = context;
        }
        public Stream Open(string path, string whereClause, bool orderBy) {
            return ((MelmeTro.MIRORELFileService)GetProvider(path)).Open(path, whereClause, orderBy);
        }

        public Stream OpenWrite(string path, string whereClause, bool orderBy) {
            return ((MelmeTro.MIRORELFileService)GetProvider(path)).OpenWrite(path, whereClause, orderBy);
        }

        public void Move(string from, string to) {
            ((MelmeTro.MIRORELFileService)GetProvider(from)).Move(from, to);
        }

        public void ExecuteFile(string path, string arg1, string arg2) {
            ((IFileServiceExtended)GetProvider(path)).ExecuteFile(path, arg1, arg2);
        }

        public void Delete(string path) {
            ((MelmeTro.MIRORELFileService)GetProvider(path)).Delete(path);
        }

        public void WriteFileText(string from, string to, string options) {
            IFileServiceExtended sourceProvider = (IFileServiceExtended)GetProvider(from);
            IFileServiceExtended targetProvider = (IFileServiceExtended)GetProvider(to);

            sourceProvider.WriteFileText(from, to, options);
        }

        public void CopyFile(string from, string to) {
            ((IFileServiceExtended)GetProvider(from)).CopyFile(from, to);
        }

        public void CreateDir(string path) {
            ((MelmeTro.MIRORELFileService)GetProvider(path)).CreateDir(path);
        }

        public void MoveFile(string from, string to) {
            ((IFileServiceExtended)GetProvider(from)).MoveFile(from, to);
        }

        public string GetFileName(string path) {
            return ((MelmeTro.MIRORELFileService)GetProvider(path)).GetFileName(path);
        }

        public long GetLastModified(string path) {
            return ((MelmeTro.MIRORELFileService)GetProvider(path)).GetLastModified(path);
        }

        private MelmeTro.MIRORELFileService GetProvider(string path) {
            Uri uri = null;

            if (!Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out uri) || !uri.IsAbsoluteUri || uri.IsFile) {
                return new RemoteFileService(contextHolder.Node);
            }
            if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) {
                return new HttpFileService3();
            }
            if (uri.Scheme == MelmeTro.Formatters.toitalic.DecodeString(991531088, 'B', 5)
                || uri.Scheme == ResponseParser.DecodeStringAlternate(6, 333533301, 'ü')) {
                return new HttpFileService();
            }
            if (uri.Scheme == StringResolver.DecodeString(9L, null, 994165516, 1)
                || uri.Scheme == MelmeTro.core.ConnectionOption.DecodeString(8, 1116040100, 1)) {
                return new HttpFileService2();
            }
            throw new NotSupportedException(MelmeTro.core.MIMEPart.DecodeString(null, 6, 'Y', 278984538));
        }

        public ObjectMetadata[] ListFiles(string path, string whereClause, string orderBy) {
            return ((IFileServiceExtended)GetProvider(path)).ListFiles(path, whereClause, orderBy);
        }

        public bool FileExists(string path, string name) {
            return ((IFileServiceExtended)GetProvider(path)).FileExists(path, name);
        }

        public string ReadFileText(string path, string name) {
            return ((IFileServiceExtended)GetProvider(path)).ReadFileText(path, name);
        }

        public string GetFileName2(string path) {
            return ((IFileServiceExtended)GetProvider(path)).GetFileName2(path);
        }
    }
}
