/*
 * Describes an issue search whose criteria are each a pipe-delimited string: projects, components,
 * versions, resources, types, ids, test states and sort order. The typed getters turn these
 * strings into lists through SplitEntries. Each getter names a default entry, 0 or -1, that
 * SplitEntries drops, so a string holding only that entry gives an empty list. The parameterless
 * constructor sets every string to empty and sorts by Revised with order 2. The copy constructor
 * copies the criteria from another filter.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlIncludeAttribute(typeof(BaseFilter))]
    public class BaseFilter : BaseEntity
    {
        /// <summary>
        /// Values run from 1 to 5 in declared order, with NotTested at 1 and Pending at 5.
        /// </summary>
        public enum TestFilterTypes : int
        {
            NotTested = 1,
            Tested,
            Failed,
            Passed,
            Pending
        }

        /// <summary>
        /// Copies members one by one and does not call the parameterless constructor. UserId and
        /// SavedFromProjectId are not copied and keep their type defaults. CustomFields is an
        /// array, so the new filter shares the same array object with the source.
        /// </summary>
        public BaseFilter(BaseFilter filter)
        {
            this.SearchKeywords = filter.SearchKeywords;
            this.ExcludeClosed = filter.ExcludeClosed;
            this.SortField = filter.SortField;
            this.SortOrder = filter.SortOrder;

            this.Projects = filter.Projects;
            this.Components = filter.Components;
            this.Versions = filter.Versions;
            this.Resources = filter.Resources;
            this.Types = filter.Types;

            this.CreatedAfter = filter.CreatedAfter;
            this.CreatedBefore = filter.CreatedBefore;

            this.FilterName = filter.FilterName;

            this.Ids = filter.Ids;
            this.SearchKeywords = filter.SearchKeywords;

            this.RevisedAfter = filter.RevisedAfter;
            this.RevisedBefore = filter.RevisedBefore;

            this.TestFilter = filter.TestFilter;
            this.CustomFields = filter.CustomFields;
            this.ReportedByUserId = filter.ReportedByUserId;

            this.SavedCustomFieldValues = filter.SavedCustomFieldValues;

            this.Created = filter.Created;
            this.Revised = filter.Revised;

            this.Tranformed = filter.Tranformed;
        }

        public BaseFilter()
        {
            this.SortField = "Revised";
            // Stored as the text "2", so a new filter gives [2] from GetSortOrders and ["Revised"]
            // from GetSortFields.
            this.SortOrder = 2.ToString();

            this.Projects = string.Empty;
            this.Components = string.Empty;
            this.Versions = string.Empty;
            this.Resources = string.Empty;
            this.Types = string.Empty;

            this.CreatedAfter = string.Empty;
            this.CreatedBefore = string.Empty;

            this.FilterName = string.Empty;

            this.Ids = string.Empty;
            this.SearchKeywords = string.Empty;

            this.RevisedAfter = string.Empty;
            this.RevisedBefore = string.Empty;

            this.TestFilter = string.Empty;
            // An empty array rather than null, so HasCustomFields is false on a new filter.
            this.CustomFields = new KeyValuePair<int, string>[0];
            
            this.SavedCustomFieldValues = string.Empty;

            this.Created = DateTime.MinValue;
            this.Revised = DateTime.MinValue;
        }

        public bool Tranformed { get; set; }

        public string FilterName { get; set; }
        public int UserId { get; set; }
        public int? SavedFromProjectId { get; set; }

        //project filter
        public string Projects { get; set; } //0|2|

        public List<int> GetProjects()
        {
            return SplitEntries(Projects, 0);
        }

        /// <summary>
        /// Reads the same Projects string as GetProjects but keeps only entries that start with
        /// "L_", and parses what follows that prefix. For "0|4|L_7|" the leading 0 is wrapped to
        /// "|0|4|L_7|", and removing "|0|" leaves "4|L_7|", so the result is [7]. GetProjects gives
        /// [4] for the same string, because "L_7" does not parse as an int.
        /// </summary>
        public List<int> GetProjectLabels()
        {
            string value = Projects;

            if (value == null)
            {
                return new List<int>();
            }

            if (value.IndexOf("0|") == 0)
            {
                value = string.Format("|{0}", value);
            }
            else if (value == "0")
            {
                return new List<int>();
            }

            value = value.Trim().Replace("|0|", string.Empty);
            
            var vals = value.Split(new char[] { '|' });
            var list = new List<int>(vals.Length);

            foreach (string str in vals)
            {
                // The Length test skips the empty entry that a closing pipe leaves after the
                // split.
                if (str.Length > 0 && str.StartsWith("L_", StringComparison.InvariantCulture))
                {
                    // We know it's a string, we just test for the leading identifier
                    int labelId = str.Substring(2).ToInt();
                    list.Add(labelId);
                }
            }
                
            return list;
        }

        // global filter
        public string Ids { get; set; } //0|2|

        /// <summary>
        /// Ids also accepts commas and spaces as separators, which are turned into pipes first.
        /// "12, 15 7" becomes "12||15|7", and the empty entry is skipped, giving [12, 15, 7].
        /// Unlike the other getters, this one calls Replace on Ids before any null check, so Ids
        /// must not be null here.
        /// </summary>
        public List<int> GetIds()
        {
            return SplitEntries(Ids.Replace(',', '|').Replace(' ', '|'), 0);
        }

        //component filter
        public string Components { get; set; } //0|2|

        /// <summary>
        /// Components, Versions, Resources and TestFilter drop -1 as the default, while Projects,
        /// Types, Ids and sort orders drop 0.
        /// </summary>
        public List<int> GetComponents()
        {
            return SplitEntries(Components, -1);
        }

        //version filter
        public string Versions { get; set; } //0|2|

        public List<int> GetVersions()
        {
            return SplitEntries(Versions, -1);
        }

        //resource filter
        public string Resources { get; set; } //0|2|

        public List<int> GetResources()
        {
            return SplitEntries(Resources, -1);
        }

        //type filter
        public string Types { get; set; } //0|2|

        public List<int> GetTypes()
        {
            return SplitEntries(Types, 0);
        }

        //search keywords
        public string SearchKeywords { get; set; }

        //exclude closed
        public bool ExcludeClosed { get; set; }

        //sorting
        public string SortField { get; set; } //0|2|
        public string SortOrder { get; set; } //0|2|

        public string CreatedBefore { get; set; }
        public string CreatedAfter { get; set; }

        public string RevisedBefore { get; set; }
        public string RevisedAfter { get; set; }

        public int ReportedByUserId { get; set; }

        public KeyValuePair<int, string>[] CustomFields { get; set; }

        public string SavedCustomFieldValues { get; set; }
        
        public string TestFilter { get; set; } //0|2|

        public List<int> GetTestFilter()
        {
            return SplitEntries(TestFilter, -1);
        }

        public List<string> GetSortFields()
        {
            return SplitEntries(SortField, string.Empty);
        }

        public List<int> GetSortOrders()
        {
            return SplitEntries(SortOrder, 0);
        }

        /// <summary>
        /// Parses a pipe list into ints, dropping defaultValue, empty entries and anything that
        /// does not parse. With defaultValue -1, "-1|4|7|" becomes "|-1|4|7|", then "|4|7|", then
        /// [4, 7]. A source equal to defaultValue alone gives an empty list.
        /// </summary>
        public List<int> SplitEntries(string source, int defaultValue)
        {
            if (source == null)
            {
                return new List<int>();
            }

            // Only a default entry at the very start lacks a leading pipe, so only position 0 is
            // checked. A default entry in the middle is already between pipes and is caught by the
            // Replace below.
            if (source.IndexOf(string.Format("{0}|", defaultValue)) == 0)
            {
                source = string.Format("|{0}", source);
            }
            else if (source == defaultValue.ToString())
            {
                return new List<int>();
            }

            // Replace turns every "|d|" into "|" but not overlapping ones; "|0|0|" leaves "|0|",
            // whose 0 is then parsed as an entry.
            source = source.Trim().Replace(string.Format("|{0}|", defaultValue), "|");
            
            var vals = source.Split(new char[] { '|' });
            var list = new List<int>(vals.Length);

            foreach (string str in vals)
            {
                if (str.Length > 0)
                {
                    // Each entry is parsed with int.MinValue as the failure result, and that value
                    // marks an entry to skip. An entry that is literally int.MinValue is skipped
                    // as well.
                    var test = str.ToInt(int.MinValue);
                    if(test != int.MinValue)
                        list.Add(test);
                }
            }
                
            return list;
        }

        /// <summary>
        /// String form of the split, used for sort field names; with an empty defaultValue the
        /// Format calls give "|" and "||", so doubled pipes become one and blank entries are
        /// dropped.
        /// </summary>
        public List<string> SplitEntries(string source, string defaultValue)
        {
            if (source == null)
            {
                return new List<string>();
            }

            // Follows the same steps as the int overload, but entries are kept as text without
            // parsing, so every non-empty entry survives.
            if (source.IndexOf(string.Format("{0}|", defaultValue)) == 0)
            {
                source = string.Format("|{0}", source);
            }
            else if (source == defaultValue)
            {
                return new List<string>();
            }

            source = source.Trim().Replace(string.Format("|{0}|", defaultValue), "|");
            var vals = source.Split(new char[] { '|' });
            var list = new List<string>(vals.Length);

            foreach (string str in vals)
            {
                if (str.Length > 0)
                    list.Add(str);
            }
                
            return list;
        }

        /// <summary>
        /// False for both a null and an empty CustomFields array.
        /// </summary>
        public bool HasCustomFields
        {
            get { return CustomFields != null && CustomFields.Length > 0; }
        }

        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }
    }
}
