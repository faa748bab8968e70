using System.Text.RegularExpressions;

namespace CommonUtils
{
    public static class StringUtils
    {
        /// <summary>
        /// Turns a file name wildcard into a regular expression: '*' matches any run of
        /// characters and '?' one character. The result is not anchored, so it also finds the
        /// pattern inside a longer text.
        /// </summary>
        public static string WildCardToRegex(string pattern)
        {
            return Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".");
        }
    }
}
