/*
 * Describes one image file carried in a backup: its kind, size, content type, path on disk and raw
 * bytes. ContentType goes through the BaseEN length helper with a 200 limit, and FileName is
 * worked out from FullPath on every read.
 */
using System;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
    [System.Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(BackupRestorePhysicalImagesEN))]
    public class BackupRestorePhysicalImagesEN : BaseEN
    {
        #region Private
        private static readonly int m_siContentTypeLength = 200;
        private static readonly int m_imageFileNameLength = 200;

        private GeminiConstant.BackupRestorePhysicalImagesType m_imageType;
        private int m_iContentLength;
        private string m_imageContentType;
        private string m_imageFileName;
        private string m_imageFullPath;
        private string m_imagePath;
        private byte[] m_imageData;
        #endregion
        public BackupRestorePhysicalImagesEN()
        {
            // Strings start empty so that FileName can call LastIndexOf on FullPath; FullPath must
            // stay non-null for that getter to work.
            m_imageContentType = string.Empty;
            m_imageFileName = string.Empty;
            m_imageFullPath = string.Empty;
            m_imagePath = string.Empty;
        }

        public GeminiConstant.BackupRestorePhysicalImagesType ImageType
        {
            get { return m_imageType; }
            set { m_imageType = value; }
        }

        public int ContentLength
        {
            get { return m_iContentLength; }
            set { m_iContentLength = value; }
        }

        public string ContentType
        {
            get { return m_imageContentType; }
            // Passes the value to GetStringWithMaxLength with the 200 limit before storing it.
            set { m_imageContentType = GetStringWithMaxLength(value, m_siContentTypeLength); }

        }

        public string FileName
        {
            get {
                // Takes the text after the last backslash, so C:\img\a.png gives a.png; with no
                // backslash, LastIndexOf returns -1 and the whole path is returned. Each read also
                // overwrites m_imageFileName.
                int lastPos = m_imageFullPath.LastIndexOf(@"\");
                m_imageFileName = m_imageFullPath.Substring(lastPos + 1);
                return m_imageFileName; }
        }

        /// <summary>
        /// Kept out of XML and JSON, so the serialized record carries ImagePath and FileData but
        /// not the full local path.
        /// </summary>
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string FullPath
        {
            get { return m_imageFullPath; }
            set { m_imageFullPath = value; }
        }

        public string ImagePath
        {
            get { return m_imagePath; }
            set { m_imagePath = value; }
        }

        public byte[] FileData
        {
            get { return m_imageData; }
            set { m_imageData = value; }
        }

    }
}
