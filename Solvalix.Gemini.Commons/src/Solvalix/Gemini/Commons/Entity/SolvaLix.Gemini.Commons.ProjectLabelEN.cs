/*
 * Carries one label as an integer ID and a name. The constructor starts them at 0 and an empty
 * string, and the setters store values unchanged.
 */
using System;
using System.Xml.Serialization;
using System.Web.Script.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	[XmlInclude(typeof(ProjectLabelEN))]
	[Serializable]
	public class ProjectLabelEN : BaseEN
	{
		private Int32 m_LabelId;
		private String m_LabelName;
		public ProjectLabelEN()
		{
			m_LabelId=0;
			m_LabelName = "";
		}
	 
		public Int32 LabelId
		{
			get { return m_LabelId; }
			set { m_LabelId = value; }
		}
 
		public String LabelName
		{
			get { return m_LabelName; }
			set { m_LabelName = value; }
		}
   }
}
