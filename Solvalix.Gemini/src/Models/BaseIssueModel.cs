/*
 * Tracks which item attributes are visible in a list and exposes an indexer to test and toggle
 * them. For example, model[attribute] = true adds the attribute and false removes it.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Permissions;

namespace Solvalix.Gemini.Models
{
    public class BaseIssueModel : BaseModel
    {
        public List<ItemAttributeVisibility> VisibleProperties { get; private set; }

        public BaseIssueModel()
        {
            VisibleProperties = new List<ItemAttributeVisibility>();
        }        

        #region File's indexer
        public bool this[ItemAttributeVisibility property]
        {
            get { return VisibleProperties.Contains(property); }
            // Setting true twice adds the attribute once, and setting false on an absent one does
            // nothing. The list stays free of duplicates as long as callers change it only through
            // this indexer.
            set
            {
                if (VisibleProperties.Contains(property) && !value)
                {
                    VisibleProperties.Remove(property);
                }
                else if (value && !VisibleProperties.Contains(property))
                {
                    VisibleProperties.Add(property);
                }
            }
        }
        #endregion

    }
}
