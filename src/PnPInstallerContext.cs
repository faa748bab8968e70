/*
 * Bundles the logging, file system, process, OS, PnP device and XML services that the PnPInstaller
 * constructor copies into its fields, so each one should be set before that constructor runs.
 */
using CommonUtils.OsDebugLog;
using CommonUtils.OsFiles;
using CommonUtils.OsFiles.XmlDocumentWrapper;
using CommonUtils.OsExecute;
using CommonUtils.OsSystem;


namespace PnPInstaller
{
    public class PnPInstallerContext : IPnPInstallerContext
    {
        public IFileSystem FileSystem { get; set; }

        public ILogger Logger { get; set; }

        public IOsExecute OsExecute { get; set; }

        public IOsSystem OsSystem { get; set; }

        public IPnPDevice PnPDevice { get; set; }

        public IXmlDocumentWrapperProvider XmlDocumentWrapperProvider { get; set; }
    }
}
