/*
 * Maps a file's MIME type or extension to an icon path under /images/meta, checks whether a MIME
 * type is an accepted image format, downloads a Gravatar image for an email, and lists the icon
 * files installed under assets\images\meta. The MIME-type overload of GetFileAttachmentIconPath
 * handles the types it knows and passes anything else to the extension overload with an empty
 * prefix, then adds assetsUrl once. Every icon result is therefore assetsUrl followed by exactly
 * one icon path. The other methods are stateless and independent of one another.
 */
using Solvalix.Gemini.Infrastructure.Apps;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web.Mvc;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public class ImageHelper
    {
        /// <summary>
        /// returns a corresponding file type icon path
        /// </summary>
        /// <param name="assetsUrl">The asset URL.</param>
        /// <param name="contentType">Type of the content.</param>
        /// <param name="fileExtension">The file extension.</param>
        /// <returns></returns>
        public static string GetFileAttachmentIconPath(string assetsUrl, string contentType, string fileExtension)
        {
            string path = "";

            // Lowercasing lets "IMAGE/PNG" reach the image case; a null contentType throws here,
            // before any lookup, even when fileExtension alone would give an icon.
            contentType = contentType.ToLower();

            // Example: contentType "application/octet-stream" with extension ".dll" matches no
            // case, so the default asks the extension overload, which gives
            // /images/meta/file-exe.png; with assetsUrl "/assets" the result is
            // "/assets/images/meta/file-exe.png".
            switch (contentType)
            {
                case "text/plain":
                    path = "/images/meta/file-text.png";
                    break;

                case "application/vnd.openxmlformats-officedocument.wordprocessingml.document":
                case "application/vnd.ms-word":
                case "application/msword":
                    path = "/images/meta/file-word.png";
                    break;

                case "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet":
                case "application/vnd.ms-excel":
                    path = "/images/meta/file-excel.png";
                    break;

                case "application/pdf":
                    path = "/images/meta/file-pdf.png";
                    break;

                case "application/zip":
                    path = "/images/meta/file-zip.png";
                    break;

                case "text/html":
                    path = "/images/meta/file-html.png";
                    break;

                case "image/jpeg":
                case "image/pjpeg":
                case "image/x-png":
                case "image/png":
                case "image/gif":
                case "image/bmp":
                case "image/tiff":
                case "image/tif":
                    path = "/images/meta/file-image.png";
                    break;

                case "application/vnd.ms-powerpoint":
                case "application/vnd.openxmlformats-officedocument.presentationml.slideshow":
                case "application/vnd.openxmlformats-officedocument.presentationml.presentation":
                    path = "/images/meta/file-powerpoint.png";
                    break;

                case "application/xml":
                    path = "/images/meta/file-code.png";
                    break;

                default:
                    // The overload prefixes the URL it is given, so an empty one is passed here and
                    // assetsUrl is added once below.
                    path = GetFileAttachmentIconPath("", fileExtension);
                    break;
            }

            // assetsUrl is joined as is with no separator, and every path begins with a slash, so
            // a trailing slash on assetsUrl yields a double slash.
            return assetsUrl + path;
        }

        /// <summary>
        /// returns a corresponding file type icon path
        /// </summary>
        /// <param name="assetsUrl">The asset URL.</param>
        /// <param name="fileExtension">The file extension.</param>
        /// <returns></returns>
        public static string GetFileAttachmentIconPath(string assetsUrl, string fileExtension)
        {
            string path = "";

            // Matching is exact and case-sensitive and needs the leading dot: ".JPG" and "jpg"
            // match no case and get the text icon, and a null extension also falls to the default.
            switch (fileExtension)
            {
                case ".txt":
                case ".log":
                case ".readme":
                    path = "/images/meta/file-text.png";
                    break;

                case ".doc":
                case ".docx":
                case ".dot":
                    path = "/images/meta/file-word.png";
                    break;

                case ".xls":
                case ".xlsx":
                    path = "/images/meta/file-excel.png";
                    break;

                case ".pdf":
                    path = "/images/meta/file-pdf.png";
                    break;

                case ".zip":
                case ".rar":
                case ".gzip":
                case ".tar":
                case ".gz":
                    path = "/images/meta/file-zip.png";
                    break;

                case ".html":
                case ".htm":
                    path = "/images/meta/file-html.png";
                    break;

                case ".jpg":
                case ".jpeg":
                case ".png":
                case ".gif":
                case ".bmp":
                case ".tiff":
                case ".tif":
                    path = "/images/meta/file-image.png";
                    break;

                case ".ppt":
                case ".pptx":
                    path = "/images/meta/file-powerpoint.png";
                    break;

                case ".xml":
                case ".aspx":
                case ".cs":
                case ".vb":
                case ".js":
                case ".css":
                case ".resx":
                    path = "/images/meta/file-code.png";
                    break;

                case ".exe":
                case ".bin":
                case ".dll":
                case ".bat":
                    path = "/images/meta/file-exe.png";
                    break;

                // Any unknown extension, and so any input unknown to both overloads, ends with the
                // text icon; this method never returns an empty path.
                default:
                    path = "/images/meta/file-text.png";
                    break;
            }

            return assetsUrl + path;
        }

        /// <summary>
        /// validates the content type of the incoming file against a list of good image formats
        /// </summary>
        /// <param name="contentType">Type of the content.</param>
        /// <returns></returns>
        public static bool IsImageContentType(string contentType)
        {
            // Comparison is exact and case-sensitive, unlike the icon lookup: "IMAGE/PNG" returns
            // false, and the TIFF types that get the image icon above are not accepted here.
            switch (contentType)
            {
                case "image/jpeg":
                case "image/pjpeg":
                case "image/png":
                case "image/x-png":
                case "image/gif":
                case "image/bmp":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// returns the gravatar for the given email
        /// </summary>
        /// <param name="email">The email.</param>
        /// <param name="size">The size.</param>
        /// <returns></returns>
        public static byte[] GetGravatar(string email, int size = 32)
        {
            byte[] data = null;

            // Returns the downloaded image bytes, or null when the service answers 404 for this
            // address; any other failure propagates to the caller.
            using (WebClient client = new WebClient())
            {
                try
                {
                    // The hashed email goes in the path and size in the s parameter; ts takes the
                    // millisecond part of the current time, 0 to 999. Example: the default size
                    // requests s=32.
                    data = client.DownloadData(new Uri(string.Format("https://www.gravatar.com/avatar/{0}?s={1}&d=mm&ts={2}&d=404", BytesHelper.GetHash(email), size, DateTime.Now.Millisecond)));
                }
                catch (WebException ex)
                {
                    // A null Response means no HTTP answer arrived, so the error is rethrown; only
                    // a NotFound status is swallowed, which leaves data null.
                    if (ex.Response == null || ((HttpWebResponse)ex.Response).StatusCode != HttpStatusCode.NotFound)
                        throw;

                    //else not found, fallthrough
                }
            }

            return data;
        }

        /// <summary>
        /// Same scan as GetInstalledMetaImages with transformToWeb false: keys are backslash paths
        /// relative to the base directory, and values are the file name or subdirectory\name. Only
        /// the top level and one level of subdirectories are read.
        /// </summary>
        public static Dictionary<string, string> GetInstalledMetaImages1()
        {
            Dictionary<string, string> images = new Dictionary<string, string>();

            string path = "assets\\images\\meta";

            // The relative path is appended to BaseDirectory without a separator, so this relies
            // on BaseDirectory ending in one; a missing directory makes GetFiles throw.
            DirectoryInfo parentDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + path);

            FileInfo[] parentFiles = parentDir.GetFiles();

            foreach (FileInfo file in parentFiles)
            {
                images.Add(path + "\\" + file.Name, file.Name);
            }

            DirectoryInfo[] childDirs = parentDir.GetDirectories();

            foreach (DirectoryInfo childDir in childDirs)
            {
                FileInfo[] childFiles = childDir.GetFiles();

                foreach (FileInfo file in childFiles)
                {
                    images.Add(path + "\\" + childDir + "\\" + file.Name, childDir + "\\" + file.Name);
                }
            }

            return images;
        }

        /// <summary>
        /// Reads the files directly in assets\images\meta and in its immediate subdirectories, and
        /// no deeper. With transformToWeb true, keys use forward slashes and values are HTML img
        /// snippets rooted at fullUrl; otherwise the output matches GetInstalledMetaImages1.
        /// </summary>
        public static Dictionary<string, string> GetInstalledMetaImages(bool transformToWeb = true, string fullUrl = "")
        {
            Dictionary<string, string> images = new Dictionary<string, string>();

            string path = "assets\\images\\meta";

            DirectoryInfo parentDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + path);

            FileInfo[] parentFiles = parentDir.GetFiles();

            foreach (FileInfo file in parentFiles)
            {
                if (transformToWeb)
                {
                    // Example: file "a.png" with fullUrl "/app/" gives key
                    // "assets/images/meta/a.png" and value "<img
                    // src='/app/assets/images/meta/a.png' style='vertical-align: text-bottom'/>
                    // a.png"; fullUrl needs a trailing slash because it is joined directly to
                    // "assets".
                    images.Add(path.Replace("\\","/") + "/" + file.Name, String.Format("<img src='{1}assets/images/meta/{0}' style='vertical-align: text-bottom'/> {0}", file.Name, fullUrl));
                }
                else
                {
                    images.Add(path + "\\" + file.Name, file.Name);
                }
            }

            DirectoryInfo[] childDirs = parentDir.GetDirectories();

            foreach (DirectoryInfo childDir in childDirs)
            {
                FileInfo[] childFiles = childDir.GetFiles();

                foreach (FileInfo file in childFiles)
                {
                    if (transformToWeb)
                    {
                        // Dictionary.Add throws on a repeated key, and these keys include the
                        // subdirectory, so a file name found in two folders still gives two
                        // distinct keys.
                        images.Add(path.Replace("\\", "/") + "/" + childDir + "/" + file.Name, String.Format("<img src='{1}assets/images/meta/{0}' style='vertical-align: text-bottom'/> ", file.Name, fullUrl) + childDir + "/" + file.Name);
                    }
                    else
                    {
                        images.Add(path + "\\" + childDir + "\\" + file.Name, childDir + "\\" + file.Name);
                    }
                }
            }

            return images;
        }
    }
}
