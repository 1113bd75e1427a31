/*
 * Holds one page of issues together with the paging figures that describe it, as get/set pairs
 * over private fields. No property checks or derives anything. StartPage, PageSize, TotalIssues,
 * StartIndex and EndIndex are stored exactly as assigned, so whoever fills the object must keep
 * them consistent with the Issues array.
 */
using System;
using System.Xml.Serialization;
using System.Web.Script.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
    public class PagedIssuesResultBag
    {
        /// <summary>
        /// Null until assigned, because no constructor creates an empty array.
        /// </summary>
        private IssueEN[] m_Issues;
        private Int32 m_StartPage;
        private Int32 m_PageSize;
        private Int32 m_TotalIssues;
        private Int32 m_StartIndex;
        private Int32 m_EndIndex;

        public IssueEN[] Issues
        {
            get { return m_Issues; }
            set { m_Issues = value; }
        }
	 
        public Int32 StartPage
        {
            get { return m_StartPage; }
            set { m_StartPage = value; }
        }

        public Int32 PageSize
        {
             get { return m_PageSize; }
            set { m_PageSize = value; }
        }
	 
        public Int32 TotalIssues
        {
            get { return m_TotalIssues; }
            set { m_TotalIssues = value; }
        }
 
        public Int32 StartIndex
        {
            get { return m_StartIndex; }
            set { m_StartIndex = value; }
        }
	 
        public Int32 EndIndex
        {
            get { return m_EndIndex; }
            set { m_EndIndex = value; }
        }
    }
}
