using System.IO;
using System.Linq;

namespace CommonUtils.OsFiles
{
    public class DirectoryInfoWrapper
    {
        public bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// Full paths of the files whose names match the pattern, ignoring case as Windows does.
        /// </summary>
        public string[] GetFiles(string path, string pattern, SearchOption searchOption)
        {
            var options = new EnumerationOptions()
            {
                MatchCasing = MatchCasing.CaseInsensitive,
                RecurseSubdirectories = (searchOption == SearchOption.AllDirectories),
            };
            return new DirectoryInfo(path).GetFiles(pattern, options).Select(x => x.FullName).ToArray();
        }
    }
}
