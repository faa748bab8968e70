using System;
using System.IO;

namespace UWDBootstrapper_Common.InstalledPackages
{
    public static class InstalledPackagesDefs
    {
        /// <summary>
        /// The Windows INF folder, where the driver store publishes INF files.
        /// </summary>
        public static readonly string WINDOWS_INFS_DIR = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "INF");
    }
}
