using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    /// <summary>
    /// File names the site makes or shows, and the lists of files it offers from App_Data: the
    /// e-mail notification templates and the Excel report templates.
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// The extension with its dot, in lower case (".zip"); empty when the name has none.
        /// </summary>
        public static string GetFileExtension(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }

            return Path.GetExtension(fileName.Trim()).ToLowerInvariant();
        }

        /// <summary>
        /// The name after the last slash or backslash.
        /// </summary>
        public static string GetFileName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            return path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1);
        }

        /// <summary>
        /// The name with every character a file name cannot hold replaced by invalidReplacement and
        /// every space by spaceReplacement.
        /// </summary>
        public static string ToValidFileName(string name, string invalidReplacement, string spaceReplacement)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            StringBuilder result = new StringBuilder(name.Length);

            foreach (char c in name)
            {
                if (c == ' ')
                {
                    result.Append(spaceReplacement);
                }
                else if (invalid.Contains(c))
                {
                    result.Append(invalidReplacement);
                }
                else
                {
                    result.Append(c);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// The name cut to maxLength characters, the extension kept: only the part before it is
        /// shortened.
        /// </summary>
        public static string GetRestrictedLengthFileName(string fileName, int maxLength)
        {
            if (string.IsNullOrEmpty(fileName) || fileName.Length <= maxLength)
            {
                return fileName;
            }

            string extension = Path.GetExtension(fileName);

            if (extension.Length >= maxLength)
            {
                return fileName.Substring(0, maxLength);
            }

            return Path.GetFileNameWithoutExtension(fileName).Substring(0, maxLength - extension.Length) + extension;
        }

        /// <summary>
        /// The notification templates in App_Data/notifications (*.html), each as its name without
        /// the extension, twice: key and text.
        /// </summary>
        public static List<Pair<string, string>> GetEmailAlertTemplates()
        {
            return GetFiles("notifications", "*.html");
        }

        /// <summary>
        /// The Excel report templates in App_Data/reports (*.xls, *.xlsx, *.xlsm), each as its name
        /// without the extension, twice: key and text.
        /// </summary>
        public static List<Pair<string, string>> GetExcelReports()
        {
            return GetFiles("reports", "*.xls*");
        }

        private static List<Pair<string, string>> GetFiles(string folder, string pattern)
        {
            DirectoryInfo directory = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", folder));

            if (!directory.Exists)
            {
                return new List<Pair<string, string>>();
            }

            return directory.GetFiles(pattern)
                .Select(f => Path.GetFileNameWithoutExtension(f.Name))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                .Select(n => new Pair<string, string>(n, n))
                .ToList();
        }
    }
}
