/*
 * Converts the posted values of an issue filter into an IssuesFilter, turns such a filter back
 * into the panel model that shows its boxes, and merges edit or view screen fields across issue
 * types. GetFilter visits each posted key once and writes list, range, sort and option values onto
 * the filter. It hands custom field keys to SetCustomFieldFilter, which stores them as id and
 * value pairs in CustomFieldsAcrossTemplates. PopulateModel reads the transformed filter one
 * attribute at a time, asks the permissions manager whether that attribute may be seen, and puts
 * each visible attribute either in Fields, through the box builders, or in AvailableFields.
 * GetFilterBox builds one box with the same builders. Both directions share several encodings: the
 * "_to" suffix for upper bounds, the "-|1", "-|2" and "-|3" preset codes, the "~!" inversion
 * prefix and the paired sort string.
 */
namespace Solvalix.Gemini.Infrastructure.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Text;
    using System.Web;
    using Commons.Dto;
    using Commons.Entity;
    using Commons;
    using Commons.Meta;
    using Commons.Permissions;
    using Gemini.Models;
    using Managers;
    using Solvalix.Foundation.Commons.Extensions;

    /// <summary>
    /// All members are static and the class declares no fields, so nothing is kept between calls.
    /// Each method works only on its arguments and on the managers passed in, and callers can use
    /// any method without setting anything up first.
    /// </summary>
    public class IssueFilterHelper
    {
        /// <summary>
        /// The projects come from the transformed filter, so any expansion done by TransformFilter
        /// decides which types are gathered.
        /// </summary>
        public static List<IssueTypeDto> AggregateTypes(IssuesFilter filter, ProjectManager projectManager, MetaManager metaManager)
        {
            // A new ItemFilterManager is built around projectManager on each call. Only ProjectsIn
            // is read from the transformed filter, so the other criteria in the filter have no
            // effect on which types are returned.
            var transformedFilter = new ItemFilterManager(projectManager).TransformFilter(filter);
            var projectIds = transformedFilter.ProjectsIn;
            // The ids are loaded as project objects so the meta manager can gather the types set
            // up for those projects. If no types come back, the list is empty, and
            // GetViewableFields then returns an empty field list.
            var projects = projectManager.Get(projectIds);
            var types = metaManager.TypeGetAll(projects);
            return types;
        }

        /// <summary>
        /// Builds the union of edit-screen fields across all given types. Each field carries the
        /// combined project groups of every type that shows it. An empty type list gives an empty
        /// result.
        /// </summary>
        public static List<ScreenField> GetEditableFields(List<IssueTypeDto> types)
        {
            // The result grows one type at a time, and entries from earlier types are searched
            // again for every later type. The work therefore grows with the number of types times
            // the number of fields on each screen.
            var fields = new List<ScreenField>();

            // Types are handled in the order given. Passing the same type twice adds no new
            // entries, because every field matches, and its project groups are skipped the second
            // time by the duplicate check.
            foreach (var type in types)
            {
                // Only the edit screen of each type is read here. The view screens go through
                // GetViewableFields, which repeats these steps.
                var typeFields = type.Entity.Screen.Edit;

                // A field is merged only with an earlier field of the same kind, system or custom,
                // and the same Id. System and custom fields are matched separately, so a system
                // field and a custom field that share an Id stay as two entries.
                var systemFields = fields.FindAll(f => f.Type == ScreenField.FieldType.System && typeFields.Find(t => t.Type == ScreenField.FieldType.System && t.Id == f.Id) != null);

                // Non-system entries are matched only against non-system fields of this type and
                // appended. From here on systemFields holds the matched entries of both kinds,
                // with system entries first.
                systemFields.AddRange(fields.FindAll(f => f.Type != ScreenField.FieldType.System && typeFields.Find(t => t.Type != ScreenField.FieldType.System && t.Id == f.Id) != null));

                // Each entry already in the result that this type also shows receives this type's
                // project groups. The entry object in fields is changed in place, so no
                // re-insertion is needed.
                foreach (var field in systemFields)
                {
                    // The type's own copy of the field is looked up again by kind and Id so that
                    // its project groups can be read.
                    var currentTypeField = typeFields.Find(t => t.Type == field.Type && t.Id == field.Id);
                    // Find on this list returns 0 when nothing matches. Only project groups not
                    // already on the merged field are appended, so a group shared by several types
                    // appears once.
                    field.ProjectGroups.AddRange(currentTypeField.ProjectGroups.FindAll(p => field.ProjectGroups.Find(fp => fp == p) == 0));
                }

                // These are the fields this type adds that no earlier type had. They are appended
                // after the merge step, so the first type to bring a field sets its place in the
                // list.
                var typeFieldsNew = typeFields.FindAll(t => t.Type == ScreenField.FieldType.System && fields.Find(f => f.Type == ScreenField.FieldType.System && f.Id == t.Id) == null);
                // Custom fields new to the result are found the same way. They are compared only
                // with non-system entries already collected, so a system entry with the same Id
                // does not block them.
                var typeFieldsCustomNew = typeFields.FindAll(t => t.Type != ScreenField.FieldType.System && fields.Find(f => f.Type != ScreenField.FieldType.System && f.Id == t.Id) == null);

                // Within one type's batch, new system fields are placed before new custom fields,
                // whatever their order on the screen.
                typeFieldsNew.AddRange(typeFieldsCustomNew);

                // Fields that this type brings for the first time are added only after the merge
                // step above. As a result they are never merged with themselves in the same pass.
                foreach (var field in typeFieldsNew)
                {
                    // A new ScreenField is built from the type's field, and later types add their
                    // project groups to that object.
                    fields.Add(new ScreenField(field));
                }
            }

            // For example, type A with fields S1 and C1 followed by type B with fields S1 and S2
            // gives S1, C1, S2. S1 then carries the project groups of both types.
            return fields;
        }

        /// <summary>
        /// Same union as GetEditableFields, taken from the view screens instead of the edit
        /// screens.
        /// </summary>
        public static List<ScreenField> GetViewableFields(List<IssueTypeDto> types)
        {
            // The view version keeps its own result list and repeats the edit version's rules step
            // for step. A change to the merging rules has to be made in both methods to keep them
            // alike.
            var fields = new List<ScreenField>();

            foreach (var type in types)
            {
                // Here the fields come from the type's view screen instead of its edit screen.
                var typeFields = type.Entity.Screen.View;

                // System entries already collected that this type's view screen also lists are
                // picked for merging.
                var systemFields = fields.FindAll(f => f.Type == ScreenField.FieldType.System && typeFields.Find(t => t.Type == ScreenField.FieldType.System && t.Id == f.Id) != null);

                // Non-system entries are matched among themselves and appended, so the merge list
                // holds both kinds, with system entries first.
                systemFields.AddRange(fields.FindAll(f => f.Type != ScreenField.FieldType.System && typeFields.Find(t => t.Type != ScreenField.FieldType.System && t.Id == f.Id) != null));

                foreach (var field in systemFields)
                {
                    var currentTypeField = typeFields.Find(t => t.Type == field.Type && t.Id == field.Id);
                    // Only project groups not yet on the merged entry are added, using the same
                    // zero test as the edit version.
                    field.ProjectGroups.AddRange(currentTypeField.ProjectGroups.FindAll(p => field.ProjectGroups.Find(fp => fp == p) == 0));
                }

                // These are the system fields that this type's view screen adds for the first
                // time.
                var typeFieldsNew = typeFields.FindAll(t => t.Type == ScreenField.FieldType.System && fields.Find(f => f.Type == ScreenField.FieldType.System && f.Id == t.Id) == null);
                // These are the custom fields new to the result, checked only against non-system
                // entries collected earlier.
                var typeFieldsCustomNew = typeFields.FindAll(t => t.Type != ScreenField.FieldType.System && fields.Find(f => f.Type != ScreenField.FieldType.System && f.Id == t.Id) == null);

                // New system fields come before new custom fields within this type's batch.
                typeFieldsNew.AddRange(typeFieldsCustomNew);

                foreach (var field in typeFieldsNew)
                {
                    // Each new entry is a fresh ScreenField built from the type's field, and later
                    // types add their project groups to it.
                    fields.Add(new ScreenField(field));
                }
            }

            // An empty type list skips the loop and returns an empty list.
            return fields;
        }

        /// <summary>
        /// The filter is transformed inside AggregateTypes. The fields therefore come from the
        /// types of every project that the transformed filter covers, not only the projects named
        /// in the raw filter.
        /// </summary>
        public static List<ScreenField> GetViewableFields(IssuesFilter filter, ProjectManager projectManager, MetaManager metaManager)
        {
            return GetViewableFields(AggregateTypes(filter, projectManager, metaManager));
        }

        public static IssuesFilter GetFilter(string filter, UserContext userContext)
        {
            // HttpUtility.ParseQueryString decodes the values. When a key appears more than once,
            // the collection's indexer returns its values joined by commas. For example,
            // "Status=2&Status=5" reaches the Status branch as "2,5" and is stored as "2|5".
            return GetFilter(HttpUtility.ParseQueryString(filter), userContext);
        }

        /// <summary>
        /// Every key is run through the attribute enum. Keys that match no attribute fall to the
        /// default branch, where prefix and exact-name checks handle range ends, options and custom
        /// fields.
        /// </summary>
        public static IssuesFilter GetFilter(NameValueCollection filterValues, UserContext userContext)
        {
            // The filter starts from its defaults, and any property whose key is absent from the
            // posted values keeps its default.
            var filter = new IssuesFilter();

            // The filter records the project and user it was built for, whatever the posted values
            // say.
            filter.SavedFromProjectId = userContext.Project.Entity.Id;
            // Both userContext.Project and userContext.User are dereferenced here, so the caller
            // must pass a context that has a current project and a current user.
            filter.UserId = userContext.User.Entity.Id;

            // Each distinct key is visited once, in collection order. When two keys write the same
            // property, the later key wins. For example, the plain created-date key and another
            // key with the same prefix both write CreatedAfter.
            foreach (string key in filterValues.Keys)
            {
                switch (key.ToEnum<ItemAttributeVisibility>())
                {
                    case ItemAttributeVisibility.ProjectId:
                        // Posted lists are comma separated, and the filter stores them pipe
                        // separated. For example "3,7" becomes "3|7".
                        filter.Projects = filterValues[key].Replace(',', '|');
                        // Each list key can have a companion "not_" key that inverts the match.
                        // When the companion is absent, its null value goes to ToBool.
                        filter.ProjectsNot = filterValues["not_" + key.ToString()].ToBool();
                        break;
                    // Every list attribute follows the Projects pattern. Commas are turned into
                    // pipes, and the matching "not_" key sets the inversion flag that
                    // PopulateModel later passes to the box.
                    case ItemAttributeVisibility.AffectedVersion:
                        filter.AffectedVersions = filterValues[key].Replace(',', '|');
                        filter.AffectedVersionsNot = filterValues["not_" + key.ToString()].ToBool();
                        break;
                    case ItemAttributeVisibility.Resource:
                        filter.Resources = filterValues[key].Replace(',', '|');
                        filter.ResourcesNot = filterValues["not_" + key.ToString()].ToBool();
                        break;
                    case ItemAttributeVisibility.Components:
                        filter.Components = filterValues[key].Replace(',', '|');
                        filter.ComponentsNot = filterValues["not_" + key.ToString()].ToBool();
                        break;
                    case ItemAttributeVisibility.Versions:
                        filter.Versions = filterValues[key].Replace(',', '|');
                        filter.VersionsNot = filterValues["not_" + key.ToString()].ToBool();
                        break;
                    case ItemAttributeVisibility.Priority:
                        filter.Priorities = filterValues[key].Replace(',', '|');
                        filter.PrioritiesNot = filterValues["not_" + key.ToString()].ToBool();
                        break;
                    case ItemAttributeVisibility.Resolution:
                        filter.Resolutions = filterValues[key].Replace(',', '|');
                        filter.ResolutionsNot = filterValues["not_" + key.ToString()].ToBool();
                        break;
                    case ItemAttributeVisibility.Severity:
                        filter.Severities = filterValues[key].Replace(',', '|');
                        filter.SeveritiesNot = filterValues["not_" + key.ToString()].ToBool();
                        break;
                    case ItemAttributeVisibility.Status:
                        filter.Statuses = filterValues[key].Replace(',', '|');
                        filter.StatusesNot = filterValues["not_" + key.ToString()].ToBool();
                        break;
                    case ItemAttributeVisibility.Type:
                        filter.Types = filterValues[key].Replace(',', '|');
                        filter.TypesNot = filterValues["not_" + key.ToString()].ToBool();
                        break;
                    case ItemAttributeVisibility.Organization:
                        filter.Organizations = filterValues[key].Replace(',', '|');
                        filter.OrganizationsNot = filterValues["not_" + key.ToString()].ToBool();
                        break;
                    case ItemAttributeVisibility.ID:
                        // Item ids are stored exactly as posted, without turning commas into
                        // pipes. The text goes straight into the ID text box later.
                        filter.Issues = filterValues[key];
                        break;
                    case ItemAttributeVisibility.ReportedBy:
                        // Reporters and watchers are kept as parsed entry lists rather than pipe
                        // strings, which is why later code counts them instead of calling
                        // HasValue.
                        filter.ReportedBy = filterValues[key].Replace(',', '|').SplitEntries(-2);
                        filter.ReportedByNot = filterValues["not_" + key.ToString()].ToBool();
                        break;
                    case ItemAttributeVisibility.Watchers:
                        // Watchers have no "not_" key read for them, so a watcher filter cannot be
                        // inverted through the posted values.
                        filter.Watchers = filterValues[key].Replace(',', '|').SplitEntries(-2);
                        break;
                    case ItemAttributeVisibility.InitialClosedDate:
                        // The plain key fills only the lower closed bound. The upper bound,
                        // FinalClosedDate, comes from a "_to" key in the default branch.
                        filter.InitialClosedDate = filterValues[key];
                        break;
                    case ItemAttributeVisibility.InitialCreatedDate:
                        // The plain attribute key fills the lower bound. Any other key that starts
                        // with the same name but does not end in "_to" also writes CreatedAfter in
                        // the branch below.
                        filter.CreatedAfter = filterValues[key];
                        break;
                    case ItemAttributeVisibility.InitialRevisedDate:
                        // Revised dates follow the created-date rule: the plain key sets only the
                        // lower bound, RevisedAfter.
                        filter.RevisedAfter = filterValues[key];
                        break;
                    case ItemAttributeVisibility.InitialDueDate:
                        filter.InitialDueDate = filterValues[key];
                        break;
                    case ItemAttributeVisibility.TimeLoggedAfter:
                        // TimeLoggedAfter holds the lower bound. TimeLoggedBefore is set only from
                        // a "_to" key in the default branch.
                        filter.TimeLoggedAfter = filterValues[key];
                        break;
                    case ItemAttributeVisibility.TimeLogger:
                        // The logger list is stored pipe separated and has no inversion flag.
                        // PopulateModel matches this by not allowing the logger box to be
                        // inverted.
                        filter.TimeLoggedBy = filterValues[key].Replace(',', '|');
                        break;
                    case ItemAttributeVisibility.TimeType:
                        filter.TimeTypes = filterValues[key].Replace(',', '|');
                        // Time types do read their "not_" key, unlike time loggers, so their box
                        // can be inverted.
                        filter.TimeTypesNot = filterValues["not_" + key.ToString()].ToBool();
                        break;
                    case ItemAttributeVisibility.InitialResolvedDate:
                        filter.InitialResolvedDate = filterValues[key];
                        break;
                    case ItemAttributeVisibility.InitialStartDate:
                        filter.InitialStartDate = filterValues[key];
                        break;
                    case ItemAttributeVisibility.PointsFrom:
                        // ToInt turns the posted text into the nullable PointsFrom. PopulateModel
                        // treats any non-null value as an active points filter.
                        filter.PointsFrom = filterValues[key].ToInt();
                        break;
                    case ItemAttributeVisibility.Visibility:
                        // Visibility follows the list pattern and has its own "not_" flag.
                        filter.Visibility = filterValues[key].Replace(',', '|');
                        filter.VisibilityNot = filterValues["not_" + key.ToString()].ToBool();
                        break;
                    case ItemAttributeVisibility.Source:
                        // Source and Repeat are kept as empty strings rather than null when the
                        // posted value is missing.
                        filter.Source = filterValues[key] ?? string.Empty;
                        break;
                    case ItemAttributeVisibility.Repeat:
                        // Repeat keeps an empty string for a missing value, the same as Source.
                        filter.Repeat = filterValues[key] ?? string.Empty;
                        break;
                    // Upper bounds for points and time logged come from "_to" keys handled in the
                    // default branch. They are not read from the PointsTo and TimeLoggedBefore
                    // names listed here.
                    case ItemAttributeVisibility.RepeatingPeriod:
                    case ItemAttributeVisibility.Repeats:
                    case ItemAttributeVisibility.RepeatingEvery:
                    case ItemAttributeVisibility.Repeating:
                    case ItemAttributeVisibility.IssueStartDate:
                    case ItemAttributeVisibility.IssueTargetDate:
                    case ItemAttributeVisibility.Elapsed:
                    case ItemAttributeVisibility.SLATimeline:
                    case ItemAttributeVisibility.TimeLoggedBefore:
                    case ItemAttributeVisibility.RelatedItems:
                    case ItemAttributeVisibility.TimeLogged:
                    case ItemAttributeVisibility.Reminders:
                    case ItemAttributeVisibility.Email:
                    case ItemAttributeVisibility.PointsTo:
                    case ItemAttributeVisibility.Comments:
                        // These attributes are accepted as keys but never set anything on the
                        // filter.
                        break;
                    default:
                        // The custom field test runs before the date prefixes, so a custom field
                        // key is never read as a system range bound.
                        if (key.IsCustomField())
                        {
                            // The inversion flag is read from "not_" plus the full custom field
                            // key and passed in with the key.
                            SetCustomFieldFilter(key, filterValues, filter, filterValues["not_" + key.ToString()].ToBool());
                        }
                        else if (key.StartsWith(ItemAttributeVisibility.InitialCreatedDate.ToString(), StringComparison.InvariantCultureIgnoreCase)
                            && filterValues[key].HasValue())
                        {
                            // A range arrives as two keys: the attribute name for the lower bound
                            // and a key ending in "_to" for the upper bound. Empty values are
                            // skipped by the HasValue test, so an empty bound leaves the earlier
                            // value in place.
                            if (key.EndsWith("_to", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // A key such as "InitialCreatedDate_to" sets the upper created
                                // bound. Both the prefix test and the suffix test ignore case, so
                                // "initialcreateddate_TO" is read the same way.
                                filter.CreatedBefore = filterValues[key];
                            }
                            else
                            {
                                // Any other key with this prefix and a value, whatever its suffix,
                                // is read as the lower bound. It overwrites whatever the plain
                                // attribute key wrote earlier.
                                filter.CreatedAfter = filterValues[key];
                            }
                        }
                        else if (key.StartsWith(ItemAttributeVisibility.InitialRevisedDate.ToString(), StringComparison.InvariantCultureIgnoreCase)
                            && filterValues[key].HasValue())
                        {
                            if (key.EndsWith("_to", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // A revised-date key ending in "_to" fills RevisedBefore.
                                filter.RevisedBefore = filterValues[key];
                            }
                            else
                            {
                                // Other revised-date keys with a value fill RevisedAfter, and the
                                // key read last wins.
                                filter.RevisedAfter = filterValues[key];
                            }
                        }
                        else if (key.StartsWith(ItemAttributeVisibility.InitialClosedDate.ToString(), StringComparison.InvariantCultureIgnoreCase)
                            && filterValues[key].HasValue())
                        {
                            if (key.EndsWith("_to", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The closed range uses InitialClosedDate as its lower bound and
                                // FinalClosedDate as its upper bound, and PopulateModel reads it
                                // back as that pair.
                                filter.FinalClosedDate = filterValues[key];
                            }
                            else
                            {
                                filter.InitialClosedDate = filterValues[key];
                            }
                        }
                        else if (key.StartsWith(ItemAttributeVisibility.InitialResolvedDate.ToString(), StringComparison.InvariantCultureIgnoreCase)
                            && filterValues[key].HasValue())
                        {
                            if (key.EndsWith("_to", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Resolved, start and due dates use the same Initial and Final
                                // pairing as closed dates.
                                filter.FinalResolvedDate = filterValues[key];
                            }
                            else
                            {
                                filter.InitialResolvedDate = filterValues[key];
                            }
                        }
                        else if (key.StartsWith(ItemAttributeVisibility.InitialStartDate.ToString(), StringComparison.InvariantCultureIgnoreCase)
                            && filterValues[key].HasValue())
                        {
                            if (key.EndsWith("_to", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // This is the upper start bound. PopulateModel shows the start box
                                // when either end of the range is set.
                                filter.FinalStartDate = filterValues[key];
                            }
                            else
                            {
                                filter.InitialStartDate = filterValues[key];
                            }
                        }
                        else if (key.StartsWith(ItemAttributeVisibility.InitialDueDate.ToString(), StringComparison.InvariantCultureIgnoreCase)
                            && filterValues[key].HasValue())
                        {
                            if (key.EndsWith("_to", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // This is the upper due bound. GetFilterBox and PopulateModel both
                                // pass it as the to slot of the due box.
                                filter.FinalDueDate = filterValues[key];
                            }
                            else
                            {
                                filter.InitialDueDate = filterValues[key];
                            }
                        }
                        else if (key.StartsWith(ItemAttributeVisibility.TimeLoggedAfter.ToString(), StringComparison.InvariantCultureIgnoreCase)
                            && filterValues[key].HasValue())
                        {
                            if (key.EndsWith("_to", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Time logged keys use the TimeLoggedAfter prefix for both ends.
                                // The "_to" form fills TimeLoggedBefore.
                                filter.TimeLoggedBefore = filterValues[key];
                            }
                            else
                            {
                                filter.TimeLoggedAfter = filterValues[key];
                            }
                        }
                        else if (key.StartsWith(ItemAttributeVisibility.PointsFrom.ToString(), StringComparison.InvariantCultureIgnoreCase)
                            && filterValues[key].HasValue())
                        {
                            // The points range uses the same "_to" rule, and both ends are parsed
                            // as integers.
                            if (key.EndsWith("_to", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The upper points bound arrives only through this key. For
                                // example, "PointsFrom_to=8" sets PointsTo to 8, and
                                // GetPointsFilter shows it in the To slot.
                                filter.PointsTo = filterValues[key].ToInt();
                            }
                            else
                            {
                                filter.PointsFrom = filterValues[key].ToInt();
                            }
                        }
                        else if (key == "Sort")
                        {
                            // Sort is compared with ==, so unlike the option keys below, its name
                            // must match case exactly.
                            string sortval = filterValues[key];
                            if (sortval.HasValue())
                            {
                                // The sort value alternates field and direction, e.g.
                                // "Status|0|Priority|1". Empty entries are dropped, so a trailing
                                // pipe does no harm.
                                var parts = sortval.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                                // builder collects the field names and builder1 collects their
                                // stored directions. Both are written in the same order, so entry
                                // n of one belongs to entry n of the other.
                                var builder = new StringBuilder();
                                var builder1 = new StringBuilder();
                                // The loop reads the parts two at a time, taking a field name and
                                // then its direction.
                                for (var i = 0; i < parts.Length; i += 2)
                                {
                                    builder.Append(parts[i]);
                                    builder.Append('|');
                                    // Direction "0" is stored as 1 and any other value as 2. Both
                                    // strings end with a pipe, e.g. SortField "Status|Priority|"
                                    // and SortOrder "1|2|". PopulateModel maps these back to 0 and
                                    // 1.
                                    builder1.Append(parts[i + 1] == "0" ? 1 : 2);
                                    builder1.Append('|');
                                }

                                // Both strings replace any earlier sort. An empty Sort value skips
                                // this block and leaves the defaults in place.
                                filter.SortField = builder.ToString();
                                filter.SortOrder = builder1.ToString();
                            }
                        }
                        else if (string.Compare(key, "IncludeClosedItems", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // The option keys from here on are compared without regard to case and
                            // parsed with ToBool.
                            filter.IncludeClosed = filterValues[key].ToBool();
                        }
                        else if (string.Compare(key, "GroupDependencies", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            filter.GroupDependencies = filterValues[key].ToBool();
                        }
                        else if (string.Compare(key, "GroupDependenciesOpen", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // GroupDependenciesOpen is read separately from GroupDependencies, and
                            // each flag can be set without the other.
                            filter.GroupDependenciesOpen = filterValues[key].ToBool();
                        }
                        else if (string.Compare(key, "Sequence", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // SLA and sequenced display exclude each other. Any other value turns
                            // both off.
                            if (filterValues[key].Equals("ShowSLA", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // With "ShowSLA" the SLA flag is set. PopulateModel shows it only
                                // when the SLA attribute is visible to the user.
                                filter.ShowSLA = true;
                                filter.ShowSequenced = false;
                            }
                            else if (filterValues[key].Equals("ShowSequenced", StringComparison.InvariantCultureIgnoreCase))
                            {
                                filter.ShowSLA = false;
                                filter.ShowSequenced = true;
                            }
                            else
                            {
                                // Any other Sequence value, such as an empty one, clears both
                                // flags.
                                filter.ShowSLA = false;
                                filter.ShowSequenced = false;
                            }
                        }
                        else if (string.Compare(key, "ShowSequenced", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // A separate ShowSequenced key can still set the flag after Sequence
                            // has been read. The final value depends on the order of the keys in
                            // the collection.
                            filter.ShowSequenced = filterValues[key].ToBool();
                        }
                        else if (string.Compare(key, "SequencedOpen", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // SequencedOpen is stored on its own and appears in the options
                            // summary that PopulateModel builds.
                            filter.SequencedOpen = filterValues[key].ToBool();
                        }
                        else if (string.Compare(key, "Display", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // Display picks one of the standard preset filters by enum name or
                            // value.
                            filter.SystemFilter = filterValues[key].ToEnum<IssuesFilter.SystemFilterTypes>();
                        }
                        else if (string.Compare(key, "DisplayMode", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // DisplayMode is parsed into the grid display enum. PopulateModel
                            // copies it to the model from the untransformed filter.
                            filter.DisplayMode = filterValues[key].ToEnum<IssuesFilter.GridDisplayMode>();
                        }
                        else if (key.StartsWith(ItemAttributeVisibility.ID.ToString(), StringComparison.InvariantCultureIgnoreCase)
                            && filterValues[key].HasValue())
                        {
                            // Keys that start with the ID name fill the item list when they carry
                            // a value. The exact attribute key is already handled by its enum case
                            // above.
                            filter.Issues = filterValues[key];
                        }
                        else if (key.StartsWith(ResourceKeys.Keywords, StringComparison.InvariantCultureIgnoreCase)
                            && filterValues[key].HasValue())
                        {
                            // These text prefixes are tested in order, and a key is handled by the
                            // first one it starts with. Reordering them changes which property a
                            // key that shares two prefixes fills.
                            filter.SearchKeywords = filterValues[key];
                        }
                        else if (key.StartsWith(ResourceKeys.Title, StringComparison.InvariantCultureIgnoreCase)
                            && filterValues[key].HasValue())
                        {
                            filter.Title = filterValues[key];
                        }
                        else if (key.StartsWith(ResourceKeys.Description, StringComparison.InvariantCultureIgnoreCase)
                            && filterValues[key].HasValue())
                        {
                            filter.Description = filterValues[key];
                        }
                        else if (key.StartsWith(ResourceKeys.Comments, StringComparison.InvariantCultureIgnoreCase)
                            && filterValues[key].HasValue())
                        {
                            filter.Comments = filterValues[key];
                        }
                        else if (key.StartsWith(ResourceKeys.Source, StringComparison.InvariantCultureIgnoreCase)
                            && filterValues[key].HasValue())
                        {
                            // Unlike the Source enum case, which stores an empty string for a
                            // missing value, this branch sets Source only when the value is
                            // non-empty.
                            filter.Source = filterValues[key];
                        }
                        else if (key.StartsWith(ResourceKeys.Repeat, StringComparison.InvariantCultureIgnoreCase)
                            && filterValues[key].HasValue())
                        {
                            filter.Repeat = filterValues[key];
                        }
                        else if (key.Equals(ItemAttributeVisibility.Watchers.ToString() + "-email", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // EmailWatchers keeps the posted text as it is. GetFollowersFilter
                            // shows it as the caption when the only selected watcher has id 0.
                            filter.EmailWatchers = filterValues[key];
                        }
                        else if (userContext.Config.TemporarlSupported
                             && key.Equals("asofdatetime-asofdatetime", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The as-of key is read only when the configuration flag is on.
                            // Otherwise it drops out like any other unmatched key, which the
                            // method ignores.
                            filter.AsOf = filterValues[key];
                        }

                        break;
                }
            }

            // The filter is returned untransformed. AggregateTypes and PopulateModel call
            // TransformFilter themselves.
            return filter;
        }

        /// <summary>
        /// Turns one custom field key into an entry in CustomFieldsAcrossTemplates. Nothing is
        /// added when the key yields no ids.
        /// </summary>
        private static void SetCustomFieldFilter(string key, NameValueCollection filterValues, IssuesFilter filter, bool notFilter)
        {
            // origKey receives the field's type code, which selects the branch below.
            string origKey;
            bool isFromField;

            // Breaks the key into its pipe-joined ids and its type code. isFromField tells which
            // end of a numeric or date range the key holds.
            var value = key.GetCustomFieldDetails(out origKey,out isFromField);

            // The ids are normalised to a pipe-delimited string. This string is the pair key for
            // range and text values, so both ends of one range find the same entry.
            var ids = value.SplitEntries();
            // For example, ids 12 and 15 give delim "12|15", which the range and text branches use
            // as the pair key.
            var delim = ids.ToDelimited("|");
            // If no ids can be read from the key, nothing is added and the posted value is
            // dropped.
            if (ids.Count > 0)
            {
                switch (origKey)
                {
                    case "L":
                    case "C":
                    case "U":
                    case "V":
                    case "M":
                        // List-like fields keep every posted value for the key, joined with pipes,
                        // not just the first.
                        var values = filterValues.GetValues(key).ToDelimited("|");
                        // notFilter comes from the caller's "not_" lookup. It is applied only to
                        // the list-like types in this branch.
                        if (notFilter)
                        {
                            // The "~!" prefix marks an inverted match. GetCustomFieldFilter reads
                            // this prefix back to set the picklist's not flag.
                            values = "~!" + values;
                        }
                        // List fields use the raw key value as the pair key, while range and text
                        // fields use the normalised delim.
                        filter.CustomFieldsAcrossTemplates.Add(new Pair<string, string>(value, values));
                        break;
                    case "N":
                    case "D":
                        // A missing value becomes an empty string, so the suffix and preset tests
                        // below compare plain text.
                        var filtervalue = filterValues[key] ?? string.Empty;
                        // Only keys ending in the type letter or in letter plus "_to" carry a
                        // typed bound. Other N or D keys drop through to the preset checks below.
                        if (key.EndsWith("N") || key.EndsWith("D") || key.EndsWith("N_to") || key.EndsWith("D_to"))
                        {
                            // An empty typed bound is not stored. It falls through to the preset
                            // checks, matches none of them and adds nothing.
                            if (filtervalue.HasValue())
                            {
                                // The other end of the same range may already be stored under
                                // delim, so it is looked up before anything is added.
                                var field = filter.CustomFieldsAcrossTemplates.Find(c => c.Key == delim);
                                if (field == null)
                                {
                                    if (isFromField)
                                    {
                                        // A range is stored as "low|high" in one pair. The first
                                        // bound to arrive fills its own side and leaves the other
                                        // side empty, so a lone bound gives "|x" or "y|".
                                        filter.CustomFieldsAcrossTemplates.Add(new Pair<string, string>(delim, '|' + filtervalue));
                                    }
                                    else
                                    {
                                        // A bound with isFromField false goes to the left of the
                                        // pipe. For example, 3 gives "3|".
                                        filter.CustomFieldsAcrossTemplates.Add(new Pair<string, string>(delim, filtervalue + '|'));
                                    }
                                }
                                else if (field.Value == "-|1" || field.Value == "-|2" || field.Value == "-|3")
                                {
                                    // A preset already stored under delim is replaced outright by
                                    // the typed bound, so a typed value takes the place of Any,
                                    // Populated or Empty.
                                    if (isFromField)
                                    {
                                        field.Value = '|' + filtervalue;
                                    }
                                    else
                                    {
                                        field.Value = filtervalue + '|';
                                    }
                                }
                                else
                                {
                                    // When a half-filled pair exists, a from bound is appended
                                    // after the pipe. For example, "3|" followed by 9 gives "3|9".
                                    if (isFromField)
                                    {
                                        // The second bound completes the pair. For example, "|20"
                                        // followed by a bound of 5 from the other key becomes
                                        // "5|20".
                                        field.Value += filtervalue;
                                    }
                                    else
                                    {
                                        // The other kind of bound is put in front, which keeps it
                                        // to the left of the pipe.
                                        field.Value = filtervalue + field.Value;
                                    }
                                }

                                // Returning here keeps a typed bound from also being checked
                                // against the preset codes.
                                return;
                            }
                        }

                        // The codes "-|1", "-|2" and "-|3" are the same preset ids that
                        // GetDateFilter and GetTextFilter offer as list items. Any other untyped
                        // value adds nothing.
                        if (filtervalue == "-|1")
                        {
                            // Presets are added as new pairs without looking for an existing pair
                            // under delim.
                            filter.CustomFieldsAcrossTemplates.Add(new Pair<string, string>(delim, "-|1"));
                        }
                        else if (filtervalue == "-|2")
                        {
                            filter.CustomFieldsAcrossTemplates.Add(new Pair<string, string>(delim, "-|2"));
                        }
                        else if (filtervalue == "-|3")
                        {
                            filter.CustomFieldsAcrossTemplates.Add(new Pair<string, string>(delim, "-|3"));
                        }

                        break;
                    // Check fields do not use notFilter. Their value is stored under delim.
                    case "Y":
                        // Check-type values are posted comma separated and stored pipe separated.
                        filter.CustomFieldsAcrossTemplates.Add(new Pair<string, string>(delim, filterValues[key].Replace(',', '|')));
                        break;
                    case "A":
                    case "R":
                    case "T":
                    default:
                        // Text fields, and any type code not listed above, end up here. A missing
                        // value becomes an empty string.
                        var textvalue = filterValues[key] ?? string.Empty;
                        // A free-text value is kept only for keys ending in "T" and only when it
                        // is non-empty. Otherwise just the preset codes are recognised.
                        if (key.EndsWith("T") && textvalue.HasValue())
                        {
                            // The posted text is stored as is. A text that happens to equal a
                            // preset code is therefore kept as text when the key ends in "T".
                            filter.CustomFieldsAcrossTemplates.Add(new Pair<string, string>(delim, filterValues[key]));
                        }
                        else if (textvalue == "-|1")
                        {
                            // For keys not ending in "T", only the three preset codes add a pair,
                            // and any other text is dropped.
                            filter.CustomFieldsAcrossTemplates.Add(new Pair<string, string>(delim, "-|1"));
                        }
                        else if (textvalue == "-|3")
                        {
                            filter.CustomFieldsAcrossTemplates.Add(new Pair<string, string>(delim, "-|3"));
                        }
                        else if (textvalue == "-|2")
                        {
                            filter.CustomFieldsAcrossTemplates.Add(new Pair<string, string>(delim, "-|2"));
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// The caption is the localized name of the attribute, and the pair key is the attribute's
        /// enum name.
        /// </summary>
        public static Pair<string, string> GetField(UserContext userContext, ItemAttributeVisibility field)
        {
            return GetField(field, LocalizationHelper.FromAttributeToResource(userContext, field));
        }

        /// <summary>
        /// The key is what the client posts back when the field is added, and the caption is the
        /// value AvailableFields is sorted by.
        /// </summary>
        public static Pair<string, string> GetField(ItemAttributeVisibility field, string caption)
        {
            return new Pair<string, string>(field.ToString(), caption);
        }

        /// <summary>
        /// Fills the filter panel model. A field the user may see goes either into Fields, with its
        /// current selection, or into AvailableFields, which lists what can still be added. A field
        /// the user may not see goes into neither.
        /// </summary>
        public static InstantItemFilterModel PopulateModel(InstantItemFilterModel model, IssuesFilter filter, IssuesFilter transformedFilter, PermissionsManager permissionsManager, ItemFilterManager filterManager, List<ScreenField> fields, bool recalcCustomFields = true)
        {
            // The filter is transformed only when the caller has not already done so. This avoids
            // a second transform when the caller supplies a result it already has.
            if (transformedFilter == null || !transformedFilter.Tranformed)
            {
                // Every later check in this method reads this transformed result. The raw filter
                // is read only where a step names it.
                transformedFilter = filterManager.TransformFilter(filter);
            }

            // These project ids go to every permission check below, so visibility is judged over
            // all projects the transformed filter covers.
            var projIds = transformedFilter.ProjectsIn;

            // The indexer stores the visibility flag per attribute, and each block below reads the
            // flag back to decide whether to build its box.
            model[ItemAttributeVisibility.Components] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.Components, projIds);
            // Each visible list attribute follows the same rule. A stored selection gives a box in
            // Fields, and no selection gives an entry in AvailableFields.
            if (model[ItemAttributeVisibility.Components])
            {
                // The selection is tested on the transformed filter, so a value that the transform
                // supplies also makes the box appear.
                if (transformedFilter.Components.HasValue())
                {
                    model.Fields.Add(GetComponentsFilter(filterManager, transformedFilter));
                }
                else
                {
                    // Components take their caption from a named resource key instead of the
                    // attribute resource that GetField's other overload uses.
                    model.AvailableFields.Add(GetField(ItemAttributeVisibility.Components, LocalizationHelper.GetResource( filterManager.UserContext, ResourceKeys.Components)));
                }
            }

            model[ItemAttributeVisibility.Versions] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.Versions, projIds);
            if (model[ItemAttributeVisibility.Versions])
            {
                if (transformedFilter.Versions.HasValue())
                {
                    model.Fields.Add(GetVersionsFilter(filterManager, transformedFilter));
                }
                else
                {
                    model.AvailableFields.Add(GetField(ItemAttributeVisibility.Versions, LocalizationHelper.GetResource( filterManager.UserContext, ResourceKeys.Versions)));
                }
            }

            model[ItemAttributeVisibility.AffectedVersion] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.AffectedVersion, projIds);
            if (model[ItemAttributeVisibility.AffectedVersion])
            {
                if (transformedFilter.AffectedVersions.HasValue())
                {
                    model.Fields.Add(GetAffectedVersionsFilter(filterManager, transformedFilter));
                }
                else
                {
                    // Affected versions use the attribute's own localized name as their caption.
                    model.AvailableFields.Add(GetField(filterManager.UserContext, ItemAttributeVisibility.AffectedVersion));
                }
            }

            model[ItemAttributeVisibility.Resource] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.Resource, projIds);
            if (model[ItemAttributeVisibility.Resource])
            {
                if (transformedFilter.Resources.HasValue())
                {
                    model.Fields.Add(GetResourcesFilter(filterManager, transformedFilter));
                }
                else
                {
                    // The caption uses ResourceKeys.Resources, the same caption GetResourcesFilter
                    // gives the box, so the entry and the box look the same.
                    model.AvailableFields.Add(GetField(ItemAttributeVisibility.Resource, LocalizationHelper.GetResource(  filterManager.UserContext, ResourceKeys.Resources)));
                }
            }

            model[ItemAttributeVisibility.Type] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.Type, projIds);
            if (model[ItemAttributeVisibility.Type])
            {
                // Types and Organizations test the untransformed filter for a selection, while the
                // box itself is built from the transformed one.
                if (filter.Types.HasValue())
                {
                    // The Types box is filled from the transformed filter, even though the
                    // untransformed value decided whether it is shown.
                    model.Fields.Add(GetTypesFilter(filterManager, transformedFilter));
                }
                else
                {
                    model.AvailableFields.Add(GetField(filterManager.UserContext, ItemAttributeVisibility.Type));
                }
            }

            model[ItemAttributeVisibility.Organization] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.Organization, projIds);
            if (model[ItemAttributeVisibility.Organization])
            {
                if (filter.Organizations.HasValue())
                {
                    model.Fields.Add(GetOrganizationsFilter(filterManager, transformedFilter));
                }
                else
                {
                    model.AvailableFields.Add(GetField(filterManager.UserContext, ItemAttributeVisibility.Organization));
                }
            }

            model[ItemAttributeVisibility.Priority] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.Priority, projIds);
            if (model[ItemAttributeVisibility.Priority])
            {
                if (transformedFilter.Priorities.HasValue())
                {
                    model.Fields.Add(GetPrioritiesFilter(filterManager, transformedFilter));
                }
                else
                {
                    model.AvailableFields.Add(GetField(filterManager.UserContext, ItemAttributeVisibility.Priority));
                }
            }

            model[ItemAttributeVisibility.Severity] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.Severity, projIds);
            if (model[ItemAttributeVisibility.Severity])
            {
                if (transformedFilter.Severities.HasValue())
                {
                    model.Fields.Add(GetSeveritiesFilter(filterManager, transformedFilter));
                }
                else
                {
                    model.AvailableFields.Add(GetField(filterManager.UserContext, ItemAttributeVisibility.Severity));
                }
            }

            model[ItemAttributeVisibility.Status] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.Status, projIds);
            if (model[ItemAttributeVisibility.Status])
            {
                if (transformedFilter.Statuses.HasValue())
                {
                    model.Fields.Add(GetStatusesFilter(filterManager, transformedFilter));
                }
                else
                {
                    model.AvailableFields.Add(GetField(filterManager.UserContext, ItemAttributeVisibility.Status));
                }
            }

            model[ItemAttributeVisibility.Resolution] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.Resolution, projIds);
            if (model[ItemAttributeVisibility.Resolution])
            {
                if (transformedFilter.Resolutions.HasValue())
                {
                    model.Fields.Add(GetResolutionsFilter(filterManager, transformedFilter));
                }
                else
                {
                    model.AvailableFields.Add(GetField(filterManager.UserContext, ItemAttributeVisibility.Resolution));
                }
            }

            model[ItemAttributeVisibility.InitialCreatedDate] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.InitialCreatedDate, projIds);
            if (model[ItemAttributeVisibility.InitialCreatedDate])
            {
                // A range with only one end set still counts as an active filter.
                if (transformedFilter.CreatedAfter.HasValue() || transformedFilter.CreatedBefore.HasValue())
                {
                    // Created and revised dates pass false for Populated and Empty. The closed,
                    // resolved, start and due boxes below pass true.
                    model.Fields.Add(GetDateFilter(filterManager.UserContext, ItemAttributeVisibility.InitialCreatedDate, transformedFilter.CreatedAfter, transformedFilter.CreatedBefore, false));
                }
                else
                {
                    model.AvailableFields.Add(GetField(filterManager.UserContext, ItemAttributeVisibility.InitialCreatedDate));
                }
            }

            model[ItemAttributeVisibility.InitialRevisedDate] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.InitialRevisedDate, projIds);
            if (model[ItemAttributeVisibility.InitialRevisedDate])
            {
                if (transformedFilter.RevisedAfter.HasValue() || transformedFilter.RevisedBefore.HasValue())
                {
                    model.Fields.Add(GetDateFilter(filterManager.UserContext, ItemAttributeVisibility.InitialRevisedDate, transformedFilter.RevisedAfter, transformedFilter.RevisedBefore, false));
                }
                else
                {
                    model.AvailableFields.Add(GetField(filterManager.UserContext, ItemAttributeVisibility.InitialRevisedDate));
                }
            }

            model[ItemAttributeVisibility.InitialClosedDate] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.InitialClosedDate, projIds);
            if (model[ItemAttributeVisibility.InitialClosedDate])
            {
                if (transformedFilter.InitialClosedDate.HasValue() || transformedFilter.FinalClosedDate.HasValue())
                {
                    // Closed dates map InitialClosedDate to the from slot and FinalClosedDate to
                    // the to slot, the same pair GetFilter fills.
                    model.Fields.Add(GetDateFilter(filterManager.UserContext, ItemAttributeVisibility.InitialClosedDate, transformedFilter.InitialClosedDate, transformedFilter.FinalClosedDate, true));
                }
                else
                {
                    model.AvailableFields.Add(GetField(filterManager.UserContext, ItemAttributeVisibility.InitialClosedDate));
                }
            }

            model[ItemAttributeVisibility.InitialResolvedDate] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.InitialResolvedDate, projIds);
            if (model[ItemAttributeVisibility.InitialResolvedDate])
            {
                if (transformedFilter.InitialResolvedDate.HasValue() || transformedFilter.FinalResolvedDate.HasValue())
                {
                    model.Fields.Add(GetDateFilter(filterManager.UserContext, ItemAttributeVisibility.InitialResolvedDate, transformedFilter.InitialResolvedDate, transformedFilter.FinalResolvedDate, true));
                }
                else
                {
                    model.AvailableFields.Add(GetField(filterManager.UserContext, ItemAttributeVisibility.InitialResolvedDate));
                }
            }

            model[ItemAttributeVisibility.InitialStartDate] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.InitialStartDate, projIds);
            if (model[ItemAttributeVisibility.InitialStartDate])
            {
                if (transformedFilter.InitialStartDate.HasValue() || transformedFilter.FinalStartDate.HasValue())
                {
                    model.Fields.Add(GetDateFilter(filterManager.UserContext, ItemAttributeVisibility.InitialStartDate, transformedFilter.InitialStartDate, transformedFilter.FinalStartDate, true));
                }
                else
                {
                    model.AvailableFields.Add(GetField(filterManager.UserContext, ItemAttributeVisibility.InitialStartDate));
                }
            }

            model[ItemAttributeVisibility.InitialDueDate] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.InitialDueDate, projIds);
            if (model[ItemAttributeVisibility.InitialDueDate])
            {
                if (transformedFilter.InitialDueDate.HasValue() || transformedFilter.FinalDueDate.HasValue())
                {
                    model.Fields.Add(GetDateFilter(filterManager.UserContext, ItemAttributeVisibility.InitialDueDate, transformedFilter.InitialDueDate, transformedFilter.FinalDueDate, true));
                }
                else
                {
                    model.AvailableFields.Add(GetField(filterManager.UserContext, ItemAttributeVisibility.InitialDueDate));
                }
            }

            model[ItemAttributeVisibility.TimeLoggedAfter] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.TimeLoggedAfter, projIds);
            if (model[ItemAttributeVisibility.TimeLoggedAfter])
            {
                if (transformedFilter.TimeLoggedAfter.HasValue() || transformedFilter.TimeLoggedBefore.HasValue())
                {
                    var item = GetDateFilter(filterManager.UserContext, ItemAttributeVisibility.TimeLoggedAfter, transformedFilter.TimeLoggedAfter, transformedFilter.TimeLoggedBefore, false);
                    // The time-logged date box is keyed by TimeLoggedAfter but captioned as time
                    // logged.
                    item.Caption = filterManager.UserContext.GetResource(ResourceKeys.TimeLogged);
                    model.Fields.Add(item);
                }
                else
                {
                    // The available entry keeps the TimeLoggedAfter key but shows the time logged
                    // caption, matching the box built above.
                    model.AvailableFields.Add(GetField(ItemAttributeVisibility.TimeLoggedAfter, filterManager.UserContext.GetResource(ResourceKeys.TimeLogged)));
                }

                // The time logger and time type boxes exist only when the time-logged attribute is
                // visible.
                if (transformedFilter.TimeLoggedBy.HasValue())
                {
                    // GetTimeLoggers builds the logger list from the transformed filter.
                    var users = filterManager.GetTimeLoggers(transformedFilter);
                    // Entries with id "0" are removed from the logger list before the box is
                    // built.
                    users.RemoveAll(l => l.ItemId == 0.ToString());
                    // Loggers pass false for both inversion arguments. This matches GetFilter,
                    // which reads no "not_" key for them.
                    model.Fields.Add(GetFilter(filterManager.UserContext, users, false, false, ItemAttributeVisibility.TimeLogger, LocalizationHelper.GetResource( filterManager.UserContext, ResourceKeys.TimeLogger)));
                }
                else
                {
                    model.AvailableFields.Add(GetField(ItemAttributeVisibility.TimeLogger, filterManager.UserContext.GetResource(ResourceKeys.TimeLogger)));
                }

                if (transformedFilter.TimeTypes.HasValue())
                {
                    var timeTypes = filterManager.GetTimeTypes(transformedFilter);
                    // Time types can be inverted, and the box carries the stored TimeTypesNot
                    // flag.
                    model.Fields.Add(GetFilter(filterManager.UserContext, timeTypes, transformedFilter.TimeTypesNot, true,
                        ItemAttributeVisibility.TimeType, LocalizationHelper.GetResource( filterManager.UserContext, ResourceKeys.TimeType)));
                }
                else
                {
                    model.AvailableFields.Add(GetField(ItemAttributeVisibility.TimeType, filterManager.UserContext.GetResource(ResourceKeys.TimeType)));
                }
            }

            // Item ids and keywords are added without a permission check, so they are always
            // present in one list or the other.
            if (transformedFilter.Issues.HasValue())
            {
                // The item box is a text box named after the ID attribute. It has no Populated or
                // Empty presets.
                model.Fields.Add(GetTextFilter(filterManager.UserContext, ItemAttributeVisibility.ID.ToString(), filterManager.UserContext.GetResource(ResourceKeys.Item), transformedFilter.Issues, false));
            }
            else
            {
                model.AvailableFields.Add(GetField(ItemAttributeVisibility.ID, filterManager.UserContext.GetResource(ResourceKeys.Item)));
            }

            if (transformedFilter.SearchKeywords.HasValue())
            {
                model.Fields.Add(GetTextFilter(filterManager.UserContext, ResourceKeys.Keywords, filterManager.UserContext.GetResource(ResourceKeys.Keywords), transformedFilter.SearchKeywords, false));
            }
            else
            {
                // The pair key is the Keywords resource key, which is what GetFilter's prefix test
                // and GetFilterBox's comparison expect back.
                model.AvailableFields.Add(new Pair<string, string>(ResourceKeys.Keywords, filterManager.UserContext.GetResource(ResourceKeys.Keywords)));
            }

            // The Title box is gated by the NameSummary attribute rather than by an attribute
            // named after the title.
            model[ItemAttributeVisibility.NameSummary] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.NameSummary, projIds);
            if (model[ItemAttributeVisibility.NameSummary])
            {
                if (transformedFilter.Title.HasValue())
                {
                    model.Fields.Add(GetTextFilter(filterManager.UserContext, ResourceKeys.Title, filterManager.UserContext.GetResource(ResourceKeys.Title), transformedFilter.Title, false));
                }
                else
                {
                    model.AvailableFields.Add(new Pair<string, string>(ResourceKeys.Title, filterManager.UserContext.GetResource(ResourceKeys.Title)));
                }
            }

            model[ItemAttributeVisibility.Description] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.Description, projIds);
            if (model[ItemAttributeVisibility.Description])
            {
                if (transformedFilter.Description.HasValue())
                {
                    model.Fields.Add(GetTextFilter(filterManager.UserContext, ResourceKeys.Description, filterManager.UserContext.GetResource(ResourceKeys.Description), transformedFilter.Description, false));
                }
                else
                {
                    model.AvailableFields.Add(new Pair<string, string>(ResourceKeys.Description, filterManager.UserContext.GetResource(ResourceKeys.Description)));
                }
            }

            model[ItemAttributeVisibility.Comments] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.Comments, projIds);
            if (model[ItemAttributeVisibility.Comments])
            {
                if (transformedFilter.Comments.HasValue())
                {
                    model.Fields.Add(GetTextFilter(filterManager.UserContext, ResourceKeys.Comments, filterManager.UserContext.GetResource(ResourceKeys.Comments), transformedFilter.Comments, false));
                }
                else
                {
                    model.AvailableFields.Add(new Pair<string, string>(ResourceKeys.Comments, filterManager.UserContext.GetResource(ResourceKeys.Comments)));
                }
            }

            model[ItemAttributeVisibility.Source] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.Source, projIds);
            if (model[ItemAttributeVisibility.Source])
            {
                if (transformedFilter.Source.HasValue())
                {
                    model.Fields.Add(GetTextFilter(filterManager.UserContext, ResourceKeys.Source, filterManager.UserContext.GetResource(ResourceKeys.Source), transformedFilter.Source, false));
                }
                else
                {
                    model.AvailableFields.Add(new Pair<string, string>(ResourceKeys.Source, filterManager.UserContext.GetResource(ResourceKeys.Source)));
                }
            }

            model[ItemAttributeVisibility.Repeat] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.Repeat, projIds);
            if (model[ItemAttributeVisibility.Repeat])
            {
                if (transformedFilter.Repeat.HasValue())
                {
                    // Repeat is the only text box in this method that passes true, which adds the
                    // Populated and Empty presets.
                    model.Fields.Add(GetTextFilter(filterManager.UserContext, ResourceKeys.Repeat, filterManager.UserContext.GetResource(ResourceKeys.Repeat), transformedFilter.Repeat, true));
                }
                else
                {
                    model.AvailableFields.Add(new Pair<string, string>(ResourceKeys.Repeat, filterManager.UserContext.GetResource(ResourceKeys.Repeat)));
                }
            }

            model[ItemAttributeVisibility.ReportedBy] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.ReportedBy, projIds);
            if (model[ItemAttributeVisibility.ReportedBy])
            {
                // ReportedBy and Watchers are entry lists, so a selection means a count above zero
                // rather than a non-empty string.
                if (transformedFilter.ReportedBy.Count > 0)
                {
                    // The autoComplete argument here is replaced inside GetUserSelectionFilter by
                    // a test on the size of the user list.
                    model.Fields.Add(GetUserSelectionFilter(filterManager, transformedFilter, transformedFilter.ReportedBy, transformedFilter.ReportedByNot, true,
                        ItemAttributeVisibility.ReportedBy.ToString(), LocalizationHelper.FromAttributeToResource(filterManager.UserContext, ItemAttributeVisibility.ReportedBy), true));
                }
                else
                {
                    model.AvailableFields.Add(GetField(filterManager.UserContext, ItemAttributeVisibility.ReportedBy));
                }
            }

            model[ItemAttributeVisibility.Watchers] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.Watchers, projIds);
            if (model[ItemAttributeVisibility.Watchers])
            {
                if (transformedFilter.Watchers.Count > 0)
                {
                    // Watchers use the followers box, which has no inversion and carries the email
                    // watchers text.
                    model.Fields.Add(GetFollowersFilter(filterManager, transformedFilter, transformedFilter.Watchers,
                        ItemAttributeVisibility.Watchers.ToString(), LocalizationHelper.FromAttributeToResource(filterManager.UserContext, ItemAttributeVisibility.Watchers), true));
                }
                else
                {
                    model.AvailableFields.Add(GetField(filterManager.UserContext, ItemAttributeVisibility.Watchers));
                }
            }

            model[ItemAttributeVisibility.PointsFrom] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.PointsFrom, projIds);
            if (model[ItemAttributeVisibility.PointsFrom])
            {
                // Points are nullable integers. Either end being set counts as an active filter.
                if (transformedFilter.PointsFrom != null || transformedFilter.PointsTo != null)
                {
                    // The points box shows From and To values. GetNumericFilter builds its
                    // caption.
                    model.Fields.Add(GetPointsFilter(filterManager, transformedFilter));
                }
                else
                {
                    model.AvailableFields.Add(GetField(filterManager.UserContext, ItemAttributeVisibility.PointsFrom));
                }
            }

            model[ItemAttributeVisibility.Visibility] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.Visibility, projIds);
            if (model[ItemAttributeVisibility.Visibility])
            {
                if (transformedFilter.Visibility.HasValue())
                {
                    model.Fields.Add(GetVisibilityFilter(filterManager, transformedFilter));
                }
                else
                {
                    model.AvailableFields.Add(GetField(ItemAttributeVisibility.Visibility, LocalizationHelper.GetResource( filterManager.UserContext, ResourceKeys.Visibility)));
                }
            }

            if (filterManager.UserContext.Config.TemporarlSupported)
            {
                // The label serves both as the box caption and as the label of each of its three
                // items.
                var label = LocalizationHelper.GetResource( filterManager.UserContext, ResourceKeys.AsOf);

                // The as-of box offers Any plus the stored value, and hides its upper bound
                // because an as-of point has only one end.
                if (transformedFilter.AsOf.HasValue())
                {
                    // Inside this branch AsOf is non-empty, so Any is marked only for the "-|1"
                    // code, while the stored value is always marked.
                    InstantItemFilterDate filterItem = GetDateFilter("asofdatetime", label, new List<ListItem>()
                    {
                        new ListItem(){ItemId="asofdatetime",ItemLabel=label,ItemText=filterManager.UserContext.GetResource(ResourceKeys.Any),IsSelected=transformedFilter.AsOf.IsEmpty() || transformedFilter.AsOf == "-|1"},
                        new ListItem(){ItemId="asofdatetime",ItemLabel=label,ItemText=transformedFilter.AsOf,IsSelected=transformedFilter.AsOf.HasValue()},
                        new ListItem(){ItemId="asofdatetime",ItemLabel=label,ItemText=string.Empty,IsSelected=false}
                    });
                    filterItem.ShowTo = false;
                    model.Fields.Add(filterItem);
                }
                else
                {
                    // The "asofdatetime" key is the name GetFilterBox checks for when this field
                    // is added.
                    model.AvailableFields.Add(new Pair<string, string>("asofdatetime", label));
                }
            }

            // customFields holds the filterable custom fields as key and caption pairs. Entries
            // matched to boxes below are removed, so only the rest are offered as available.
            var customFields = filterManager.GetCustomFields(transformedFilter);
            // Custom field boxes are built only when the projects have custom fields and the
            // filter holds values for them. The filterable list is still added to AvailableFields
            // below either way.
            if (customFields.Count > 0 && transformedFilter.HasCustomFields)
            {
                // customFieldFields collects one box for each stored pair, in the order the pairs
                // appear in the filter.
                var customFieldFields = new List<InstantItemFilterOption>();

                foreach (var cf in transformedFilter.CustomFieldsAcrossTemplates)
                {
                    // When recalcCustomFields is set, each stored key is replaced by the key
                    // GetCustomFields returns for its first id. This keeps the box tied to the
                    // current form of that field. Note that this changes the pairs inside the
                    // filter itself.
                    if (recalcCustomFields)
                    {
                        // The stored key is split into its ids, and only the first id is used for
                        // the lookup.
                        var parts = cf.Key.SplitEntries();

                        if (parts.Count > 0)
                        {
                            var collapsedField = filterManager.GetCustomFields(parts[0], transformedFilter);

                            // When no current field matches, the stored key is kept unchanged.
                            if (collapsedField != null)
                            {
                                cf.Key = collapsedField.Key;
                            }
                        }
                    }

                    // The box is built from the possibly rewritten key, so its name follows the
                    // current form of the field.
                    customFieldFields.Add(GetCustomFieldFilter(filterManager, cf.Key, transformedFilter));
                }

                foreach (var cf in customFieldFields)
                {
                    // The ids are read back out of the box name, and the loop uses them to find
                    // the filterable entry that the box stands for.
                    var ids = cf.Name.GetCustomFieldDetails();

                    var parentIds = ids.SplitEntries();
                    if (parentIds.Count > 0)
                    {
                        // The first id that matches a filterable entry decides the match, and the
                        // break stops the search there.
                        foreach (var id in parentIds)
                        {
                            // Ids appear inside filterable field keys either after the type prefix
                            // ("_12-") or between other ids ("-12-"). The trailing dash keeps 12
                            // from matching 123.
                            var orig = customFields.Find(a => a.Key.Contains(string.Concat('_', id, '-')) || a.Key.Contains(string.Concat('-', id, '-')));

                            //found on what it is dependant on, remove the duplicate
                            if (orig != null)
                            {
                                // Removing the match keeps a field from appearing both as a box
                                // and as an available entry.
                                customFields.Remove(orig);
                                // The box takes the name of the matching filterable entry, so the
                                // RemoveAll below can find it by name.
                                cf.Name = orig.Key;
                                break;
                            }
                        }
                    }
                }

                //dude we removed it from the filterable list but we jumped through the hoops to 
                //calc if it should appear in the ui, but because it has dupes show older one o as to not confuse
                //users, when we do a post back and we lookup filterable fields again it will use the correct one as that will
                //also use the latest and greatest always.
                customFields.RemoveAll(a => customFieldFields.Find(c => c.Name == a.Key) != null);

                // Custom field boxes come after all system boxes in Fields.
                model.Fields.AddRange(customFieldFields);
            }

            model.AvailableFields.AddRange(customFields);
            // Available fields are sorted by caption, ignoring case and culture, so system and
            // custom fields appear mixed in one list.
            model.AvailableFields.Sort(delegate(Pair<string, string> x, Pair<string, string> y)
                                                      {
                                                          return string.Compare(x.Value, y.Value, StringComparison.InvariantCultureIgnoreCase);
                                                      });

            // The option flags are copied from the transformed filter. They feed the summary
            // caption built further down.
            model.IncludeClosedItems = transformedFilter.IncludeClosed;
            model.GroupDependencies = transformedFilter.GroupDependencies;
            model.GroupDependenciesOpen = transformedFilter.GroupDependenciesOpen;
            model.ShowSequenced = transformedFilter.ShowSequenced;
            model.SequencedOpen = transformedFilter.SequencedOpen;
            model[ItemAttributeVisibility.ShowSLA] = permissionsManager.CanSeeAttribute(fields, ItemAttributeVisibility.ShowSLA, projIds);
            if (model[ItemAttributeVisibility.ShowSLA])
            {
                // The SLA flag is passed to the model only for users who may see the SLA
                // attribute.
                model.ShowSLA = transformedFilter.ShowSLA;
            }
            else
            {
                // Clear any SLA filter
                transformedFilter.ShowSLA = false;
                model.ShowSLA = false;
            }
            // The project box is built from the untransformed filter, unlike the other boxes.
            model.FilterProjects = GetProjectsFilter(filterManager, filter);

            // builder rebuilds the sort string that the client posts back as "Sort".
            var builder = new StringBuilder();
            // Sort fields and orders are read from the pipe strings that GetFilter stored.
            var sortFields = transformedFilter.GetSortFields();
            var sortOrders = transformedFilter.GetSortOrders();

            for (var i = 0; i < sortFields.Count; i++)
            {
                // This is the reverse of the mapping used when parsing the sort value: stored 1
                // becomes 0 and anything else becomes 1. For example, fields Status and Priority
                // with orders 1 and 2 give "Status|0|Priority|1". It assumes there are at least as
                // many sort orders as sort fields.
                builder.AppendFormat("{0}|{1}|", sortFields[i], (sortOrders[i] == 1 ? 0 : 1));
            }

            if (builder.Length > 0)
            {
                // The trailing pipe is dropped, so the string matches the form GetFilter splits.
                builder.Remove(builder.Length - 1, 1);
            }

            // With no sort fields, Sort is an empty string.
            model.Sort = builder.ToString();

            // Fifteen presets are listed, and the order of the Add calls is the order the user
            // sees.
            var systemFilters = new List<ListItem>();
            // Each preset's id is its enum number as text, and its label comes from the resource
            // "Filter" plus the enum name. Exactly one item is selected when SystemFilter matches
            // one of these presets.
            systemFilters.Add(new ListItem() { IsSelected = transformedFilter.SystemFilter == IssuesFilter.SystemFilterTypes.Simple, ItemId = ((int)IssuesFilter.SystemFilterTypes.Simple).ToString(), ItemLabel = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.Simple)), ItemText = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.Simple)) });
            systemFilters.Add(new ListItem() { IsSelected = transformedFilter.SystemFilter == IssuesFilter.SystemFilterTypes.AllThatImWatching, ItemId = ((int)IssuesFilter.SystemFilterTypes.AllThatImWatching).ToString(), ItemLabel = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.AllThatImWatching)), ItemText = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.AllThatImWatching)) });
            systemFilters.Add(new ListItem() { IsSelected = transformedFilter.SystemFilter == IssuesFilter.SystemFilterTypes.Favorites, ItemId = ((int)IssuesFilter.SystemFilterTypes.Favorites).ToString(), ItemLabel = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.Favorites)), ItemText = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.Favorites)) });
            systemFilters.Add(new ListItem() { IsSelected = transformedFilter.SystemFilter == IssuesFilter.SystemFilterTypes.InitialClosedRecently, ItemId = ((int)IssuesFilter.SystemFilterTypes.InitialClosedRecently).ToString(), ItemLabel = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.InitialClosedRecently)), ItemText = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.InitialClosedRecently)) });
            systemFilters.Add(new ListItem() { IsSelected = transformedFilter.SystemFilter == IssuesFilter.SystemFilterTypes.InitialCreatedRecently, ItemId = ((int)IssuesFilter.SystemFilterTypes.InitialCreatedRecently).ToString(), ItemLabel = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.InitialCreatedRecently)), ItemText = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.InitialCreatedRecently)) });
            systemFilters.Add(new ListItem() { IsSelected = transformedFilter.SystemFilter == IssuesFilter.SystemFilterTypes.InitialRevisedRecently, ItemId = ((int)IssuesFilter.SystemFilterTypes.InitialRevisedRecently).ToString(), ItemLabel = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.InitialRevisedRecently)), ItemText = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.InitialRevisedRecently)) });
            systemFilters.Add(new ListItem() { IsSelected = transformedFilter.SystemFilter == IssuesFilter.SystemFilterTypes.Public, ItemId = ((int)IssuesFilter.SystemFilterTypes.Public).ToString(), ItemLabel = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.Public)), ItemText = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.Public)) });
            systemFilters.Add(new ListItem() { IsSelected = transformedFilter.SystemFilter == IssuesFilter.SystemFilterTypes.Mine, ItemId = ((int)IssuesFilter.SystemFilterTypes.Mine).ToString(), ItemLabel = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.Mine)), ItemText = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.Mine)) });
            systemFilters.Add(new ListItem() { IsSelected = transformedFilter.SystemFilter == IssuesFilter.SystemFilterTypes.AssignedToMe, ItemId = ((int)IssuesFilter.SystemFilterTypes.AssignedToMe).ToString(), ItemLabel = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.AssignedToMe)), ItemText = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.AssignedToMe)) });
            systemFilters.Add(new ListItem() { IsSelected = transformedFilter.SystemFilter == IssuesFilter.SystemFilterTypes.AssignedToMyGroups, ItemId = ((int)IssuesFilter.SystemFilterTypes.AssignedToMyGroups).ToString(), ItemLabel = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.AssignedToMyGroups)), ItemText = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.AssignedToMyGroups)) });
            systemFilters.Add(new ListItem() { IsSelected = transformedFilter.SystemFilter == IssuesFilter.SystemFilterTypes.AssignedToUnassigned, ItemId = ((int)IssuesFilter.SystemFilterTypes.AssignedToUnassigned).ToString(), ItemLabel = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.AssignedToUnassigned)), ItemText = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.AssignedToUnassigned)) });
            systemFilters.Add(new ListItem() { IsSelected = transformedFilter.SystemFilter == IssuesFilter.SystemFilterTypes.ClosedByMe, ItemId = ((int)IssuesFilter.SystemFilterTypes.ClosedByMe).ToString(), ItemLabel = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.ClosedByMe)), ItemText = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.ClosedByMe)) });
            systemFilters.Add(new ListItem() { IsSelected = transformedFilter.SystemFilter == IssuesFilter.SystemFilterTypes.CustomField, ItemId = ((int)IssuesFilter.SystemFilterTypes.CustomField).ToString(), ItemLabel = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.CustomField)), ItemText = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.CustomField)) });
            systemFilters.Add(new ListItem() { IsSelected = transformedFilter.SystemFilter == IssuesFilter.SystemFilterTypes.LoggedByMe, ItemId = ((int)IssuesFilter.SystemFilterTypes.LoggedByMe).ToString(), ItemLabel = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.LoggedByMe)), ItemText = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.LoggedByMe)) });
            systemFilters.Add(new ListItem() { IsSelected = transformedFilter.SystemFilter == IssuesFilter.SystemFilterTypes.ResolvedByMe, ItemId = ((int)IssuesFilter.SystemFilterTypes.ResolvedByMe).ToString(), ItemLabel = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.ResolvedByMe)), ItemText = filterManager.UserContext.GetResource(string.Format("Filter{0}", IssuesFilter.SystemFilterTypes.ResolvedByMe)) });

            // The picklist is named by the Filter resource key and has neither inversion nor
            // autocomplete.
            model.StandardFilter = GetFilter(filterManager.UserContext, systemFilters, false, false, ResourceKeys.Filter, filterManager.UserContext.GetResource(ResourceKeys.Filter), false);
            // The standard preset is a single choice that cannot be removed from the panel.
            model.StandardFilter.Multiple = false;
            model.StandardFilter.AllowRemove = false;

            // Options is the caption of the options area, whose summary is built next.
            model.Options = filterManager.UserContext.GetResource(ResourceKeys.Options);

            var builder2 = new StringBuilder();
            // The summary lists the active options in a fixed order: include closed, group
            // dependencies, open groups, open sequenced, and then sequenced or SLA.
            if (model.IncludeClosedItems)
            {
                builder2.Append(filterManager.UserContext.GetResource(ResourceKeys.FilterIncludeClosed));
                builder2.Append(", ");
            }

            if (model.GroupDependencies)
            {
                builder2.Append(filterManager.UserContext.GetResource(ResourceKeys.GroupDependencies));
                builder2.Append(", ");
            }

            if (model.GroupDependenciesOpen)
            {
                builder2.Append(filterManager.UserContext.GetResource(ResourceKeys.GroupDependenciesOpen));
                builder2.Append(", ");
            }

            if (model.SequencedOpen)
            {
                builder2.Append(filterManager.UserContext.GetResource(ResourceKeys.SequencedOpen));
                builder2.Append(", ");
            }

            // Sequenced and SLA are exclusive in the summary, and sequenced wins when both are
            // set.
            if (model.ShowSequenced)
            {
                builder2.Append(filterManager.UserContext.GetResource(ResourceKeys.ShowSequence));
                builder2.Append(", ");
            }
            else if (model.ShowSLA)
            {
                builder2.Append(filterManager.UserContext.GetResource(ResourceKeys.ShowSLA));
                builder2.Append(", ");
            }

            // Each option appends ", ", so the last two characters are removed. The result is
            // empty when no option is on.
            if (builder2.Length > 1)
            {
                builder2.Remove(builder2.Length - 2, 2);
            }

            // For example, with include closed and SLA both on, the caption is the include-closed
            // text, a comma and a space, and then the SLA text.
            model.SelectedCaption = builder2.ToString();
            // DisplayMode is taken from the untransformed filter, as the project box is.
            model.DisplayMode = filter.DisplayMode;
            return model;
        }

        /// <summary>
        /// Builds one filter box on demand for a field name. Names that match no attribute or known
        /// key fall through to a keyword text box.
        /// </summary>
        public static InstantItemFilterOption GetFilterBox(ItemFilterManager filterManager, string field, IssuesFilter filter)
        {
            // Unlike PopulateModel, this method neither transforms the filter nor checks
            // permissions. It builds the box straight from the filter it is given.
            switch (field.ToEnum<ItemAttributeVisibility>())
            {
                    // Each list attribute maps to the same builder that PopulateModel uses for it.
                    case ItemAttributeVisibility.Type:
                        return GetTypesFilter(filterManager, filter);
                    case ItemAttributeVisibility.Organization:
                        return GetOrganizationsFilter(filterManager, filter);
                    case ItemAttributeVisibility.Resolution:
                        return GetResolutionsFilter(filterManager, filter);
                    case ItemAttributeVisibility.Status:
                        return GetStatusesFilter(filterManager, filter);
                    case ItemAttributeVisibility.Components:
                        return GetComponentsFilter(filterManager, filter);
                    case ItemAttributeVisibility.Versions:
                        return GetVersionsFilter(filterManager, filter);
                    case ItemAttributeVisibility.AffectedVersion:
                        return GetAffectedVersionsFilter(filterManager, filter);
                    case ItemAttributeVisibility.Resource:
                        return GetResourcesFilter(filterManager, filter);
                    case ItemAttributeVisibility.Priority:
                        return GetPrioritiesFilter(filterManager, filter);
                    case ItemAttributeVisibility.Severity:
                        return GetSeveritiesFilter(filterManager, filter);
                    case ItemAttributeVisibility.InitialCreatedDate:
                        // The date cases pass the same bounds and Populated flags as
                        // PopulateModel, so a box added later looks the same as one built with the
                        // panel.
                        return GetDateFilter(filterManager.UserContext, ItemAttributeVisibility.InitialCreatedDate, filter.CreatedAfter, filter.CreatedBefore, false);
                    case ItemAttributeVisibility.InitialRevisedDate:
                        return GetDateFilter(filterManager.UserContext, ItemAttributeVisibility.InitialRevisedDate, filter.RevisedAfter, filter.RevisedBefore, false);
                    case ItemAttributeVisibility.InitialClosedDate:
                        return GetDateFilter(filterManager.UserContext, ItemAttributeVisibility.InitialClosedDate, filter.InitialClosedDate, filter.FinalClosedDate, true);
                    case ItemAttributeVisibility.InitialResolvedDate:
                        return GetDateFilter(filterManager.UserContext, ItemAttributeVisibility.InitialResolvedDate, filter.InitialResolvedDate, filter.FinalResolvedDate, true);
                    case ItemAttributeVisibility.InitialStartDate:
                        return GetDateFilter(filterManager.UserContext, ItemAttributeVisibility.InitialStartDate, filter.InitialStartDate, filter.FinalStartDate, true);
                    case ItemAttributeVisibility.InitialDueDate:
                        return GetDateFilter(filterManager.UserContext, ItemAttributeVisibility.InitialDueDate, filter.InitialDueDate, filter.FinalDueDate, true);
                    case ItemAttributeVisibility.TimeLoggedAfter:
                        var item = GetDateFilter(filterManager.UserContext, ItemAttributeVisibility.TimeLoggedAfter, filter.TimeLoggedAfter, filter.TimeLoggedBefore, false);
                        // The time logged box has its caption replaced here, as in PopulateModel.
                        item.Caption = filterManager.UserContext.GetResource(ResourceKeys.TimeLogged);
                        return item;
                    case ItemAttributeVisibility.TimeLogger:
                        // Here the logger list is passed on without removing entries with id "0",
                        // unlike PopulateModel.
                        return GetFilter(filterManager.UserContext, filterManager.GetTimeLoggers(filter), false, false, ItemAttributeVisibility.TimeLogger, LocalizationHelper.GetResource( filterManager.UserContext, ResourceKeys.TimeLogger));
                    case ItemAttributeVisibility.TimeType:
                        return GetFilter(filterManager.UserContext, filterManager.GetTimeTypes(filter), filter.TimeTypesNot, true, ItemAttributeVisibility.TimeType, LocalizationHelper.GetResource( filterManager.UserContext, ResourceKeys.TimeType));
                    case ItemAttributeVisibility.ID:
                        // The ID box takes the stored Issues text as its selection.
                        return GetTextFilter(filterManager.UserContext, ItemAttributeVisibility.ID.ToString(), filterManager.UserContext.GetResource(ResourceKeys.Item), filter.Issues, false);
                    case ItemAttributeVisibility.ReportedBy:
                        return GetUserSelectionFilter(filterManager, filter, filter.ReportedBy, filter.ReportedByNot, true,
                            ItemAttributeVisibility.ReportedBy.ToString(), LocalizationHelper.FromAttributeToResource(filterManager.UserContext, ItemAttributeVisibility.ReportedBy), true);
                    case ItemAttributeVisibility.Watchers:
                        return GetFollowersFilter(filterManager, filter, filter.Watchers,
                            ItemAttributeVisibility.Watchers.ToString(), LocalizationHelper.FromAttributeToResource(filterManager.UserContext, ItemAttributeVisibility.Watchers), true);
                    case ItemAttributeVisibility.PointsFrom:
                        return GetPointsFilter(filterManager, filter);
                    case ItemAttributeVisibility.Visibility:
                        return GetVisibilityFilter(filterManager, filter);
                    case ItemAttributeVisibility.Source:
                        return GetTextFilter(filterManager.UserContext, ResourceKeys.Source, filterManager.UserContext.GetResource(ResourceKeys.Source), filter.Source, false);
                    case ItemAttributeVisibility.Repeat:
                        return GetTextFilter(filterManager.UserContext, ResourceKeys.Repeat, filterManager.UserContext.GetResource(ResourceKeys.Repeat), filter.Repeat, true);
                default:
                    if (field.IsCustomField())
                    {
                        // Custom field keys are checked before the fixed names below. The result
                        // is null when GetCustomFieldFilter finds no usable field.
                        return GetCustomFieldFilter(filterManager, field, filter);
                    }
                    else if (field == ResourceKeys.Keywords)
                    {
                        // These names are compared with ==, so case must match exactly.
                        return GetTextFilter(filterManager.UserContext, ResourceKeys.Keywords, filterManager.UserContext.GetResource(ResourceKeys.Keywords), filter.SearchKeywords, false);
                    }
                    else if (field == ResourceKeys.Title)
                    {
                        return GetTextFilter(filterManager.UserContext, ResourceKeys.Title, filterManager.UserContext.GetResource(ResourceKeys.Title), filter.Title, false);
                    }
                    else if (field == ResourceKeys.Description)
                    {
                        return GetTextFilter(filterManager.UserContext, ResourceKeys.Description, filterManager.UserContext.GetResource(ResourceKeys.Description), filter.Description, false);
                    }
                    else if (field == ResourceKeys.Comments)
                    {
                        return GetTextFilter(filterManager.UserContext, ResourceKeys.Comments, filterManager.UserContext.GetResource(ResourceKeys.Comments), filter.Comments, false);
                    }
                    else if (filterManager.UserContext.Config.TemporarlSupported && field == "asofdatetime")
                    {
                        // The as-of box is offered only when the configuration flag is on, as in
                        // GetFilter and PopulateModel.
                        var label = LocalizationHelper.GetResource( filterManager.UserContext, ResourceKeys.AsOf);
                        // A fresh as-of box always starts on Any, with empty value slots.
                        InstantItemFilterDate filterItem = GetDateFilter("asofdatetime", label, new List<ListItem>()
                        {
                            new ListItem(){ItemId="asofdatetime",ItemLabel=label,ItemText=filterManager.UserContext.GetResource(ResourceKeys.Any),IsSelected=true},
                            new ListItem(){ItemId="asofdatetime",ItemLabel=label,ItemText=string.Empty,IsSelected=false},
                            new ListItem(){ItemId="asofdatetime",ItemLabel=label,ItemText=string.Empty,IsSelected=false}
                        });
                        filterItem.ShowTo = false;
                        return filterItem;
                    }

                    // An unknown field name becomes a keyword box whose typed text is the field
                    // name itself.
                    return GetTextFilter(filterManager.UserContext, ResourceKeys.Keywords, filterManager.UserContext.GetResource(ResourceKeys.Keywords), field, false);
            }
        }

        /// <summary>
        /// The caption is the localized name of the attribute.
        /// </summary>
        private static InstantItemFilterPicklist GetFilter(UserContext userContext, List<ListItem> data, bool notFilter, bool allowNotFilter, ItemAttributeVisibility field)
        {
            return GetFilter(userContext, data, notFilter, allowNotFilter, field, LocalizationHelper.FromAttributeToResource(userContext, field));
        }

        private static InstantItemFilterPicklist GetFilter(UserContext userContext, List<ListItem> data, bool notFilter, bool allowNotFilter, ItemAttributeVisibility field, string caption)
        {
            // The attribute's enum name becomes the box name, which is the key the client posts
            // back.
            return GetFilter(userContext, data, notFilter, allowNotFilter, field.ToString(), caption);
        }

        /// <summary>
        /// The summary caption joins the labels of the selected items with ", ". It is prefixed
        /// with the localized not-word when the match is inverted. With no selection the caption is
        /// left unset.
        /// </summary>
        private static InstantItemFilterPicklist GetFilter(UserContext userContext, List<ListItem> data, bool notFilter, bool allowNotFilter, string name, string caption, bool autoComplete = false)
        {
            var filter = new InstantItemFilterPicklist();
            filter.Caption = caption;
            filter.Name = name;
            filter.Items = data;
            filter.AutoComplete = autoComplete;
            filter.NotFilter = notFilter;
            filter.AllowNotFilter = allowNotFilter;

            var builder = new StringBuilder();
            // Selected items are the ones the data source marked. This method changes no
            // selection.
            var selected = filter.Items.FindAll(i => i.IsSelected);
            foreach (var item in selected)
            {
                // For example, selected labels "High" and "Low" give "High, Low, " before the last
                // separator is cut off.
                builder.AppendFormat("{0}, ", item.ItemLabel);
            }

            if (builder.Length > 1)
            {
                // Removing two characters drops the final ", ".
                builder.Remove(builder.Length - 2, 2);

                if (notFilter)
                {
                    // For example, with inversion on, the caption becomes the not-word, a space,
                    // and then "High, Low".
                    builder.Insert(0, userContext.GetResource(ResourceKeys.NotFilter) + ' ');
                }

                filter.SelectedCaption = builder.ToString();
            }
            return filter;
        }

        /// <summary>
        /// Date boxes list Any first, then Populated and Empty when addPopulated is set, then the
        /// from and to slots. A preset is recognised only from the from value.
        /// </summary>
        private static InstantItemFilterOption GetDateFilter(UserContext userContext, ItemAttributeVisibility field, string from, string to, bool addPopulated)
        {
            // The label is the localized attribute name. It serves as the caption and as the label
            // of the two value slots.
            var label = LocalizationHelper.FromAttributeToResource(userContext, field);
            List<ListItem> data = new List<ListItem>();

            // Any is selected when both ends are empty or when from holds the Any code.
            data.Add(new ListItem() { ItemId = "-|1", ItemLabel = userContext.GetResource(ResourceKeys.Any), ItemText = userContext.GetResource(ResourceKeys.Any), IsSelected = (from.IsEmpty() && to.IsEmpty()) || from == "-|1" });

            // For example, with addPopulated set, a from value of "-|2" and no to value, Populated
            // is selected, from is cleared and the caption is the Populated text.
            if (addPopulated)
            {
                // Populated and Empty count only when there is no upper bound.
                data.Add(new ListItem() { ItemId = "-|2", ItemLabel = userContext.GetResource(ResourceKeys.Populated), ItemText = userContext.GetResource(ResourceKeys.Populated), IsSelected = (from.HasValue() && to.IsEmpty() && from == "-|2") });
                data.Add(new ListItem() { ItemId = "-|3", ItemLabel = userContext.GetResource(ResourceKeys.Empty), ItemText = userContext.GetResource(ResourceKeys.Empty), IsSelected = (from.HasValue() && to.IsEmpty() && from == "-|3") });
            }

            // The from text is cleared when a preset is selected, so the preset code never shows
            // up as a typed date.
            from = !from.HasValue() || data.Find(i => i.IsSelected) != null ? string.Empty : from;
          
            // The from slot is selected whenever a typed lower bound remains after the preset
            // check.
            data.Add(new ListItem() { ItemId = field.ToString(), ItemLabel = label, ItemText = from ,IsSelected=from.HasValue()});
            // The to slot is selected when it has a value and either a typed from value exists or
            // no preset is selected. For example, an empty from and a to of "x" leave Any
            // unselected, select only the to slot and give the caption " - x".
            data.Add(new ListItem() { ItemId = field + "_to", ItemLabel = label, ItemText = to, IsSelected = to.HasValue() && (from.HasValue() || data.Find(i=>i.IsSelected)==null) });

            // The box name is the attribute name, and the to slot's id is that name plus "_to".
            // This is the same pair GetFilter reads back, such as "InitialDueDate" and
            // "InitialDueDate_to".
            return GetDateFilter(field.ToString(), label, data);
        }

        public static InstantItemFilterPicklist GetProjectsFilter(ItemFilterManager filterManager, IssuesFilter filter)
        {
            // The project box is filled by GetProjects from the filter given and carries
            // ProjectsNot, so it can be inverted.
            var model = GetFilter(filterManager.UserContext, filterManager.GetProjects(filter), filter.ProjectsNot, true, ItemAttributeVisibility.ProjectId, LocalizationHelper.GetResource( filterManager.UserContext, ResourceKeys.Projects));
            // The project box always stays on the panel.
            model.AllowRemove = false;
            return model;
        }

        /// <summary>
        /// Each list builder below pairs a manager lookup with the filter's matching Not flag and
        /// allows inversion. They differ only in the lookup and in where the caption comes from.
        /// </summary>
        public static InstantItemFilterPicklist GetOrganizationsFilter(ItemFilterManager filterManager, IssuesFilter filter)
        {
            return GetFilter(filterManager.UserContext, filterManager.GetOrganizations(filter), filter.OrganizationsNot, true, ItemAttributeVisibility.Organization);
        }

        public static InstantItemFilterPicklist GetTypesFilter(ItemFilterManager filterManager, IssuesFilter filter)
        {
            return GetFilter(filterManager.UserContext, filterManager.GetTypes(filter), filter.TypesNot, true, ItemAttributeVisibility.Type);
        }

        public static InstantItemFilterPicklist GetResolutionsFilter(ItemFilterManager filterManager, IssuesFilter filter)
        {
            return GetFilter(filterManager.UserContext, filterManager.GetResolutions(filter), filter.ResolutionsNot, true, ItemAttributeVisibility.Resolution);
        }

        public static InstantItemFilterPicklist GetStatusesFilter(ItemFilterManager filterManager, IssuesFilter filter)
        {
            return GetFilter(filterManager.UserContext, filterManager.GetStatuses(filter), filter.StatusesNot, true, ItemAttributeVisibility.Status);
        }

        public static InstantItemFilterPicklist GetComponentsFilter(ItemFilterManager filterManager, IssuesFilter filter)
        {
            return GetFilter(filterManager.UserContext, filterManager.GetComponents(filter), filter.ComponentsNot, true, ItemAttributeVisibility.Components, LocalizationHelper.GetResource( filterManager.UserContext, ResourceKeys.Components));
        }

        public static InstantItemFilterPicklist GetVisibilityFilter(ItemFilterManager filterManager, IssuesFilter filter)
        {
            return GetFilter(filterManager.UserContext, filterManager.GetVisibility(filter), filter.VisibilityNot, true, ItemAttributeVisibility.Visibility, LocalizationHelper.GetResource( filterManager.UserContext, ResourceKeys.Visibility));
        }

        public static InstantItemFilterPicklist GetVersionsFilter(ItemFilterManager filterManager, IssuesFilter filter)
        {
            return GetFilter(filterManager.UserContext, filterManager.GetVersions(filter), filter.VersionsNot, true, ItemAttributeVisibility.Versions, LocalizationHelper.GetResource( filterManager.UserContext, ResourceKeys.Versions));
        }
        public static InstantItemFilterPicklist GetAffectedVersionsFilter(ItemFilterManager filterManager, IssuesFilter filter)
        {
            return GetFilter(filterManager.UserContext, filterManager.GetAffectedVersions(filter), filter.AffectedVersionsNot, true, ItemAttributeVisibility.AffectedVersion);
        }

        public static InstantItemFilterPicklist GetResourcesFilter(ItemFilterManager filterManager, IssuesFilter filter)
        {
            return GetFilter(filterManager.UserContext, filterManager.GetResources(filter), filter.ResourcesNot, true, ItemAttributeVisibility.Resource, LocalizationHelper.GetResource( filterManager.UserContext, ResourceKeys.Resources));
        }

        public static InstantItemFilterPicklist GetPrioritiesFilter(ItemFilterManager filterManager, IssuesFilter filter)
        {
            return GetFilter(filterManager.UserContext, filterManager.GetPriorities(filter), filter.PrioritiesNot, true, ItemAttributeVisibility.Priority);
        }

        public static InstantItemFilterPicklist GetSeveritiesFilter(ItemFilterManager filterManager, IssuesFilter filter)
        {
            return GetFilter(filterManager.UserContext, filterManager.GetSeverities(filter), filter.SeveritiesNot, true, ItemAttributeVisibility.Severity);
        }

        public static InstantItemFilterPicklist GetUserSelectionFilter(ItemFilterManager filterManager, IssuesFilter filter, List<int> selected, bool notFilter, bool allowNotFilter, string name, string caption, bool autoComplete)
        {
            // GetUsers receives the chosen ids and the autoComplete flag. Its result also decides
            // the box's autocomplete mode below.
            var items = filterManager.GetUsers(filter, selected, autoComplete);

            // The box switches to autocomplete once the user list reaches 100 items, whatever
            // autoComplete was passed in.
            return GetFilter(filterManager.UserContext, items, notFilter, allowNotFilter, name, caption, (items.Count >= 100));
        }

        /// <summary>
        /// The followers box has no inversion flag and keeps the email watchers text next to the
        /// selected users.
        /// </summary>
        public static InstantItemFilterFollowers GetFollowersFilter(ItemFilterManager filterManager, IssuesFilter filter, List<int> selected, string name, string caption, bool autoComplete)
        {
            var items = filterManager.GetUsers(filter, selected, autoComplete);

            var followersFilter = new InstantItemFilterFollowers();

            followersFilter.Caption = caption;
            followersFilter.Name = name;
            followersFilter.Items = items;
            followersFilter.AutoComplete = autoComplete;

            var builder = new StringBuilder();
            // The caption follows the picklist rule of labels joined with ", ", except in the
            // email-only case below.
            var selectedItems = followersFilter.Items.FindAll(i => i.IsSelected);

            // A single selected entry with id 0 stands for email-only watchers. In that case the
            // caption shows the stored email text instead of a user name.
            if (selectedItems.Count == 1 && selectedItems[0].ItemId.ToInt() == 0 && filter.EmailWatchers.HasValue())
            {
                followersFilter.SelectedCaption = filter.EmailWatchers;
            }
            else
            {
                foreach (var item in selectedItems)
                {
                    builder.AppendFormat("{0}, ", item.ItemLabel);
                }

                if (builder.Length > 1)
                {
                    // The last ", " is dropped before the caption is stored. With no selected
                    // items the caption stays unset.
                    builder.Remove(builder.Length - 2, 2);

                    followersFilter.SelectedCaption = builder.ToString();
                }
            }

            // EmailFollowers is set even when the caption came from user labels.
            followersFilter.EmailFollowers = filter.EmailWatchers;
            return followersFilter;
        }

        /// <summary>
        /// For example, with addPopulated set, a selection of "-|3" marks Empty, leaves the text
        /// slot empty and gives Empty's text as the caption. A selection of "abc" marks only the
        /// text slot and gives the caption "abc".
        /// </summary>
        public static InstantItemFilterText GetTextFilter(UserContext userContext, string name, string caption, string selection, bool addPopulated)
        {
            List<ListItem> data = new List<ListItem>();

            // Any is selected for an empty selection or the Any code. Populated and Empty are
            // offered only when addPopulated is set.
            data.Add(new ListItem() { ItemId = "-|1", ItemLabel = userContext.GetResource(ResourceKeys.Any), ItemText = userContext.GetResource(ResourceKeys.Any), IsSelected = selection.IsEmpty() || selection == "-|1" });

            if (addPopulated)
            {
                data.Add(new ListItem() { ItemId = "-|2", ItemLabel = userContext.GetResource(ResourceKeys.Populated), ItemText = userContext.GetResource(ResourceKeys.Populated), IsSelected = selection.HasValue() && selection == "-|2" });
                data.Add(new ListItem() { ItemId = "-|3", ItemLabel = userContext.GetResource(ResourceKeys.Empty), ItemText = userContext.GetResource(ResourceKeys.Empty), IsSelected = selection.HasValue() && selection == "-|3" });
            }

            var found = data.Find(d => d.IsSelected);

            if (found != null)
            {
                // With a preset selected, the text slot is left empty, so the caption shows the
                // preset's text and not its code.
                selection = string.Empty;
            }

            // The text slot has id "T" and the field caption as its label.
            data.Add(new ListItem() { ItemId = "T", ItemLabel = caption, ItemText = selection, IsSelected = selection.HasValue() });

            return GetTextFilter(name, caption, data);
        }

        /// <summary>
        /// The caption is the ItemText of the first selected item, so a selected preset shows its
        /// localized text.
        /// </summary>
        public static InstantItemFilterText GetTextFilter(string name, string caption, List<ListItem> data)
        {
            var filter = new InstantItemFilterText();

            filter.Caption = caption;
            filter.Name = name;
            filter.Items = data;

            // Only the first selected item provides the caption.
            var selected = filter.Items.Find(i => i.IsSelected);
            if (selected != null)
            {
                filter.SelectedCaption = selected.ItemText;
            }

            return filter;
        }

        public static InstantItemFilterNumeric GetPointsFilter(ItemFilterManager filterManager, IssuesFilter filter)
        {
            var data = new List<ListItem>();
            // Any is never marked as selected here, so with no bounds nothing is selected and the
            // caption stays unset.
            data.Add(new ListItem() { ItemId = "-|1", ItemLabel = filterManager.UserContext.GetResource(ResourceKeys.Any), ItemText = filterManager.UserContext.GetResource(ResourceKeys.Any) });
            // The lower slot's id is the PointsFrom name, which GetFilter's enum case reads back.
            data.Add(new ListItem() { ItemId = ItemAttributeVisibility.PointsFrom.ToString(), ItemLabel = filterManager.UserContext.GetResource(ResourceKeys.From), ItemText = filter.PointsFrom != null ? filter.PointsFrom.Value.ToString() : string.Empty, IsSelected = filter.PointsFrom != null });
            // The upper slot's id is "PointsFrom_to", the key that GetFilter's default branch
            // turns into PointsTo.
            data.Add(new ListItem() { ItemId = ItemAttributeVisibility.PointsFrom.ToString() + "_to", ItemLabel = filterManager.UserContext.GetResource(ResourceKeys.To), ItemText = filter.PointsTo != null ? filter.PointsTo.Value.ToString() : string.Empty, IsSelected = filter.PointsTo != null });
            // The box is named after PointsFrom, so GetFilterBox finds it by that name.
            return GetNumericFilter(ItemAttributeVisibility.PointsFrom.ToString(), LocalizationHelper.FromAttributeToResource(filterManager.UserContext, ItemAttributeVisibility.PointsFrom), data);
        }

        public static InstantItemFilterNumeric GetNumericFilter(string name, string caption, List<ListItem> data)
        {
            var filter = new InstantItemFilterNumeric();

            filter.Caption = caption;
            filter.Name = name;
            filter.Items = data;
            var builder = new StringBuilder();
            var count = 0;
            ListItem lastItem = null;

            // Every selected item adds its text followed by " - ", in list order.
            foreach (var item in filter.Items.FindAll(i => i.IsSelected))
            {
                count++;
                lastItem = item;
                builder.AppendFormat("{0} - ", item.ItemText);
            }

            // When only the upper bound is selected, a leading " - " marks the value as an upper
            // limit. For example, upper 8 gives " - 8 - ", which is trimmed to " - 8". A lower
            // bound of 3 alone gives "3", and both give "3 - 8".
            if (count == 1 && lastItem == filter.Items[filter.Items.Count - 1])
            {
                // The test compares against the list's last item, so in the points list only the
                // upper slot qualifies.
                builder.Insert(0, " - ");
            }

            // With nothing selected, builder stays empty and the caption is left unset.
            if (builder.Length > 1)
            {
                // Each selected value appends " - ". The last three characters remove that
                // separator.
                builder.Remove(builder.Length - 3, 3);
                filter.SelectedCaption = builder.ToString();
            }

            return filter;
        }
        
        /// <summary>
        /// Uses the same caption rules as GetNumericFilter: values are joined with " - ", and a
        /// lone last item gets a leading dash.
        /// </summary>
        public static InstantItemFilterDate GetDateFilter(string name, string caption, List<ListItem> data)
        {
            var filter = new InstantItemFilterDate();

            filter.Caption = caption;
            filter.Name = name;
            filter.Items = data;
            var builder = new StringBuilder();
            var count = 0;
            ListItem lastItem = null;

            foreach (var item in filter.Items.FindAll(i => i.IsSelected))
            {
                count++;
                lastItem = item;
                builder.AppendFormat("{0} - ", item.ItemText);
            }

            // In lists from the attribute overload of GetDateFilter, the last item is the "_to"
            // slot, so a lone upper bound gets the leading dash.
            if (count == 1 && lastItem == filter.Items[filter.Items.Count - 1])
            {
                builder.Insert(0, " - ");
            }

            if (builder.Length > 1)
            {
                builder.Remove(builder.Length - 3, 3);
                filter.SelectedCaption = builder.ToString();
            }

            return filter;
        }

        /// <summary>
        /// Check boxes join the labels of the selected items with ", " as picklists do, but with no
        /// inversion prefix.
        /// </summary>
        public static InstantItemFilterCheck GetCheckFilter(string name, string caption, List<ListItem> data)
        {
            var filter = new InstantItemFilterCheck();

            filter.Caption = caption;
            filter.Name = name;
            filter.Items = data;

            var builder = new StringBuilder();
            var selected = filter.Items.FindAll(i => i.IsSelected);
            foreach (var item in selected)
            {
                builder.AppendFormat("{0}, ", item.ItemLabel);
            }

            if (builder.Length > 1)
            {
                builder.Remove(builder.Length - 2, 2);
                filter.SelectedCaption = builder.ToString();
            }
            return filter;
        }

        /// <summary>
        /// Builds the box for a custom field key. The result is null when the key has no ids, the
        /// first id matches no field, or the field's type code is not handled.
        /// </summary>
        public static InstantItemFilterOption GetCustomFieldFilter(ItemFilterManager filterManager, string field, IssuesFilter filter)
        {
            string fieldType;
            // The ids come from the key. The type used in the switch is read from the stored
            // custom field, not from the key.
            var ids = field.GetCustomFieldDetails(out fieldType);
            var values = ids.SplitEntries();
            // A key without ids gives no box, and PopulateModel or GetFilterBox receive null.
            if (values.Count == 0)
            {
                return null;
            }

            // A CustomFieldManager is created from filterManager for this single lookup.
            var customFieldManager = new CustomFieldManager(filterManager);

            // Only the first id is loaded. Its field decides the box type and caption for all ids
            // in the key.
            var customField = customFieldManager.Get(values[0]);

            if (customField == null)
            {
                return null;
            }

            // Each branch asks GetCustomFields for the items of this field, passing all ids, the
            // loaded field and the filter.
            switch (customField.Entity.Type)
            {
                case "C":
                case "M":
                case "L":
                case "U":
                case "V":
                    // The inversion flag is found by an exact match of the pipe-joined ids against
                    // stored pair keys.
                    var found = filter.CustomFieldsAcrossTemplates.Find(c => c.Key.Equals(ids));
                    // The "~!" prefix written by SetCustomFieldFilter is how a stored inversion is
                    // recognised here.
                    var notFilter = found != null && found.Value.StartsWith("~!");
                    // Box names are "cf_", then the type code, then "_", then the ids with pipes
                    // turned into dashes. For example, type D with ids "12|15" gives "cf_D_12-15".
                    return GetFilter(filterManager.UserContext, filterManager.GetCustomFields(values, customField, filter), notFilter, true, "cf_" + customField.Entity.Type + '_' + ids.Replace('|', '-'), customField.TranslatedLabel, customField.Entity.AutoComplete);
                case "N":
                    // Number fields get a numeric box, so their caption follows the From and To
                    // rules of GetNumericFilter.
                    return GetNumericFilter("cf_" + customField.Entity.Type + '_' + ids.Replace('|', '-'), customField.TranslatedLabel, filterManager.GetCustomFields(values, customField, filter));
                case "D":
                    // Date fields use the list-based date builder, with the items supplied by the
                    // manager.
                    return GetDateFilter("cf_" + customField.Entity.Type + '_' + ids.Replace('|', '-'), customField.TranslatedLabel, filterManager.GetCustomFields(values, customField, filter));
                case "Y":
                    // Check fields get a check box whose caption lists the selected labels.
                    return GetCheckFilter("cf_" + customField.Entity.Type + '_' + ids.Replace('|', '-'), customField.TranslatedLabel, filterManager.GetCustomFields(values, customField, filter));
                case "A":
                case "R":
                case "T":
                    // Text-like fields use the list-based text builder, so the caption is the text
                    // of the first selected item.
                    return GetTextFilter("cf_" + customField.Entity.Type + '_' + ids.Replace('|', '-'), customField.TranslatedLabel, filterManager.GetCustomFields(values, customField, filter));
            }

            // A field type not named in the switch gives no box.
            return null;
        }
    }
}
