using System;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	/// <summary>
	/// Use to transfer file and source control information between Gemini's front-end and back-end.
	/// </summary>
	[Serializable]
    [XmlInclude(typeof(SourceControlEN))]
    public class SourceControlEN : BaseEN
	{
        #region Variables
        
        private static readonly int m_siFileNameLength = 255;
        private static readonly int m_siFilePathLength = 255;
        private static readonly int m_siSourceControlRepositoryLength = 255;
        private int m_iFileID;
        private int m_iIssueID;
        private string m_strFileName;
        private string m_strFilePath;
        private string m_strSourceControlRepository;
        #endregion Variables
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SourceControlEN"/> class.
        /// </summary>
        public SourceControlEN()
        {
            m_strFileName = "";
            m_strFilePath = "";
            m_strSourceControlRepository = "";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SourceControlEN"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        public SourceControlEN(SourceControlEN source)
        {
            m_iFileID = source.m_iFileID;
            m_iIssueID = source.m_iIssueID;
            m_strFileName = source.m_strFileName;
            m_strFilePath = source.m_strFilePath;
            m_strSourceControlRepository = source.m_strSourceControlRepository;
            // m_esState comes from BaseEN and is copied along with the fields, so the copy keeps
            // the original's state.
            m_esState = source.m_esState;
        }
        #endregion Constructor
		#region Properties

        /// <summary>
        /// Gets or sets the file ID.
        /// </summary>
        /// <value>The file ID.</value>
		public Int32 FileID
		{
            get { return m_iFileID; }
            set { m_iFileID = value; }
		}

        /// <summary>
        /// Gets or sets the issue ID.
        /// </summary>
        /// <value>The issue ID.</value>
		public Int32 IssueID
		{
            get { return m_iIssueID; }
            set { m_iIssueID = value; }
		}

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
		public string FileName
		{
            get { return m_strFileName; }
            set
            {
                m_strFileName = GetStringWithMaxLength(value, m_siFileNameLength);
            }
		}

        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        /// <value>The file path.</value>
		public string FilePath
		{
            get { return m_strFilePath; }
            set
            {
                m_strFilePath = GetStringWithMaxLength(value, m_siFilePathLength);
            }
		}

        /// <summary>
        /// Plain concatenation with no separator added. The path must end with one, for example
        /// "src/" + "a.cs" gives "src/a.cs", but "src" gives "srca.cs".
        /// </summary>
        public string FullName
	    {
            get
            {
                return m_strFilePath + m_strFileName;
            }
	    }

        /// <summary>
        /// Gets or sets the source control repository.
        /// </summary>
        /// <value>The source control repository.</value>
		public string SourceControlRepository
		{
            get { return m_strSourceControlRepository; }
            set
            {
                m_strSourceControlRepository = GetStringWithMaxLength(value, m_siSourceControlRepositoryLength);
            }
		}
        #endregion Properties

        #region Overrides

        /// <summary>
        /// Two entries are equal when name, path and repository match. FileID and IssueID are
        /// ignored, so the same file linked under different issues compares equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            SourceControlEN df = obj as SourceControlEN;
            if (df == null)
            {
                return false;
            }

            if (m_strFileName != df.m_strFileName)
            {
                return false;
            }

            if (m_strFilePath != df.m_strFilePath)
            {
                return false;
            }

            if (m_strSourceControlRepository != df.m_strSourceControlRepository)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Combines the hashes of name, path and repository, the fields that Equals compares,
        /// so hashed collections treat equal entries as the same key.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + (m_strFileName == null ? 0 : m_strFileName.GetHashCode());
                hash = hash * 31 + (m_strFilePath == null ? 0 : m_strFilePath.GetHashCode());
                hash = hash * 31 + (m_strSourceControlRepository == null ? 0 : m_strSourceControlRepository.GetHashCode());
                return hash;
            }
        }

        #endregion
	}
}
