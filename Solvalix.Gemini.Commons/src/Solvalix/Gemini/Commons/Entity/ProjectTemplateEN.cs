using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Newtonsoft.Json;

namespace SolvaLix.Gemini.Commons.Entity
{
    /// <summary>
    /// Class to hold the information for Project template
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ProjectTemplateEN))]
    public class ProjectTemplateEN
    {
        #region Variables

        private string m_SourceURL;

        private DateTime m_TemplateCreationDate;

        private ProductInformation m_ProductInformation;

        private IList<ComponentEN> m_Components;

        private IList<VersionEN> m_Versions;

        private IList<MilestoneEN> m_MileStones;

        private IList<CustomFieldEN> m_CustomFields;

        private IList<ProjectAttributeEN> m_ProjectAttributes;

        private IList<VersionAttributeValueEN> m_VersionAttributesValue;

        private IList<ProjectVersionAttributeEN> m_ProjectVersionAttributes;

        private IList<IssueEN> m_Issues;

        private IList<UserEN> m_Users;

        private bool m_IsSavedUsers;

        private IList<int> m_Selected_VersionsID;

        private IList<int> m_Selected_ComponentsID;

        private IList<int> m_Selected_CustomFieldsID;

        private IList<int> m_Selected_ProjectAttributesID;

        private IList<int> m_Selected_ProjectVersionAttributesID;

        private IList<int> m_Selected_IssuesID;

        private string m_ZipFileName;

        private string m_XmlFileName;
        
        private string m_ReadmeFileName;

        private string m_ReadmeContents;

        private string m_ZipFileComment;

        #endregion Variables
        #region Properties

        /// <summary>
        /// Gets or sets the source URL of Gemini.
        /// </summary>
        /// <value>The source URL of Gemini.</value>
        public virtual string SourceURL
        {
            get
            {
                return m_SourceURL;
            }

            set
            {
                m_SourceURL = value;
            }
        }

        /// <summary>
        /// Gets or sets the template creation date.
        /// </summary>
        /// <value>The template creation date.</value>
        public virtual DateTime TemplateCreationDate
        {
            get
            {
                return m_TemplateCreationDate;
            }

            set
            {
                m_TemplateCreationDate = value;
            }
        }

        /// <summary>
        /// Gets or sets the product information.
        /// </summary>
        /// <value>The product information.</value>
        public virtual ProductInformation ProductInformation
        {
            get
            {
                return m_ProductInformation;
            }

            set
            {
                m_ProductInformation = value;
            }
        }

        /// <summary>
        /// Gets or sets the components.
        /// </summary>
        /// <value>The components.</value>
        public virtual ComponentEN[] Components
        {
            // The getter returns a fresh array copied from the backing list, so changing that
            // array leaves the template unchanged. It throws if the field was set to null, because
            // the List constructor rejects a null collection.
            get
            {
                List<ComponentEN> oRetValue = new List<ComponentEN>(m_Components);
                return oRetValue.ToArray();
            }

            // An array assigned here is kept as the backing list itself, not copied, so it stays
            // fixed-size. Later code on this object that tries to add to the list will fail until
            // ConvertLists swaps it for a resizable List.
            set
            {
                m_Components = value;
            }
        }

        /// <summary>
        /// Gets or sets the versions.
        /// </summary>
        /// <value>The versions.</value>
        public virtual VersionEN[] Versions
        {
            get
            {
                List<VersionEN> oRetValue = new List<VersionEN>(m_Versions);
                return oRetValue.ToArray();
            }

            set
            {
                m_Versions = value;
            }
        }

        /// <summary>
        /// Gets or sets the mile stones.
        /// </summary>
        /// <value>The mile stones.</value>
        public virtual MilestoneEN[] MileStones
        {
            get
            {
                List<MilestoneEN> oRetValue = new List<MilestoneEN>(m_MileStones);
                return oRetValue.ToArray();
            }

            set
            {
                m_MileStones = value;
            }
        }

        /// <summary>
        /// Gets or sets the custom fields.
        /// </summary>
        /// <value>The custom fields.</value>
        public virtual CustomFieldEN[] CustomFields
        {
            get
            {
                List<CustomFieldEN> oRetValue = new List<CustomFieldEN>(m_CustomFields);
                return oRetValue.ToArray();
            }

            set
            {
                m_CustomFields = value;
            }
        }

        /// <summary>
        /// Gets or sets the project attributes.
        /// </summary>
        /// <value>The project attributes.</value>
        public virtual ProjectAttributeEN[] ProjectAttributes
        {
            get
            {
                List<ProjectAttributeEN> oRetValue = new List<ProjectAttributeEN>(m_ProjectAttributes);
                return oRetValue.ToArray();
            }

            set
            {
                m_ProjectAttributes = value;
            }
        }

        /// <summary>
        /// Gets or sets the project version attributes.
        /// </summary>
        /// <value>The project version attributes.</value>
        public virtual ProjectVersionAttributeEN[] ProjectVersionAttributes
        {
            get
            {
                List<ProjectVersionAttributeEN> oRetValue = new List<ProjectVersionAttributeEN>(m_ProjectVersionAttributes);
                return oRetValue.ToArray();
            }

            set
            {
                m_ProjectVersionAttributes = value;
            }
        }

        /// <summary>
        /// Gets or sets the version attributes value.
        /// </summary>
        /// <value>The version attributes value.</value>
        public virtual VersionAttributeValueEN[] VersionAttributesValue
        {
            get
            {
                List<VersionAttributeValueEN> oRetValue = new List<VersionAttributeValueEN>(m_VersionAttributesValue);
                return oRetValue.ToArray();
            }

            set
            {
                m_VersionAttributesValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the issues.
        /// </summary>
        /// <value>The issues.</value>
        public virtual IssueEN[] Issues
        {
            get
            {
                List<IssueEN> oRetValue = new List<IssueEN>(m_Issues);
                return oRetValue.ToArray();
            }

            set
            {
                m_Issues = value;
            }
        }

        /// <summary>
        /// Gets or sets the users.
        /// </summary>
        /// <value>The users.</value>
        public virtual UserEN[] Users
        {
            get
            {
                List<UserEN> oRetValue = new List<UserEN>(m_Users);
                return oRetValue.ToArray();
            }

            set
            {
                m_Users = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is saved users].
        /// </summary>
        /// <value><c>true</c> if [is saved users]; otherwise, <c>false</c>.</value>
        public virtual bool IsSavedUsers
        {
            get
            {
                return m_IsSavedUsers;
            }

            set
            {
                m_IsSavedUsers = value;
            }
        }

        /// <summary>
        /// Gets or sets the selected versions ID.
        /// </summary>
        /// <value>The selected versions ID.</value>
        [XmlIgnore]
        [JsonIgnore]
        public virtual Int32[] SelectedVersionsID
        {
            // The getter returns a sorted copy, so callers always see the IDs in ascending order
            // whatever order they were assigned in. Duplicates are kept, for example {5, 2, 5}
            // comes back as {2, 5, 5}.
            get
            {
                List<Int32> oRetValue = new List<Int32>(m_Selected_VersionsID);
                oRetValue.Sort();
                return oRetValue.ToArray();
            }

            set
            {
                m_Selected_VersionsID = value;
            }
        }

        /// <summary>
        /// Gets or sets the selected components ID.
        /// </summary>
        /// <value>The selected components ID.</value>
        [XmlIgnore]
        [JsonIgnore]
        public virtual Int32[] SelectedComponentsID
        {
            get
            {
                List<Int32> oRetValue = new List<Int32>(m_Selected_ComponentsID);
                oRetValue.Sort();
                return oRetValue.ToArray();
            }

            set
            {
                m_Selected_ComponentsID = value;
            }
        }

        /// <summary>
        /// Gets or sets the selected custom fields ID.
        /// </summary>
        /// <value>The selected custom fields ID.</value>
        [XmlIgnore]
        [JsonIgnore]
        public virtual Int32[] SelectedCustomFieldsID
        {
            get
            {
                List<Int32> oRetValue = new List<Int32>(m_Selected_CustomFieldsID);
                oRetValue.Sort();
                return oRetValue.ToArray();
            }

            set
            {
                m_Selected_CustomFieldsID = value;
            }
        }

        /// <summary>
        /// Gets or sets the selected project attributes ID.
        /// </summary>
        /// <value>The selected project attributes ID.</value>
        [XmlIgnore]
        [JsonIgnore]
        public virtual Int32[] SelectedProjectAttributesID
        {
            get
            {
                List<Int32> oRetValue = new List<Int32>(m_Selected_ProjectAttributesID);
                oRetValue.Sort();
                return oRetValue.ToArray();
            }

            set
            {
                m_Selected_ProjectAttributesID = value;
            }
        }

        /// <summary>
        /// Gets or sets the selected project version attributes ID.
        /// </summary>
        /// <value>The selected project version attributes ID.</value>
        [XmlIgnore]
        [JsonIgnore]
        public virtual Int32[] SelectedProjectVersionAttributesID
        {
            get
            {
                List<Int32> oRetValue = new List<Int32>(m_Selected_ProjectVersionAttributesID);
                oRetValue.Sort();
                return oRetValue.ToArray();
            }

            set
            {
                m_Selected_ProjectVersionAttributesID = value;
            }
        }

        /// <summary>
        /// Gets or sets the selected issues ID.
        /// </summary>
        /// <value>The selected issues ID.</value>
        [XmlIgnore]
        [JsonIgnore]
        public virtual Int32[] SelectedIssuesID
        {
            get
            {
                List<Int32> oRetValue = new List<Int32>(m_Selected_IssuesID);
                oRetValue.Sort();
                return oRetValue.ToArray();
            }
            set
            {
                m_Selected_IssuesID = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the zip file.
        /// </summary>
        /// <value>The name of the zip file.</value>
        [XmlIgnore]
        [JsonIgnore]
        public virtual string ZipFileName
        {
            get
            {
                return m_ZipFileName;
            }

            set
            {
                m_ZipFileName = value;
            }
        }

        /// <summary>
        /// Gets or sets the XML filename.
        /// </summary>
        /// <value>The XML filename.</value>
        [XmlIgnore]
        [JsonIgnore]
        public virtual string XmlFileName
        {
            get
            {
                return m_XmlFileName;
            }

            set
            {
                m_XmlFileName = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the readme file.
        /// </summary>
        /// <value>The name of the readme file.</value>
        [XmlIgnore]
        [JsonIgnore]
        public virtual string ReadmeFileName
        {
            get
            {
                return m_ReadmeFileName;
            }

            set
            {
                m_ReadmeFileName = value;
            }
        }

        /// <summary>
        /// Gets or sets the readme contents.
        /// </summary>
        /// <value>The readme contents.</value>
        [XmlIgnore]
        [JsonIgnore]
        public virtual string ReadmeContents
        {
            get
            {
                return m_ReadmeContents;
            }

            set
            {
                m_ReadmeContents = value;
            }
        }

        /// <summary>
        /// Gets or sets the zip file comment.
        /// </summary>
        /// <value>The zip file comment.</value>
        [XmlIgnore]
        [JsonIgnore]
        public virtual string ZipFileComment
        {
            get
            {
                return m_ZipFileComment;
            }

            set
            {
                m_ZipFileComment = value;
            }
        }
        #endregion Properties
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectTemplateEN"/> class.
        /// </summary>
        public ProjectTemplateEN()
        {
            m_SourceURL = string.Empty;

            // The time is rebuilt from its parts to drop the sub-second ticks. A value serialized
            // and read back then compares equal to the original. For example 10:15:30.742 becomes
            // 10:15:30.
            DateTime date = DateTime.Now;
            m_TemplateCreationDate = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, DateTimeKind.Local);
            m_ProductInformation = new ProductInformation();

            m_Selected_IssuesID = new List<Int32>();
            m_Selected_ProjectAttributesID = new List<Int32>();
            m_Selected_ProjectVersionAttributesID = new List<Int32>();
            m_Selected_VersionsID = new List<Int32>();
            m_Selected_ComponentsID = new List<Int32>();
            m_Selected_CustomFieldsID = new List<Int32>();

            m_Components = new List<ComponentEN>();
            m_Versions = new List<VersionEN>();
            m_MileStones = new List<MilestoneEN>();
            m_CustomFields = new List<CustomFieldEN>();
            m_Issues = new List<IssueEN>();
            m_ProjectAttributes = new List<ProjectAttributeEN>();
            m_ProjectVersionAttributes = new List<ProjectVersionAttributeEN>();
            m_VersionAttributesValue = new List<VersionAttributeValueEN>();
            m_Users = new List<UserEN>();

            m_IsSavedUsers = false;

            m_ZipFileName = string.Empty;
            m_XmlFileName = string.Empty;
            m_ReadmeFileName = string.Empty;

            m_ReadmeContents = string.Empty;
            m_ZipFileComment = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectTemplateEN"/> class.
        /// </summary>
        /// <param name="ptData">The pt data.</param>
        public ProjectTemplateEN(ProjectTemplateEN ptData)
        {
            m_SourceURL = ptData.SourceURL;
            m_TemplateCreationDate = ptData.TemplateCreationDate;
            // The copy is stamped with the running product's information, not the source
            // template's. The item lists are not copied and start empty on this copy.
            m_ProductInformation = GeminiHelper.GetProductInformation();

            m_Components = new List<ComponentEN>();
            m_Versions = new List<VersionEN>();
            m_MileStones = new List<MilestoneEN>();
            m_CustomFields = new List<CustomFieldEN>();
            m_Issues = new List<IssueEN>();
            m_ProjectAttributes = new List<ProjectAttributeEN>();
            m_ProjectVersionAttributes = new List<ProjectVersionAttributeEN>();
            m_VersionAttributesValue = new List<VersionAttributeValueEN>();
            m_Users = new List<UserEN>();

            // The source getters return sorted copies, so these lists are sorted arrays of their
            // own and are not shared with ptData.
            m_Selected_ComponentsID = ptData.SelectedComponentsID;
            m_Selected_VersionsID = ptData.SelectedVersionsID;
            m_Selected_CustomFieldsID = ptData.SelectedCustomFieldsID;
            m_Selected_ProjectAttributesID = ptData.SelectedProjectAttributesID;
            m_Selected_ProjectVersionAttributesID = ptData.SelectedProjectVersionAttributesID;
            m_Selected_IssuesID = ptData.SelectedIssuesID;

            m_IsSavedUsers = ptData.IsSavedUsers;

            m_ZipFileName = ptData.ZipFileName;
            m_XmlFileName = ptData.XmlFileName;
            m_ReadmeFileName = ptData.ReadmeFileName;
            m_ReadmeContents = ptData.ReadmeContents;
            m_ZipFileComment = ptData.ZipFileComment;
        }
        #endregion Constructor
        #region Serialization

        /// <summary>
        /// Calls the serialization hook directly with a Persistence context, so the same conversion
        /// can be run before a serializer that does not honour OnSerializing, such as
        /// XmlSerializer.
        /// </summary>
        public void ConvertLists()
        {
            ConvertLists(new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.Persistence));
        }

        /// <summary>
        /// Converts the lists.
        /// </summary>
        /// <param name="context">The context.</param>
        [System.Runtime.Serialization.OnSerializing]
        internal void ConvertLists(System.Runtime.Serialization.StreamingContext context)
        {
            // The selected-ID lists and milestones are not converted here, so they keep whatever
            // collection type was last assigned.
            if (m_Components != null)
            {
                m_Components = new List<ComponentEN>(m_Components);
            }

            if (m_CustomFields != null)
            {
                m_CustomFields = new List<CustomFieldEN>(m_CustomFields);
            }

            if (m_Versions != null)
            {
                m_Versions = new List<VersionEN>(m_Versions);
            }

            if (m_Issues != null)
            {
                m_Issues = new List<IssueEN>(m_Issues);
            }

            if (m_ProjectAttributes != null)
            {
                m_ProjectAttributes = new List<ProjectAttributeEN>(m_ProjectAttributes);
            }

            if (m_ProjectVersionAttributes != null)
            {
                m_ProjectVersionAttributes = new List<ProjectVersionAttributeEN>(m_ProjectVersionAttributes);
            }

            if (m_VersionAttributesValue != null)
            {
                m_VersionAttributesValue = new List<VersionAttributeValueEN>(m_VersionAttributesValue);
            }

            if (m_Users != null)
            {
                m_Users = new List<UserEN>(m_Users);
            }
        }
        #endregion Serialization
    }
}
