/*
* This class was auto-generated and then modified to add properties
*
*/

using System;

namespace SolvaLix.Gemini.Commons.Entity
{
  /// <summary>
  /// Holds one document or folder entry of a project, including its raw bytes. The reported size
  /// comes from ContentLength, not from the length of DocumentData.
  /// </summary>
  [Serializable]
  [System.Xml.Serialization.XmlInclude(typeof(DocumentEN))]
  public class DocumentEN : BaseEN
  {
    #region Class constructors

    /// <summary>
    /// Nullable and text fields start empty so callers can read them without null checks;
    /// DocumentName is left null.
    /// </summary>
    public DocumentEN():base()
    {
      DocumentData = null;
      DocumentDescription = "";
      ContentType = "";
      ParentDocumentId = null;
    }

    #endregion

    #region Properties

    public int DocumentId { get; set; }

    public int? ParentDocumentId { get; set; }

    public int ProjectId { get; set; }

    public string DocumentName { get; set; }

    public string DocumentDescription { get; set; }

    public bool IsFolder { get; set; }

    public string ContentType { get; set; }

    public Byte[] DocumentData { get; set; }

    public int ContentLength { get; set; }

    /// <summary>
    /// Picks the largest binary unit the length reaches and formats it with up to two decimals. For
    /// example, 1536 gives "1.5 KB", 1024 gives "1 KB" and 512 gives "512 Bytes"; zero or negative
    /// lengths fall through to "0 Bytes".
    /// </summary>
    public string FileSize
    {
      get
      {
        if (ContentLength >= 1073741824)
        {
          var filesize = decimal.Divide(ContentLength, 1073741824);
          return string.Format("{0:##.##} GB",filesize);
        }
        else if (ContentLength >= 1048576)
        {
          var filesize = decimal.Divide(ContentLength, 1048576);
          return string.Format("{0:##.##} MB", filesize);
        }
        else if (ContentLength >= 1024)
        {
          var filesize = decimal.Divide(ContentLength, 1024);
          return string.Format("{0:##.##} KB", filesize);
        }
        else if (ContentLength > 0 & ContentLength < 1024)
        {
          decimal filesize = ContentLength;
          return string.Format("{0:##.##} Bytes", filesize);
        }

        return "0 Bytes";
      }
    }

    /// <summary>
    /// True exactly when ParentDocumentId has a value, whatever that value is.
    /// </summary>
    public bool IsChild
    {
      get
      {
        return ParentDocumentId != null ? true: false;
      }
    }

    #endregion
  }
}
