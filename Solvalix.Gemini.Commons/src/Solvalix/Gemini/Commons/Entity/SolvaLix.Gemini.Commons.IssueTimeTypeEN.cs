/*
 * Carries one time type as an integer ID with a name and a description. The empty constructor
 * leaves the ID at 0 and both strings null, unlike IssueSeverityEN, which starts its strings as
 * empty strings.
 */
using System;
using System.Xml.Serialization;
using System.Web.Script.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	[XmlInclude(typeof(IssueTimeTypeEN))]
	[Serializable]
	public class IssueTimeTypeEN : BaseEN
	{
		private Int32 m_timetypeid;
		private String m_timetypename;
		private String m_timetypedesc;

		public IssueTimeTypeEN()
		{
		}

		public Int32 TimeTypeID
		{
			get{return m_timetypeid;}
			set{m_timetypeid = value;}
		}

		public String TimeTypeName
		{
			get{return m_timetypename;}
			set{m_timetypename = value;}
		}

		public String TimeTypeDescription
		{
			get{return m_timetypedesc;}
			set{m_timetypedesc = value;}
		}
	}
}
