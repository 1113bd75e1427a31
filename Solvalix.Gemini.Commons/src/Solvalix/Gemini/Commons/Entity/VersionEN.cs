/*
 * Represents a project version with a number, name, description, release and archive flags, an
 * order, dates and an optional parent. The string setters normalize their input: null becomes
 * empty, whitespace is trimmed and lengths are limited. Several read-only properties are derived
 * from the stored state.
 */
using System;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity {
	[Serializable()]
	[XmlInclude(typeof(VersionEN))]
	public class VersionEN: BaseEN {
		private int m_iProjID;
		private int m_iVerID;
		private string m_strVerNumber;
		private string m_strVerName;
		private string m_strVerDesc;
		private bool m_bVerReleased;
		private bool m_bVerArchived;
		private int m_iVerOrder;

		// Lengths
		private static readonly int m_siVerNumberLength = 100;
		private static readonly int m_siVerNameLength = 100;
		private static readonly int m_siVerDescLength = 255;

		public VersionEN() {
			m_strVerDesc = "";
			m_strVerName = "";
			m_strVerNumber = "";

            this.ParentVersionId = null;
		}
		
    /// <summary>
    /// Shares m_iVerID with VersionID, so setting either one changes both.
    /// </summary>
    public int RowID
    {
      get {return m_iVerID;}
      set {m_iVerID = value;}
    }

    public int ProjectID    
		{
			get { return m_iProjID; }
			set { m_iProjID = value; }
		}

		public int VersionID 
		{
			get { return m_iVerID; }
			set { m_iVerID = value; }
		}

		public string VersionNumber 
		{
			get { return m_strVerNumber; }
			// Trims both ends before applying the limit of 100, while VersionName trims only
			// trailing spaces.
			set { m_strVerNumber = value == null ? "" : GetStringWithMaxLength(value.Trim(), m_siVerNumberLength); }
		}

		public string VersionName 
		{
			get { return m_strVerName; }
			set { m_strVerName = value == null ? "" : GetStringWithMaxLength(value.TrimEnd(' '), m_siVerNameLength); }
		}

		public string VersionDesc 
		{
			get { return m_strVerDesc; }
			// Null becomes empty, then the trim and the 255 limit run before ReplaceSpurious sees
			// the text.
			set { m_strVerDesc = GeminiHelper.ReplaceSpurious(value == null ? "" : GetStringWithMaxLength(value.Trim(), m_siVerDescLength)); }
		}

		public bool VersionReleased 
		{
			get { return m_bVerReleased; }
			set { m_bVerReleased = value; }
		}

		public string VersionReleasedS 
		{
			get { return m_bVerReleased ? "Y" : "N"; }
			// Only the exact string "Y" sets true; "y", "N", null or anything else sets false.
			set { m_bVerReleased = value == "Y"; }
		}

		public bool VersionArchived 
		{
			get { return m_bVerArchived; }
			set { m_bVerArchived = value; }
		}

		public int VersionOrder 
		{
			get { return m_iVerOrder; }
			set { m_iVerOrder = value; }
		}

		public DateTime? StartDate { get; set; }
		
		public DateTime? ReleaseDate { get; set; }
		
		public int? ParentVersionId { get; set; }
		
		/// <summary>
		/// True whenever a parent id is set, including a parent id of 0.
		/// </summary>
		public bool IsChild
		{
			get { return this.ParentVersionId.HasValue; }
		}

		[XmlIgnore]
		[Newtonsoft.Json.JsonIgnoreAttribute]
		public int VersionLevel { get; set; }

		/// <summary>
		/// Requires both dates, so a version with only a start date reports false.
		/// </summary>
		public bool HasDates
		{
			get { return this.StartDate.HasValue && this.ReleaseDate.HasValue; }
		}
	}
}
