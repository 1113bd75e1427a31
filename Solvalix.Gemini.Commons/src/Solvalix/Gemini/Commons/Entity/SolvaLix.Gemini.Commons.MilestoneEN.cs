/*
 * Carries one milestone of a version: the version ID, its own ID, a name, a description and a
 * date, each stored exactly as set. The empty constructor leaves the IDs at 0, the strings null
 * and the date at DateTime.MinValue.
 */
using System;
using System.Xml.Serialization;
using System.Web.Script.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	[XmlInclude(typeof(MilestoneEN))]
	[Serializable]
	public class MilestoneEN : BaseEN
	{
		private Int32 m_iVersionID;
		private Int32 m_iMilestoneID;
		private String m_strMilestoneName;
		private String m_strMilestoneDescription;
		private DateTime m_dtMilstoneDate;
		public MilestoneEN()
		{}
		public Int32 VersionID
		{
			get{ return m_iVersionID;}
			set{m_iVersionID=value;}
		}
		public Int32 MilestoneID
		{
			get{ return m_iMilestoneID;}
			set{m_iMilestoneID=value;}
		}
		public String MilestoneName
		{
			get{ return m_strMilestoneName;}
			set{m_strMilestoneName=value;}
		}
		public String MilestoneDescription
		{
			get{ return m_strMilestoneDescription;}
			set{m_strMilestoneDescription=value;}
		}
		public DateTime MilestoneDate
		{
			get{ return m_dtMilstoneDate;}
			set{m_dtMilstoneDate=value;}
		}
	}
}
