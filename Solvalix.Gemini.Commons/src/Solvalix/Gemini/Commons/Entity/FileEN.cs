/*
 * Describes a file attached to an issue, and optionally to a comment on it, with its size, content
 * type, name and raw bytes. The FileName setter also derives ShortFileName, which has no setter of
 * its own, by dropping everything up to the last backslash. CommentID maps a stored 0 to null and
 * back. FileSize turns ContentLength into a readable string in 1024-based units.
 */
using System;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	[Serializable]
	[XmlInclude(typeof(FileEN))]
	public class FileEN : BaseEN
	{
		#region Constructors

		public FileEN()
		{
			m_strContentType = "";
			m_strFileName = "";
			m_strShortFileName = "";
		}
	
		#endregion

		#region Public members

		public int FileID
		{
			get													{ return m_iFileID; }
			set													{ m_iFileID = value; }
		}
				
		public int ProjectID
		{
			get													{ return m_iProjID; }
			set													{ m_iProjID = value; }
		}
				
		public int IssueID
		{
			get													{ return m_iIssueID; }
			set													{ m_iIssueID = value; }
		}
				
		/// <summary>
		/// 0 stands for no comment. Setting null stores 0, and setting 0 also reads back as null.
		/// </summary>
		public int? CommentID
		{
			get
			{
				if (m_iCommentID == 0)
					return null;
				else
					return m_iCommentID;
			}
			set
			{
				if (value != null)
				{
					m_iCommentID = (int)value;
				}
				else
				{
					m_iCommentID = 0;
				}
			}
		}


/// <summary>
/// Divides by 1024³, 1024² or 1024 to pick the largest unit the length reaches. The "##.##" format
/// rounds to two decimals and drops trailing zeros. For example, 1536 gives "1.5 KB", 2048000 gives
/// "1.95 MB" and 500 gives "500 Bytes", while 0 or a negative length gives "0 Bytes".
/// </summary>
public string FileSize
        {
            get
            {
                if (this.ContentLength >= 1073741824)
                {
                    var size = decimal.Divide(ContentLength, 1073741824);
                    return string.Format("{0:##.##} GB", size);
                }
                if (this.ContentLength >= 1048576)
                {
                    var size = decimal.Divide(ContentLength, 1048576);
                    return string.Format("{0:##.##} MB", size);
                }
                if (this.ContentLength >= 1024)
                {
                    var size = decimal.Divide(ContentLength, 1024);
                    return string.Format("{0:##.##} KB", size);
                }
                if (ContentLength > 0 && this.ContentLength < 1024)
                {
                    var size = (decimal) ContentLength;
                    return string.Format("{0:##.##} Bytes", size);
                }
                return "0 Bytes";
            }
        }

				
		public int ContentLength
		{
			get													{ return m_iContentLength; }
			set													{ m_iContentLength = value; }
		}
				
		public string ContentType
		{
			get													{ return m_strContentType; }
			set													{ m_strContentType = BaseEN.GetStringWithMaxLength(value, m_siContentTypeLength); }
		}
				
		public string FileName
		{
			get													{ return m_strFileName; }
			set													
			{
				m_strFileName = BaseEN.GetStringWithMaxLength(value, m_siFileNameLength);
				// ShortFileName is reset first, so a null value leaves it as "" instead of the
				// previous file's name.
				m_strShortFileName = "";
				if (value != null)
				{
					//Strip path from filename
					int iSlash = m_strFileName.LastIndexOf("\\");
					// The test is > 0, so a backslash only at the very start leaves the whole
					// name, slash included, as the short name. "C:\docs\a.txt" becomes "a.txt".
					if (iSlash > 0)
					{
						// The slash index is taken from the truncated name it is applied to.
						m_strShortFileName = m_strFileName.Substring(iSlash+1);
					}
					else
					{
						m_strShortFileName = m_strFileName;
					}
				}
			}
		}
				
		public string ShortFileName
		{
			get													{ return m_strShortFileName; }
		}
				
		public byte[] FileData
		{
			get													{ return m_abFileData; }
			set													{ m_abFileData = value; }
		}
				
		#endregion
	
		#region Private members

		private int		m_iFileID;
		private int		m_iProjID;
		private int		m_iIssueID;
		private int		m_iCommentID;
		private int		m_iContentLength;
		private string	m_strContentType;
		private string	m_strFileName;
		private string	m_strShortFileName;
		private byte[]	m_abFileData;

		private static	readonly int	m_siContentTypeLength = 200;
		private static	readonly int	m_siFileNameLength = 200;
		
		#endregion
	}
}
