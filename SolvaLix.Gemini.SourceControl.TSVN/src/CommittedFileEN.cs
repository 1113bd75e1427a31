/*
 * Holds one changed-file entry from a commit: the directory path, the bare file name, a change
 * description and the full path as the log printed it. All four values are set once through the
 * constructor and read back through plain properties.
 */
namespace SolvaLix.Gemini.SourceControl.TSVN
{
    /// <summary>
    /// the structure (c class) that holds information about
    /// a source control file that has been committed
    /// </summary>
    public class CommittedFileEN
    {
        private string filePath;

        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        private string fileName;

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        private string changeType;

        public string ChangeType
        {
            get { return changeType; }
            set { changeType = value; }
        }

        private string originalFileName;

        public string OriginalFilename
        {
            get { return originalFileName; }
            set { originalFileName = value; }
        }

        

        public CommittedFileEN(string path, string name, string changeType, string originalFilename)
        {
            FilePath = path;
            FileName = name;
            ChangeType = changeType;
            OriginalFilename = originalFilename;
        }

        /// <summary>
        /// Combines the full path and change type. For example, "/trunk/src/a.cs" and "Modified"
        /// give "/trunk/src/a.cs (Modified)". The post-commit handler uses this text for its traced
        /// list and its HTML file list.
        /// </summary>
        public string GetFormattedString
        {
            get
            {
                return string.Format("{0} ({1})", OriginalFilename, ChangeType);
            }

        }
    }
}
