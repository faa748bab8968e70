/*
 * File-system access behind IFileSystem: existence checks, file listing, an MD5 of a file's
 * contents, and reading keys from an INF file's [Version] section. Directory checks and listing go
 * through the injected DirectoryInfoWrapper, while file checks, hashing and INF reading use
 * System.IO directly. The class GUID and catalog getters share one line-by-line INF reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace CommonUtils.OsFiles
{
    public class FileSystem : IFileSystem
    {
        private readonly DirectoryInfoWrapper m_directoryInfo;

        public FileSystem(DirectoryInfoWrapper directoryInfo)
        {
            m_directoryInfo = directoryInfo;
        }

        public string PublishedINFsPath
        {
            // Computed on each read; where the platform has no Windows folder, GetFolderPath gives
            // an empty string and this becomes the relative path "INF", resolved against the
            // current directory.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "INF"); }
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public bool DirectoryExists(string path)
        {
            return m_directoryInfo.Exists(path);
        }

        public IEnumerable<string> GetFilesFromDirectory(string folder, string pattern, SearchOption searchOption)
        {
            // A missing folder gives an empty list instead of the exception DirectoryInfo.GetFiles
            // throws.
            if (!m_directoryInfo.Exists(folder))
            {
                return new string[0];
            }
            return m_directoryInfo.GetFiles(folder, pattern, searchOption);
        }

        public string CalculateMD5(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
            {
                // Uppercase hex, two digits per byte, so the 16-byte hash always gives 32
                // characters.
                return Convert.ToHexString(md5.ComputeHash(stream));
            }
        }

        public string GetClassGuidFromINF(string infPath)
        {
            return GetVersionValueFromINF(infPath, "ClassGuid");
        }

        public string GetCatalogFileFromINF(string infPath)
        {
            return GetVersionValueFromINF(infPath, "CatalogFile");
        }

        /// <summary>
        /// Reads a key of the INF's [Version] section; section and key names ignore case, and a
        /// ';' comment and the spaces around the value are dropped. Empty when the key is absent.
        /// </summary>
        private string GetVersionValueFromINF(string infPath, string key)
        {
            // Each section header resets this, so keys of any other section are skipped.
            bool inVersion = false;
            foreach (var rawLine in File.ReadAllLines(infPath))
            {
                string line = rawLine;
                // For example "CatalogFile = a.cat ; signed" is cut to "CatalogFile = a.cat "
                // before trimming.
                int comment = line.IndexOf(';');
                if (comment >= 0)
                {
                    line = line.Substring(0, comment);
                }
                line = line.Trim();

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // Header names are trimmed, so "[ version ]" also matches.
                    inVersion = string.Equals(line.Substring(1, line.Length - 2).Trim(), "Version", StringComparison.OrdinalIgnoreCase);
                }
                else if (inVersion)
                {
                    int equals = line.IndexOf('=');
                    // equals > 0 skips lines with no '=' and lines whose key part is empty.
                    if (equals > 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        // The first match returns at once, so a repeated key keeps its first
                        // value; quotes around the value are not stripped.
                        return line.Substring(equals + 1).Trim();
                    }
                }
            }
            // Also reached when the file has no [Version] section.
            return string.Empty;
        }
    }
}
