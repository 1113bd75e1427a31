using System;
using System.Web;

namespace Solvalix.Foundation.Utility.Helpers
{
    /// <summary>
    /// MIME types of uploaded and packaged files, guessed from their extension.
    /// </summary>
    public static class ContentHelper
    {
        /// <summary>
        /// The MIME type for a file extension (".png" or "png"); an unknown or empty extension
        /// gives "application/octet-stream".
        /// </summary>
        public static string GetFileContentType(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return "application/octet-stream";
            }

            return MimeMapping.GetMimeMapping("file." + extension.TrimStart('.'));
        }

        public static bool IsImageContentType(string contentType)
        {
            return contentType != null && contentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsCssContentType(string contentType)
        {
            return string.Equals(contentType, "text/css", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsJavascriptContentType(string contentType)
        {
            return contentType != null && (contentType.EndsWith("/javascript", StringComparison.OrdinalIgnoreCase) || contentType.EndsWith("/x-javascript", StringComparison.OrdinalIgnoreCase));
        }
    }
}
