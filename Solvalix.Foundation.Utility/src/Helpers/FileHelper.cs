using System;
using System.Linq;

namespace Solvalix.Foundation.Utility.Helpers
{
    /// <summary>
    /// Maps attachments to icon image names and formats byte counts for display.
    /// </summary>
    public class FileHelper
    {
        #region Static methods

        /// <summary>
        /// Returns a bare image file name, not a path. The content type is compared lowercased, and
        /// any type not listed falls back to the extension overload. A null content type throws.
        /// </summary>
        public static string GetFileAttachmentIconPath(string contentType, string fileExtension)
        {
            contentType = contentType.ToLower();
            string result;

            switch (contentType)
            {
                //text
                case "text/plain":
                    result = String.Format("file_text.png");
                    break;

                //word
                case "application/vnd.openxmlformats-officedocument.wordprocessingml.document":
                case "application/vnd.ms-word":
                case "application/msword":
                    result = String.Format("file_word.png");
                    break;

                //excel
                case "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet":
                case "application/vnd.ms-excel":
                    result = String.Format("file_excel.png");
                    break;

                //pdf
                case "application/pdf":
                    result = String.Format("file_pdf.png");
                    break;

                //zip
                case "application/zip":
                    result = String.Format("file_zip.png");
                    break;

                //html
                case "text/html":
                    result = String.Format("file_html.png");
                    break;

                //image
                case "image/jpeg":
                case "image/png":
                case "image/gif":
                case "image/bmp":
                case "image/tiff":
                case "image/tif":
                    result = String.Format("file_image.png");
                    break;

                // Powerpoint
                case "application/vnd.ms-powerpoint":
                case "application/vnd.openxmlformats-officedocument.presentationml.slideshow":
                case "application/vnd.openxmlformats-officedocument.presentationml.presentation":
                    result = String.Format("file_powerpoint.png");
                    break;

                //code
                case "application/xml":
                    result = String.Format("file_code.png");
                    break;

                default:
                    result = GetFileAttachmentIconPath(fileExtension);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns the correct image path based on the file type
        /// </summary>
        /// <param name="fileExtension"></param>
        /// <returns></returns>
        public static string GetFileAttachmentIconPath(string fileExtension)
        {
            string result;
            // The extension is matched case-sensitively and must include the dot. `.PDF` falls
            // through to file_text.png; GetFileExtension lowercases, so its output always matches.
            switch (fileExtension)
            {
                //text
                case ".txt":
                case ".log":
                case ".readme":
                    result = String.Format("file_text.png");
                    break;

                //Word
                case ".doc":
                case ".docx":
                case ".dot":
                    result = String.Format("file_word.png");
                    break;

                //Excel
                case ".xls":
                case ".xlsx":
                    result = String.Format("file_excel.png");
                    break;

                //pdf
                case ".pdf":
                    result = String.Format("file_pdf.png");
                    break;

                //compressed
                case ".zip":
                case ".rar":
                case ".gzip":
                case ".tar":
                case ".gz":
                    result = String.Format("file_zip.png");
                    break;

                //html
                case ".html":
                case ".htm":
                    result = String.Format("file_html.png");
                    break;

                //image
                case ".jpg":
                case ".jpeg":
                case ".png":
                case ".gif":
                case ".bmp":
                case ".tiff":
                case ".tif":
                    result = String.Format("file_image.png");
                    break;

                // Powerpoint
                case ".ppt":
                case ".pptx":
                    result = String.Format("file_powerpoint.png");
                    break;

                //code
                case ".xml":
                case ".aspx":
                case ".cs":
                case ".vb":
                case ".js":
                case ".css":
                case ".resx":
                    result = String.Format("file_code.png");
                    break;

                //exe
                case ".exe":
                case ".bin":
                case ".dll":
                case ".bat":
                    result = String.Format("file_exe.png");
                    break;

                // An unknown, empty or null extension gets the plain text icon.
                default:
                    result = String.Format("file_text.png");
                    break;
            }

            return result;
        }

        /// <summary>
        /// Gets the filename from a filename.extension
        /// E.g. C:\folder\sample.text ==> sample.text
        /// </summary>
        /// <param name="filenameIncludingPath">The filename.extension</param>
        /// <returns>The filename</returns>
        public static string GetFileName(string filenameIncludingPath)
        {
            if (String.IsNullOrEmpty(filenameIncludingPath))
            {
                return "";
            }

            // Only backslash separators are recognised, so `docs/a.txt` comes back unchanged. A
            // path ending in a backslash, such as `C:\folder\`, is also returned whole.
            int pos = filenameIncludingPath.LastIndexOf('\\');

            if (pos == -1 || (pos + 1) == filenameIncludingPath.Length)
            {
                return filenameIncludingPath;
            }
            else
            {
                return filenameIncludingPath.Substring(pos + 1);
            }
        }

        /// <summary>
        /// Gets the filename extension from a filename.extension
        /// E.g. C:\folder\sample.text ==> .text
        /// </summary>
        /// <param name="filename">The filename.extension</param>
        /// <returns>The extension including ".", e.g. .zip</returns>
        public static string GetFileExtension(string filename)
        {
            if (String.IsNullOrEmpty(filename))
            {
                return "";
            }

            // The last dot anywhere in the string is used, even one inside a folder name.
            // `archive.tar.gz` gives `.gz`, and `C:\my.dir\readme` gives `.dir\readme`. The result
            // is lowercased to match the extension switch.
            int posDot = filename.LastIndexOf('.');

            if (posDot == -1)
            {
                return "";
            }
            else
            {
                return filename.Substring(posDot).ToLower();
            }
        }

        /// <summary>
        /// Always rounds up to whole kilobytes, with culture group separators: 0 gives `0 KB`, 1
        /// gives `1 KB`, and 2,000,000 bytes gives 1953.125 rounded up to `1,954 KB`.
        /// </summary>
        public static string FileSizeToStringKb(long fileSize)
        {
            return String.Format("{0:n0} KB", Math.Ceiling(fileSize / 1024.0));
        }

        /// <summary>
        /// Formats the fileSize (in Bytes), to a nicer format 
        /// e.g. 4200 bytes == 4.10 KB
        /// </summary>
        /// <param name="fileSize"></param>
        /// <returns></returns>
        public static string FileSizeToString(long fileSize)
        {
            // Is it less than a KB...
            if (fileSize < 1024)
            {
                return String.Format("{0} bytes", fileSize);
            }

            double sizeLong = fileSize;

            // A unit is raised once the value reaches 1000, not 1024. So 1,024,000 bytes is 1000
            // KB, which becomes 1000 / 1024 = 0.9765 and shows as `0.97 MB`.
            sizeLong = sizeLong / 1024.0f;

            // KBs
            string nameOfSize = "KB";

            // Is it still over a KB...
            if(sizeLong >= 1000.0f)
            {
                // Convert to MB
                sizeLong = Math.Floor(sizeLong); // Seems there is a rounding bug in .net
                // The fractional part is floored away before dividing, so partial units never
                // carry into the next unit.
                sizeLong = sizeLong / 1024.0f;
                nameOfSize = "MB";
            }

            // Is it still over a MB... (Most likely not!)
            if (sizeLong >= 1000.0f)
            {
                // Convert to GB
                sizeLong = Math.Floor(sizeLong); // Seems there is a rounding bug in .net
                sizeLong = sizeLong / 1024.0f;
                nameOfSize = "GB";
            }

            // Is it still over a GB... (Most likely not!)
            if (sizeLong >= 1000.0f)
            {
                // Convert to TB
                sizeLong = Math.Floor(sizeLong); // Seems there is a rounding bug in .net
                sizeLong = sizeLong / 1024.0f;
                nameOfSize = "TB";
            }

            // Values are truncated, not rounded, to two, one or no decimals by magnitude. For
            // example, 4200 bytes is 4.1015 KB, which shows as `4.10 KB`, and 99.99 shows as
            // `99.9`. There is no unit above TB, so larger sizes print as a grouped TB count.
            if (sizeLong < 10)
            {
                sizeLong = (Math.Floor(sizeLong * 100)) / 100.0f; // Seems there is a rounding bug in .net
                return String.Format("{0:n2} {1}", sizeLong, nameOfSize);
            }
            else if (sizeLong < 100)
            {
                sizeLong = (Math.Floor(sizeLong * 10)) / 10.0f; // Seems there is a rounding bug in .net
                return String.Format("{0:n1} {1}", sizeLong, nameOfSize);
            }
            else
            {
                sizeLong = (Math.Floor(sizeLong * 1)) / 1.0f; // Seems there is a rounding bug in .net
                return String.Format("{0:n0} {1}", sizeLong, nameOfSize);
            }
        }

        #endregion
    }
}
