/*
 * Bundles the services the installer works through (files, logger, process execution, OS, PnP
 * device, XML provider) as settable properties that Main fills with concrete implementations;
 * InstallAction gives each operation a numeric code.
 */
using CommonUtils.OsDebugLog;
using CommonUtils.OsExecute;
using CommonUtils.OsFiles;
using CommonUtils.OsFiles.XmlDocumentWrapper;
using CommonUtils.OsSystem;

namespace PnPInstaller
{
    public interface IPnPInstallerContext
    {
        IFileSystem FileSystem { get; set; }
        ILogger Logger { get; set; }
        IOsExecute OsExecute { get; set; }
        IOsSystem OsSystem { get; set; }
        IPnPDevice PnPDevice { get; set; }
        IXmlDocumentWrapperProvider XmlDocumentWrapperProvider { get; set; }
    }

    public enum InstallAction
    {
        UNKNOWN = -1,
        INSTALL = 0,
        UNINSTALL = 1,
        REPAIR = 3,
    }
}
