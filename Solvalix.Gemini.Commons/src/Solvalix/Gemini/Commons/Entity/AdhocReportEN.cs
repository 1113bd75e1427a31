/*
 * Ad hoc report entity that extends the saved report with free-form grouping, list order and
 * project display settings. All of these are held as plain strings and are not checked.
 */
using System;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	[Serializable]
	[XmlInclude(typeof(AdhocReportEN))]
	public class AdhocReportEN : SavedReportEN
	{
		public AdhocReportEN()
		{

		}

		private string m_groupByFields;

		public string GroupBy
		{
			get { return m_groupByFields; }
			set { m_groupByFields = value; }
		}

		private string m_ListOrder;

		public string ListOrder
		{
			get { return m_ListOrder; }
			set { m_ListOrder = value; }
		}

        private string m_ShowProject;

        public string ShowProject
        {
            get { return m_ShowProject; }
            set { m_ShowProject = value; }
        }

		/// <summary>
		/// Hides the inherited ChartType with a separate auto-property. A value set through an
		/// AdhocReportEN reference is not seen when the object is read as a SavedReportEN, and the
		/// reverse also holds.
		/// </summary>
		new public int ChartType { get; set; }
	}
}
