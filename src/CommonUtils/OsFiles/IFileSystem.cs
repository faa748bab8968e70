using System.Collections.Generic;
using System.IO;

namespace CommonUtils.OsFiles
{
    public interface IFileSystem
    {
        /// <summary>
        /// The folder where the driver store publishes INF files as oemNN.inf.
        /// </summary>
        string PublishedINFsPath { get; }

        bool FileExists(string path);
        bool DirectoryExists(string path);
        IEnumerable<string> GetFilesFromDirectory(string folder, string pattern, SearchOption searchOption);
        string CalculateMD5(string path);
        string GetClassGuidFromINF(string infPath);
        string GetCatalogFileFromINF(string infPath);
    }
}
