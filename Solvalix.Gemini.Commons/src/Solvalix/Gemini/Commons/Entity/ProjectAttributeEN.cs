/*
* This class was auto-generated and then modified to add properties
*
*/

using System;

namespace SolvaLix.Gemini.Commons.Entity
{
	/// <summary>
	/// Entity class 'ProjectAttributeEN' to hold a single row of information from the Database table Project_Attribute.
	/// </summary>

  [Serializable]
  [System.Xml.Serialization.XmlInclude(typeof(ProjectAttributeEN))]
	public class ProjectAttributeEN : BaseEN
	{
    /// <summary>
    /// Name and value are cut to these lengths in their setters; only the value also has spurious
    /// characters replaced.
    /// </summary>
    private static readonly int m_siAttributeNameLength = 100;
    private static readonly int m_siAttributeValueLength = 2000;
		private int m_iProjID;
		private int m_iAttributeID;
		private String m_strAttributeName;
		private String m_strAttributeValue;
		private int m_iAttributeOrder;

    /// <summary>
    /// default constructor to create a new instance of ProjectAttributeEN
    /// </summary>
    public ProjectAttributeEN()
    {
      m_strAttributeName = "";
      m_strAttributeValue = "";
    }

    /// <summary>
    /// Gets ProjectID.
    /// </summary>
    public int ProjectID
    {
      get
      {
        return this.m_iProjID;
      }
      set
      {
        this.m_iProjID = value;
      }
    }

    /// <summary>
    /// Gets AttributeID.
    /// </summary>
    public int AttributeID
    {
      get
      {
        return this.m_iAttributeID;
      }
      set
      {
        this.m_iAttributeID = value;
      }
    }

    /// <summary>
    /// Gets AttributeName.
    /// </summary>
    public String AttributeName
    {
      get
      {
        return this.m_strAttributeName;
      }
      set
      {
        // A null name is passed straight to GetStringWithMaxLength, unlike the null guards in
        // ProjectEN.
        this.m_strAttributeName = GetStringWithMaxLength(value, m_siAttributeNameLength);
      }
    }

    /// <summary>
    /// Gets AttributeValue.
    /// </summary>
    public String AttributeValue
    {
      get
      {
        return this.m_strAttributeValue;
      }
      set
      {
        this.m_strAttributeValue = GeminiHelper.ReplaceSpurious(GetStringWithMaxLength(value, m_siAttributeValueLength));
      }
    }

    /// <summary>
    /// Gets AttributeOrder.
    /// </summary>
    public int AttributeOrder
    {
      get
      {
        return this.m_iAttributeOrder;
      }
      set
      {
        this.m_iAttributeOrder = value;
      }
    }
	}
}
