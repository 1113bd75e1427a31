/*
 * Holds one default value for an issue field in a project. The field is an IssueAttribute enum
 * value, and the default is kept as a string whatever the field's type.
 */
using System;
using System.Xml.Serialization;
using SolvaLix.Gemini.Commons.Entity;

namespace SolvaLix.Gemini.Commons.Entity
{
    [Serializable()]
    [XmlInclude(typeof(ProjectDefaultValueEN))]
    public class ProjectDefaultValueEN : BaseEN
    {
        private int m_DefaultValueItemID;
        private int m_ProjectID;
        private GeminiConstant.IssueAttribute m_FieldID;
        private string m_DefaultValue;

        public ProjectDefaultValueEN()
        {
            m_DefaultValueItemID = 0;
            m_ProjectID = 0;
            // A new record points at IssueAttribute.IssueID until FieldID is set.
            m_FieldID = GeminiConstant.IssueAttribute.IssueID;
            m_DefaultValue = "";
        }

        #region Properties
        public int DefaultValueItemID
        {
            get { return m_DefaultValueItemID; }
            set { m_DefaultValueItemID = value; }
        }

        public int ProjectID
        {
            get { return m_ProjectID; }
            set { m_ProjectID = value; }
        }

        public GeminiConstant.IssueAttribute FieldID
        {
            get { return m_FieldID; }
            set { m_FieldID = value; }
        }

        public string DefaultValue
        {
            get { return m_DefaultValue; }
            // Unlike the other properties, input passes through GeminiHelper.ReplaceSpurious
            // before it is stored.
            set { m_DefaultValue = GeminiHelper.ReplaceSpurious(value); }
        }
        #endregion
    }
}
