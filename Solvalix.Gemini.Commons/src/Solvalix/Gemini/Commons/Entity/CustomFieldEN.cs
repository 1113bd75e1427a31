/*
 * Describes a custom field definition: its name, on-screen label, description and tooltip, layout
 * sizes, permission flags, validation pattern, type, default value, lookup source and values,
 * existing data and usage records. Most string setters pass their input to
 * BaseEN.GetStringWithMaxLength together with a per-field limit from the static readonly constants
 * at the end of the class. ExistingDataFormatted is stored as given. Lookup values live in an
 * ArrayList and usage records in an IList, and both are exposed as arrays that are rebuilt on each
 * read. FindCustomFieldEN scans a collection of definitions for a given id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SolvaLix.Gemini.Commons.Entity
{
	/// <summary>
	/// Entity Layer
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(CustomFieldEN))]
	public class CustomFieldEN : BaseEN
	{
		#region Constructors

		/// <summary>
		/// Every string starts as "" and both collections start empty, so a fresh instance returns
		/// no null string or collection. Numbers and flags keep their defaults of 0 and false.
		/// </summary>
		public CustomFieldEN()
		{
			this.m_strCustomFieldName = "";
			this.m_strScreenLabel = "";
			this.m_strScreenDescription = "";
			this.m_strScreenTooltip = "";
			this.m_strRegularExpression = "";
			this.m_strCustomFieldType = "";
			this.m_strDefaultValue = "";
			this.m_strLookupName = "";
			this.m_strLookupValueField = "";
			this.m_strLookupTextField = "";
			this.m_strLookupSortField = "";
			this.m_strExistingData = "";
			this.m_strExistingDataFormatted = "";
			this.m_Usage = new List<CustomFieldUsageEN>();
			this.m_alLookupData = new ArrayList();
		}
	
		#endregion
	
		#region Public members

		public int CustomFieldID
		{
			get													{ return m_iCustomFieldID; }
			set													{ m_iCustomFieldID = value; }
		}
				
		public string CustomFieldName
		{
			get													{ return m_strCustomFieldName; }
			set													{ m_strCustomFieldName = BaseEN.GetStringWithMaxLength(value, m_siCustomFieldNameLength); }
		}
				
		public bool IsActive
		{
			get													{ return m_bIsActive; }
			set													{ m_bIsActive = value; }
		}
				
		public int ScreenOrder
		{
			get													{ return m_iScreenOrder; }
			set													{ m_iScreenOrder = value; }
		}
				
		public string ScreenLabel
		{
			get													{ return m_strScreenLabel; }
			set													{ m_strScreenLabel = BaseEN.GetStringWithMaxLength(value, m_siScreenLabelLength); }
		}
				
		public string ScreenDescription
		{
			get													{ return m_strScreenDescription; }
			set													{ m_strScreenDescription = BaseEN.GetStringWithMaxLength(value, m_siScreenDescriptionLength); }
		}
				
		public string ScreenTooltip
		{
			get													{ return m_strScreenTooltip; }
			set													{ m_strScreenTooltip = BaseEN.GetStringWithMaxLength(value, m_siScreenTooltipLength); }
		}
				
		public int MaxLen
		{
			get													{ return m_iMaxLen; }
			set													{ m_iMaxLen = value; }
		}
				
		public int NumCols
		{
			get													{ return m_iNumCols; }
			set													{ m_iNumCols = value; }
		}
				
		public int NumRows
		{
			get													{ return m_iNumRows; }
			set													{ m_iNumRows = value; }
		}
				
		public bool CanCreate
		{
			get													{ return m_bCanCreate; }
			set													{ m_bCanCreate = value; }
		}
				
		public bool CanEdit
		{
			get													{ return m_bCanEdit; }
			set													{ m_bCanEdit = value; }
		}
				
		public bool CanView
		{
			get													{ return m_bCanView; }
			set													{ m_bCanView = value; }
		}
				
		public bool CanMultiSelect
		{
			get													{ return m_bCanMultiSelect; }
			set													{ m_bCanMultiSelect = value; }
		}
				
		public bool RequiredFeld
		{
			get													{ return m_bRequiredFeld; }
			set													{ m_bRequiredFeld = value; }
		}
				
		public string RegularExpression
		{
			get													{ return m_strRegularExpression; }
			set													{ m_strRegularExpression = BaseEN.GetStringWithMaxLength(value, m_siRegularExpressionLength); }
		}
				
		public string CustomFieldType
		{
			get													{ return m_strCustomFieldType; }
			set													{ m_strCustomFieldType = BaseEN.GetStringWithMaxLength(value, m_siCustomFieldTypeLength); }
		}
				
		public string DefaultValue
		{
			get													{ return m_strDefaultValue; }
			set													{ m_strDefaultValue = BaseEN.GetStringWithMaxLength(value, m_siDefaultValueLength); }
		}
				
		public string LookupName
		{
			get													{ return m_strLookupName; }
			set													{ m_strLookupName = BaseEN.GetStringWithMaxLength(value, m_siLookupNameLength); }
		}
				
		public string LookupValueField
		{
			get													{ return m_strLookupValueField; }
			set													{ m_strLookupValueField = BaseEN.GetStringWithMaxLength(value, m_siLookupValueFieldLength); }
		}
				
		public string LookupTextField
		{
			get													{ return m_strLookupTextField; }
			set													{ m_strLookupTextField = BaseEN.GetStringWithMaxLength(value, m_siLookupTextFieldLength); }
		}
				
		public string LookupSortField
		{
			// Falls back to LookupTextField when no sort field is set. With LookupTextField "Name"
			// and LookupSortField "" or null, the getter returns "Name". The stored sort field
			// itself is left unchanged.
			get													{ return m_strLookupSortField != null && m_strLookupSortField.Length > 0 ? m_strLookupSortField : m_strLookupTextField; }
			set													{ m_strLookupSortField = BaseEN.GetStringWithMaxLength(value, m_siLookupSortFieldLength); }
		}
				
		public GenericEN[] LookupData
		{
			// Each read copies the stored items into a new GenericEN array, so writing to the
			// returned array's slots does not change the lookup data.
			get													{ return (GenericEN[])m_alLookupData.ToArray(typeof(GenericEN)); }
			// Copies the incoming array into a new ArrayList, so the caller's later changes to its
			// own array are not seen here. A null array throws ArgumentNullException from the
			// ArrayList constructor.
			set													{ m_alLookupData = new ArrayList(value); }
		}
				
		public string ExistingData
		{
			get													{ return m_strExistingData; }
			set													{ m_strExistingData = BaseEN.GetStringWithMaxLength(value, m_siExistingDataLength); }
		}
				
		public string ExistingDataFormatted
		{
			get													{ return m_strExistingDataFormatted; }
			// Unlike ExistingData, this value is stored as given, with no length limit.
			set													{ m_strExistingDataFormatted = value; }
		}
				
#region Collection - CustomFieldUsage
		/// <summary>
		/// Hands out the live usage list itself, unlike CustomFieldUsage, and the two ignore
		/// attributes keep it out of XML and JSON serialization.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		protected virtual IList<CustomFieldUsageEN> CustomFieldUsage_Persist
		{
			get												{ return m_Usage; }
			set												{ m_Usage = value; }
		}
		
		public virtual CustomFieldUsageEN[] CustomFieldUsage
		{
			get											
			{ 
				// Each read returns a fresh snapshot, so adding to the result or replacing its
				// slots leaves m_Usage untouched.
				List<CustomFieldUsageEN> lst = new List<CustomFieldUsageEN>(m_Usage);
				return lst.ToArray();
			}
			// Keeps the given array itself as the backing IList, without copying, so later writes
			// to that array's slots show through both usage properties.
			set											{ m_Usage = value; }
		}
#endregion
		
		public bool ProjectIDFilter
		{
			get													{ return m_ProjectIDFilter; }
			set													{ m_ProjectIDFilter = value; }
		}
				
		#endregion
	
		#region Static helper functions

		/// <summary>
		/// Walks the collection in order and returns the first definition whose CustomFieldID
		/// matches. It returns null when none matches or the collection is empty. Each element is
		/// cast to CustomFieldEN, so any other type throws InvalidCastException, and a null
		/// collection throws NullReferenceException.
		/// </summary>
		public static CustomFieldEN FindCustomFieldEN(System.Collections.IList ilCollection, int iCustomFieldID)
		{
			foreach (CustomFieldEN fData in ilCollection)
			{
				if (fData.CustomFieldID == iCustomFieldID) return fData;
			}
			return null;
		}

				#endregion
	
		#region Private members

		private int			m_iCustomFieldID;
		private string		m_strCustomFieldName;
		private bool		m_bIsActive;
		private int			m_iScreenOrder;
		private string		m_strScreenLabel;
		private string		m_strScreenDescription;
		private string		m_strScreenTooltip;
		private int			m_iMaxLen;
		private int			m_iNumCols;
		private int			m_iNumRows;
		private bool		m_bCanCreate;
		private bool		m_bCanEdit;
		private bool		m_bCanView;
		private bool		m_bCanMultiSelect;
		private bool		m_bRequiredFeld;
		private string		m_strRegularExpression;
		private string		m_strCustomFieldType;
		private string		m_strDefaultValue;
		private string		m_strLookupName;
		private string		m_strLookupValueField;
		private string		m_strLookupTextField;
		private string		m_strLookupSortField;
		/// <summary>
		/// Untyped storage; it becomes a GenericEN[] only in the LookupData getter.
		/// </summary>
		private ArrayList	m_alLookupData;
		private string		m_strExistingData;
		private string		m_strExistingDataFormatted;
		private IList<CustomFieldUsageEN>	m_Usage;
		private bool		m_ProjectIDFilter;

		/// <summary>
		/// These limits go to GetStringWithMaxLength from the matching setters. CustomFieldType
		/// gets 1 character, and ExistingData gets 3990 while ExistingDataFormatted has none.
		/// </summary>
		private static	readonly int	m_siCustomFieldNameLength = 100;
		private static	readonly int	m_siScreenLabelLength	= 100;
		private static	readonly int	m_siScreenDescriptionLength	= 1910;
		private static	readonly int	m_siScreenTooltipLength	= 100;
		private static	readonly int	m_siRegularExpressionLength	= 500;
		private static	readonly int	m_siCustomFieldTypeLength	= 1;
		private static	readonly int	m_siDefaultValueLength	= 500;
		private static	readonly int	m_siLookupNameLength	= 255;
		private static	readonly int	m_siLookupValueFieldLength	= 255;
		private static	readonly int	m_siLookupTextFieldLength	= 255;
		private static	readonly int	m_siLookupSortFieldLength	= 200;
		private static	readonly int	m_siExistingDataLength	= 3990;

		#endregion
	
		}
}
