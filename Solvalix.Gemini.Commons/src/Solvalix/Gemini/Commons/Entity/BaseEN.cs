/*
 * Abstract base for the entity classes. It carries a change state, a creation date and a
 * byte-array timestamp. It also offers static helpers that de-duplicate and sort entity arrays
 * through reflection, and a reflection-driven XML dump of the public properties. Subclasses
 * override UniqueID to take part in de-duplication. Their setters use GetStringWithMaxLength to
 * bound their text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using System.Web.Script.Serialization;
using Newtonsoft.Json;

namespace SolvaLix.Gemini.Commons.Entity
{
	[Serializable]
	[XmlInclude(typeof(BaseEN))]
	public abstract class BaseEN
	{
		/// <summary>
		/// Contains the state of the entity
		/// </summary>
		public enum EntityState
		{
			NoChange,
			New,
			Updated,
			Deleted
		}

		protected EntityState m_esState;
		protected DateTime m_dtDateCreated;
		protected byte[] m_abTimeStamp;

        /// <summary>
        /// Returns 0 unless overridden. On a type that keeps this default, GetUniqueList collapses
        /// any array to a single item.
        /// </summary>
        [XmlIgnore]
		[JsonIgnore]
        public virtual int UniqueID { get { return 0; } }

		public BaseEN()
		{
			m_esState = EntityState.NoChange; //default state
			m_abTimeStamp = null;
            this.Tag = "";
		}

		public virtual EntityState State { get { return m_esState; } set { m_esState = value; } }

		public virtual DateTime DateCreated { get { return m_dtDateCreated; } set { m_dtDateCreated = value; } }
		
		public virtual byte[] TimeStamp { get { return m_abTimeStamp; } set { m_abTimeStamp = value; } }

        [JsonIgnore]
        [XmlIgnore]
        public virtual string Tag { get; set; }

		/// <summary>
		/// Truncates for display: a 30-character string becomes its first 25 characters plus "...",
		/// 28 in total. A null string throws.
		/// </summary>
		protected static string GetMaxString(string s) {
			int iMaxLen = 25;
			if (s.Length > iMaxLen) {
				return String.Format("{0}...", s.Substring(0, iMaxLen));
			} else {
				return s;
			}
		}

		/// <summary>
		/// Cuts s to at most iMaxLen characters and turns null into "". The string is not otherwise
		/// changed.
		/// </summary>
		protected static string GetStringWithMaxLength(String s, int iMaxLen){
			if (s == null)
			    return "";

			if (s.Length > iMaxLen)
				return s.Substring(0, iMaxLen);
			else
				return s;
		}

		/// <summary>
		/// Keys the items by UniqueID and keeps the first item seen for each ID. Later duplicates
		/// are dropped. A null array or a null element throws.
		/// </summary>
		public static T[] GetUniqueList<T>(T[] data) where T : BaseEN
		{
			Dictionary<int, T> listOfUniqueItems = new Dictionary<int, T>(data.Length);

			foreach (T e in data)
			{
				if (listOfUniqueItems.ContainsKey(e.UniqueID) == false)
				{
					listOfUniqueItems.Add(e.UniqueID, e);
				}
			}

			T[] uniqueArray = new T[listOfUniqueItems.Count];
			listOfUniqueItems.Values.CopyTo(uniqueArray, 0);
			return uniqueArray;
		}

		/// <summary>
		/// In-place exchange sort, ascending, on an int property named by strID. The property is
		/// found on each element's runtime type, and its value is unboxed as int. A missing
		/// property or a non-int type throws. Cost grows with the square of the length. For
		/// example, IDs 5, 2, 9 end as 2, 5, 9.
		/// </summary>
		public static void SortBaseENByID(ref BaseEN[] abeArr, string strID)
		{
		    //bubblesort ...
            for(int i=0; i < abeArr.Length -1; i++)
            {
                for(int j=i+1; j < abeArr.Length; j++)
                {
                    if ((int)abeArr[i].GetType().GetProperty(strID).GetValue(abeArr[i], null) > (int)abeArr[j].GetType().GetProperty(strID).GetValue(abeArr[j], null))
                    {
                        BaseEN beTemp = abeArr[j];
                        abeArr[j] = abeArr[i];
                        abeArr[i] = beTemp;
                    }
                }
            }
		}

		/// <summary>
		/// Same exchange sort, but on a DateTime property and in descending order, so the newest
		/// date comes first.
		/// </summary>
		public static void SortBaseENByDescDate(ref BaseEN[] abeArr, string strDate)
		{
			//bubblesort ...
			for (int i = 0; i < abeArr.Length - 1; i++)
			{
				for (int j = i + 1; j < abeArr.Length; j++)
				{
					if ((DateTime)abeArr[i].GetType().GetProperty(strDate).GetValue(abeArr[i], null) < (DateTime)abeArr[j].GetType().GetProperty(strDate).GetValue(abeArr[j], null))
					{
						BaseEN beTemp = abeArr[j];
						abeArr[j] = abeArr[i];
						abeArr[i] = beTemp;
					}
				}
			}
		}

		/// <summary>
		/// True only when both timestamps exist, have equal length and match byte for byte. If
		/// either timestamp is null the result is false, so two entities that both have no
		/// timestamp compare as different.
		/// </summary>
		public virtual bool CompareTimeStamp(BaseEN beOther)
		{
			if (beOther == null)
			{
				return false;
			}

			if (beOther.m_abTimeStamp == null || this.m_abTimeStamp == null)
				return false;

			if (beOther.m_abTimeStamp.Length != this.m_abTimeStamp.Length)
				return false;

			for (int i = 0; i < this.m_abTimeStamp.Length; i++)
			{
				if (this.m_abTimeStamp[i] != beOther.m_abTimeStamp[i])
				{
					return false;
				}
			}

			return true;
		}

		public virtual string ToXML()
		{
			return this.ToXML(false);
		}

		/// <summary>
		/// Writes one element per public property. Null becomes an empty element. Nested BaseEN
		/// values recurse. Any ICollection writes each item inside a Name_value element. Because
		/// byte[] is an ICollection, a two-byte TimeStamp becomes two TimeStamp_value elements. The
		/// closing root tag always starts with a newline, even when bFormat is false.
		/// </summary>
		public virtual string ToXML(bool bFormat)
		{
			PropertyInfo[] beProperties = this.GetType().GetProperties();

			StringBuilder sb = new StringBuilder(1000);

			sb.Append("<");
			sb.Append(this.GetType().Name);
			sb.Append(">");

			foreach (PropertyInfo p in beProperties)
			{
				if (bFormat)
				{
					sb.Append("\n\t");
				}
				sb.Append("<");
				sb.Append(p.Name);
				sb.Append(">");

				object o = p.GetValue(this, null);

				if (o == null)
				{
					o = "";
				}
				else if (o is ICollection)
				{
					ICollection col = (ICollection)o;

					o = "";

					foreach (object oV in col)
					{
						if (bFormat)
						{
							sb.Append("\n\t\t");
						}

						sb.Append("<");
						sb.Append(p.Name);
						sb.Append("_value>");

						if (oV is BaseEN)
						{
							sb.Append(((BaseEN)oV).ToXML(bFormat));
						}
						else
						{
							sb.Append(oV.ToString());
						}

						sb.Append("</");
						sb.Append(p.Name);
						sb.Append("_value>");
					}
					if (bFormat)
					{
						sb.Append("\n\t");
					}
				}
				else if (o is BaseEN)
				{
					sb.Append(((BaseEN)o).ToXML(bFormat));
				}
				else 
				{
					sb.Append(o.ToString());
				}

				sb.Append("</");
				sb.Append(p.Name);
				sb.Append(">");
			}

			sb.Append("\n</");
			sb.Append(this.GetType().Name);
			sb.Append(">");

			return sb.ToString();
		}
	}
}
