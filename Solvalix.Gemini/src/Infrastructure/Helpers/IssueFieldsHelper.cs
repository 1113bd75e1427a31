/*
 * Parses grid field names that begin with "cf_" (in any case), extracting the custom field id, a
 * one-character type code, a "_to" flag and a chosen selection number.
 */
using System;
using Solvalix.Foundation.Commons.Extensions;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public static class IssueFieldsHelper
    {
        public static bool IsCustomField(this string property)
        {
            // Emptiness is judged by the IsEmpty extension before the prefix test.
            if(property.IsEmpty())
            {
                return false;
            }

            return property.StartsWith("cf_", StringComparison.InvariantCultureIgnoreCase);
        }

        public static String GetCustomFieldDetails(this String field)
        {
            string type;

            return GetCustomFieldDetails(field, out type);
        }

        public static String GetCustomFieldDetails(this String field, out string type)
        {
            bool isTo; 

            return GetCustomFieldDetails(field, out type, out isTo);
        }

        /// <summary>
        /// The method assumes the form cf_&lt;type&gt;_&lt;name&gt;[_...]. For "cf_t_12_to", type
        /// is "t", the name becomes "12" and isTo is true. Without a second "_" after the prefix,
        /// as in "cf_ab-cd", everything after "cf_" is used and "-" maps to "|", giving "ab|cd".
        /// </summary>
        public static String GetCustomFieldDetails(this String field, out string type, out bool isTo)
        {
            isTo = false;
            type = string.Empty;

            if(IsCustomField(field))
            {
                var customFieldName = field;

                if(field.IndexOf('_', 3) != -1)
                {
                    // The type code is the single character at index 3. The name is taken from
                    // index 5, which assumes the "_" sits at index 4.
                    type = field.Substring(3, 1);

                    customFieldName = field.Substring(5);
                   
                    var idx = customFieldName.IndexOf('_');

                    if (idx != -1)
                    {
                        isTo = customFieldName.EndsWith("_to", StringComparison.InvariantCultureIgnoreCase);
                        customFieldName = customFieldName.Substring(0, idx);
                    }
                }
                else
                {
                    customFieldName = field.Substring(3);
                }

                return customFieldName.Replace('-', '|');
            }

            // Non-custom fields are returned unchanged, with type empty and isTo false.
            return field;
        }
        
        /// <summary>
        /// The method returns the number between the first and second "_": "cf_12_3" gives 12 and
        /// "cf_7" gives 7. Non-custom fields give 0.
        /// </summary>
        public static int GetChosenCustomFieldDetails(String cf)
        {
            if (IsCustomField(cf))
            {
                var customFieldSelectionIdx = cf.IndexOf('_');

                if(customFieldSelectionIdx == -1)
                {
                    return 0;
                }

                var customFieldSelectionIdxCloseEnd = cf.IndexOf('_', customFieldSelectionIdx + 1);

                if (customFieldSelectionIdxCloseEnd == -1)
                {
                    return cf.Substring(customFieldSelectionIdx + 1).ToInt();
                }

                return cf.Substring(customFieldSelectionIdx + 1, customFieldSelectionIdxCloseEnd - customFieldSelectionIdx - 1).ToInt();
            }

            return 0;
        }
    }
}
