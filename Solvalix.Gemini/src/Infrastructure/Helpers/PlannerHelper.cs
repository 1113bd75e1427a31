/*
 * Prepares a PlannerModel for the planner options screen from the state of one PlannerManager. The
 * constructor takes that manager's cache, user context and Gemini context, and builds project and
 * item-filter managers over them. BuildListValues first finds which item attributes the user may
 * see in all of the filter's projects and types, then uses those flags to fill the axis, ordering,
 * colour, date-range, name-format and totting lists. SetItemValues copies the saved view's current
 * choices into the model, and AddFilterToModel attaches a filter model built from the manager's
 * transformed filter. All list labels are looked up through GetResource, so they follow the user's
 * localization.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Models;
using Solvalix.Gemini.Commons.Entity;


namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public class PlannerHelper
    {
        /// <summary>
        /// The manager's TransformedFilter, SelectedView, PlannerView and
        /// HasAxis1/HasAxis2/HasOrderBy/HasThenBy flags are read directly by the methods below, so
        /// they reflect its state at the time of each call.
        /// </summary>
        PlannerManager _plannerManager;
        ICacheContainer Cache;
        UserContext UserContext;
        IGeminiContext GeminiContext;
        ProjectManager ProjectManager;
        ItemFilterManager ItemFilterManager;
        MetaManager MetaManager;
        PermissionsManager PermissionsManager;

        public PlannerHelper(PlannerManager plannerManager)
        {
            _plannerManager = plannerManager;
            Cache = plannerManager.Cache;
            UserContext = plannerManager.UserContext;
            GeminiContext = plannerManager.GeminiContext;

            // These managers share the planner manager's cache and contexts, so lookups run for
            // the same user and the same cache.
            ProjectManager = new ProjectManager(Cache, UserContext, GeminiContext);
            ItemFilterManager = new ItemFilterManager(Cache, UserContext, GeminiContext);
            MetaManager = new MetaManager(Cache, UserContext, GeminiContext);
            // This is the same object BuildListValues reaches through
            // UserContext.PermissionsManager; AddFilterToModel passes it on to the filter helper.
            PermissionsManager = UserContext.PermissionsManager;
        }

        /// <summary>
        /// Joins two style blocks from the shared ScriptManager instance, with no separator between
        /// them. The first holds colour rules written as border-top-color, and the second holds the
        /// Planner image rules written as background-image.
        /// </summary>
        public string InjectStyles()
        {
            return string.Format("{0}{1}", Singleton<ScriptManager>.Instance.GetAllColorStyles("border-top-color"),
                Singleton<ScriptManager>.Instance.GetImageStyles("Planner", "background-image"));
        }

        /// <summary>
        /// Each list on the model is created anew here, so a second call rebuilds the lists instead
        /// of appending to them. The visibility flags depend on the manager's TransformedFilter, so
        /// that filter must be set before this runs.
        /// </summary>
        public void BuildListValues(PlannerModel model)
        {
            //determine what is enabled for this user
            model[ItemAttributeVisibility.Component] = model[ItemAttributeVisibility.DueDate] = model[ItemAttributeVisibility.FixedInVersion] = model[ItemAttributeVisibility.Points] = model[ItemAttributeVisibility.Priority] = model[ItemAttributeVisibility.Resource] = model[ItemAttributeVisibility.Severity] =
                model[ItemAttributeVisibility.StartDate] = model[ItemAttributeVisibility.Status] = model[ItemAttributeVisibility.Type] = model[ItemAttributeVisibility.Votes] = model[ItemAttributeVisibility.Effort] = model[ItemAttributeVisibility.Revised] = true;

            //check projects in filter
            var projects = ProjectManager.Get(_plannerManager.TransformedFilter.ProjectsIn);
            // The entry equal to 0 is removed next; this removes by value, not the first element.
            // The ids that remain are the types checked for every project.
            var types = _plannerManager.TransformedFilter.GetTypes();

            types.Remove(0);
            // Every flag starts true and can only be switched off. An attribute stays visible only
            // if the user can see it in all filter types of every filter project. Example:
            // Severity is visible in project A, but hidden for one type in project B, so it ends
            // false. If the filter has no projects, the loop does nothing and every flag stays
            // true.
            foreach (var project in projects)
            {
                // The flag is tested first, so once an attribute is hidden the permission check is
                // not repeated for later projects.
                if (model[ItemAttributeVisibility.Component] && !UserContext.PermissionsManager.CanSeeAttributeInAllTypes(ItemAttributeVisibility.Component, project.Entity, types))
                    model[ItemAttributeVisibility.Component] = false;

                if (model[ItemAttributeVisibility.DueDate] && !UserContext.PermissionsManager.CanSeeAttributeInAllTypes(ItemAttributeVisibility.DueDate, project.Entity, types))
                    model[ItemAttributeVisibility.DueDate] = false;

                if (model[ItemAttributeVisibility.FixedInVersion] && !UserContext.PermissionsManager.CanSeeAttributeInAllTypes(ItemAttributeVisibility.FixedInVersion, project.Entity, types))
                    model[ItemAttributeVisibility.FixedInVersion] = false;

                if (model[ItemAttributeVisibility.Points] && !UserContext.PermissionsManager.CanSeeAttributeInAllTypes(ItemAttributeVisibility.Points, project.Entity, types))
                    model[ItemAttributeVisibility.Points] = false;

                if (model[ItemAttributeVisibility.Priority] && !UserContext.PermissionsManager.CanSeeAttributeInAllTypes(ItemAttributeVisibility.Priority, project.Entity, types))
                    model[ItemAttributeVisibility.Priority] = false;

                if (model[ItemAttributeVisibility.Resource] && !UserContext.PermissionsManager.CanSeeAttributeInAllTypes(ItemAttributeVisibility.Resource, project.Entity, types))
                    model[ItemAttributeVisibility.Resource] = false;

                if (model[ItemAttributeVisibility.Severity] && !UserContext.PermissionsManager.CanSeeAttributeInAllTypes(ItemAttributeVisibility.Severity, project.Entity, types))
                    model[ItemAttributeVisibility.Severity] = false;

                if (model[ItemAttributeVisibility.StartDate] && !UserContext.PermissionsManager.CanSeeAttributeInAllTypes(ItemAttributeVisibility.StartDate, project.Entity, types))
                    model[ItemAttributeVisibility.StartDate] = false;

                if (model[ItemAttributeVisibility.Status] && !UserContext.PermissionsManager.CanSeeAttributeInAllTypes(ItemAttributeVisibility.Status, project.Entity, types))
                    model[ItemAttributeVisibility.Status] = false;

                if (model[ItemAttributeVisibility.Type] && !UserContext.PermissionsManager.CanSeeAttributeInAllTypes(ItemAttributeVisibility.Type, project.Entity, types))
                    model[ItemAttributeVisibility.Type] = false;

                if (model[ItemAttributeVisibility.Votes] && !UserContext.PermissionsManager.CanSeeAttributeInAllTypes(ItemAttributeVisibility.Votes, project.Entity, types))
                    model[ItemAttributeVisibility.Votes] = false;

                if (model[ItemAttributeVisibility.Effort] && !UserContext.PermissionsManager.CanSeeAttributeInAllTypes(ItemAttributeVisibility.Effort, project.Entity, types))
                    model[ItemAttributeVisibility.Effort] = false;

                if (model[ItemAttributeVisibility.Revised] && !UserContext.PermissionsManager.CanSeeAttributeInAllTypes(ItemAttributeVisibility.Revised, project.Entity, types))
                    model[ItemAttributeVisibility.Revised] = false;
            }            

            // Axis2, OrderBy and ThenBy begin with an entry whose value is empty, meaning no
            // choice. Axis1 and ColorBy get no such entry.
            model.Axis1Values = new List<ValueTextPair>();
            model.Axis2Values = new List<ValueTextPair>();
            model.Axis2Values.Add(new ValueTextPair(string.Empty, GetResource(ResourceKeys.Nothing)));
            model.OrderByValues = new List<ValueTextPair>();
            model.OrderByValues.Add(new ValueTextPair(string.Empty, GetResource(ResourceKeys.NotOrdered)));
            model.ThenByValues = new List<ValueTextPair>();
            model.ThenByValues.Add(new ValueTextPair(string.Empty, GetResource(ResourceKeys.NotOrdered)));
            model.ColorByValues = new List<ValueTextPair>();

            // The value string of each pair, e.g. "Component", is what SetItemValues copies back
            // from the view's property fields, so it must match them for the stored choice to be
            // selected.
            if (model[ItemAttributeVisibility.Component])
            {
                model.Axis1Values.Add(new ValueTextPair("Component", GetResource(ResourceKeys.Component)));
                model.Axis2Values.Add(new ValueTextPair("Component", GetResource(ResourceKeys.Component)));
                model.OrderByValues.Add(new ValueTextPair("Component", GetResource(ResourceKeys.Component)));
                model.ThenByValues.Add(new ValueTextPair("Component", GetResource(ResourceKeys.Component)));
            }
            if (model[ItemAttributeVisibility.DueDate])
            {
                model.Axis1Values.Add(new ValueTextPair("DueDate", GetResource(ResourceKeys.DueDate)));
                model.Axis2Values.Add(new ValueTextPair("DueDate", GetResource(ResourceKeys.DueDate)));
                model.OrderByValues.Add(new ValueTextPair("DueDate", GetResource(ResourceKeys.DueDate)));
                model.ThenByValues.Add(new ValueTextPair("DueDate", GetResource(ResourceKeys.DueDate)));
            }
            if (model[ItemAttributeVisibility.FixedInVersion])
            {
                model.Axis1Values.Add(new ValueTextPair("FixedInVersion", GetResource(ResourceKeys.FixedInVersion)));
                model.Axis2Values.Add(new ValueTextPair("FixedInVersion", GetResource(ResourceKeys.FixedInVersion)));
                model.OrderByValues.Add(new ValueTextPair("FixedInVersion", GetResource(ResourceKeys.FixedInVersion)));
                model.ThenByValues.Add(new ValueTextPair("FixedInVersion", GetResource(ResourceKeys.FixedInVersion)));
            }  
            if (model[ItemAttributeVisibility.Points])
            {
                model.Axis1Values.Add(new ValueTextPair("Points", GetResource(ResourceKeys.Points)));
                model.Axis2Values.Add(new ValueTextPair("Points", GetResource(ResourceKeys.Points)));
                model.OrderByValues.Add(new ValueTextPair("Points", GetResource(ResourceKeys.Points)));
                model.ThenByValues.Add(new ValueTextPair("Points", GetResource(ResourceKeys.Points)));
            }  
            if (model[ItemAttributeVisibility.Priority])
            {
                model.Axis1Values.Add(new ValueTextPair("Priority", GetResource(ResourceKeys.Priority)));
                model.Axis2Values.Add(new ValueTextPair("Priority", GetResource(ResourceKeys.Priority)));
                model.OrderByValues.Add(new ValueTextPair("Priority", GetResource(ResourceKeys.Priority)));
                model.ThenByValues.Add(new ValueTextPair("Priority", GetResource(ResourceKeys.Priority)));
                // Priority is the first attribute also offered for colouring. ColorBy receives
                // only Priority, Project, Resource, Severity, Status and Type.
                model.ColorByValues.Add(new ValueTextPair("Priority", GetResource(ResourceKeys.Priority)));
            }  

            // Project is added with no visibility check, so Axis1 and ColorBy each hold at least
            // this entry, even when every attribute flag is false.
            model.Axis1Values.Add(new ValueTextPair("Project", GetResource(ResourceKeys.Project)));
            model.Axis2Values.Add(new ValueTextPair("Project", GetResource(ResourceKeys.Project)));
            model.OrderByValues.Add(new ValueTextPair("Project", GetResource(ResourceKeys.Project)));
            model.ThenByValues.Add(new ValueTextPair("Project", GetResource(ResourceKeys.Project)));
            model.ColorByValues.Add(new ValueTextPair("Project", GetResource(ResourceKeys.Project)));

            if (model[ItemAttributeVisibility.Resource])
            {
                model.Axis1Values.Add(new ValueTextPair("Resource", GetResource(ResourceKeys.Resource)));
                model.Axis2Values.Add(new ValueTextPair("Resource", GetResource(ResourceKeys.Resource)));
                model.OrderByValues.Add(new ValueTextPair("Resource", GetResource(ResourceKeys.Resource)));
                model.ThenByValues.Add(new ValueTextPair("Resource", GetResource(ResourceKeys.Resource)));
                model.ColorByValues.Add(new ValueTextPair("Resource", GetResource(ResourceKeys.Resource)));
            }
            if (model[ItemAttributeVisibility.Severity])
            {
                model.Axis1Values.Add(new ValueTextPair("Severity", GetResource(ResourceKeys.Severity)));
                model.Axis2Values.Add(new ValueTextPair("Severity", GetResource(ResourceKeys.Severity)));
                model.OrderByValues.Add(new ValueTextPair("Severity", GetResource(ResourceKeys.Severity)));
                model.ThenByValues.Add(new ValueTextPair("Severity", GetResource(ResourceKeys.Severity)));
                model.ColorByValues.Add(new ValueTextPair("Severity", GetResource(ResourceKeys.Severity)));
            }
            if (model[ItemAttributeVisibility.StartDate])
            {
                model.Axis1Values.Add(new ValueTextPair("StartDate", GetResource(ResourceKeys.StartDate)));
                model.Axis2Values.Add(new ValueTextPair("StartDate", GetResource(ResourceKeys.StartDate)));
                model.OrderByValues.Add(new ValueTextPair("StartDate", GetResource(ResourceKeys.StartDate)));
                model.ThenByValues.Add(new ValueTextPair("StartDate", GetResource(ResourceKeys.StartDate)));
            }
            if (model[ItemAttributeVisibility.Status])
            {
                model.Axis1Values.Add(new ValueTextPair("Status", GetResource(ResourceKeys.Status)));
                model.Axis2Values.Add(new ValueTextPair("Status", GetResource(ResourceKeys.Status)));
                model.OrderByValues.Add(new ValueTextPair("Status", GetResource(ResourceKeys.Status)));
                model.ThenByValues.Add(new ValueTextPair("Status", GetResource(ResourceKeys.Status)));
                model.ColorByValues.Add(new ValueTextPair("Status", GetResource(ResourceKeys.Status)));
            }
            if (model[ItemAttributeVisibility.Type])
            {
                model.Axis1Values.Add(new ValueTextPair("Type", GetResource(ResourceKeys.Type)));
                model.Axis2Values.Add(new ValueTextPair("Type", GetResource(ResourceKeys.Type)));
                model.OrderByValues.Add(new ValueTextPair("Type", GetResource(ResourceKeys.Type)));
                model.ThenByValues.Add(new ValueTextPair("Type", GetResource(ResourceKeys.Type)));
                model.ColorByValues.Add(new ValueTextPair("Type", GetResource(ResourceKeys.Type)));
            }
            if (model[ItemAttributeVisibility.Votes])
            {
                // Votes goes to the axis and ordering lists but not to ColorBy.
                model.Axis1Values.Add(new ValueTextPair("Votes", GetResource(ResourceKeys.Votes)));
                model.Axis2Values.Add(new ValueTextPair("Votes", GetResource(ResourceKeys.Votes)));
                model.OrderByValues.Add(new ValueTextPair("Votes", GetResource(ResourceKeys.Votes)));
                model.ThenByValues.Add(new ValueTextPair("Votes", GetResource(ResourceKeys.Votes)));
            }
            // Revised only feeds the two ordering lists, not the axes or colouring.
            if (model[ItemAttributeVisibility.Revised])
            {
                model.OrderByValues.Add(new ValueTextPair("Revised", GetResource(ResourceKeys.Revised)));
                model.ThenByValues.Add(new ValueTextPair("Revised", GetResource(ResourceKeys.Revised)));
            }

            // The date-range and name-format lists do not depend on permissions; they hold the
            // same entries for every user.
            model.DateRangeValues = new List<ValueTextPair>();
            model.DateRangeValues.Add(new ValueTextPair("AsIs", GetResource(ResourceKeys.AsIs)));
            model.DateRangeValues.Add(new ValueTextPair("Daily", GetResource(ResourceKeys.Daily)));
            model.DateRangeValues.Add(new ValueTextPair("Weekly", GetResource(ResourceKeys.Weekly)));
            model.DateRangeValues.Add(new ValueTextPair("Monthly", GetResource(ResourceKeys.Monthly)));          

            model.NameFormatValues = new List<ValueTextPair>();
            model.NameFormatValues.Add(new ValueTextPair("Formal", GetResource(ResourceKeys.Formal)));
            model.NameFormatValues.Add(new ValueTextPair("Informal", GetResource(ResourceKeys.Informal)));

            model.TottingModeValues = new List<ValueTextPair>();
            // Count is added without a check. Points and EstimatedEffort follow only when their
            // flags survived the project loop, so a user who cannot see Effort in some filter type
            // gets no effort totting.
            model.TottingModeValues.Add(new ValueTextPair("Count", GetResource(ResourceKeys.ItemCount)));

            if (model[ItemAttributeVisibility.Points])
            {
                model.TottingModeValues.Add(new ValueTextPair("Points", GetResource(ResourceKeys.Points)));
            }
            // Effort is used here only; it adds no entry to the axis, ordering or colour lists.
            if (model[ItemAttributeVisibility.Effort])
            {
                model.TottingModeValues.Add(new ValueTextPair("EstimatedEffort", GetResource(ResourceKeys.Effort)));
            }
        }

        /// <summary>
        /// Copies the planner view's stored choices onto the model. The lane limits, zoom level,
        /// date range and totting mode are copied as they are.
        /// </summary>
        public void SetItemValues(PlannerModel model)
        {
            model.SaveViewSelected = _plannerManager.SelectedView;
            model.PlannerLevel = _plannerManager.PlannerView.ZoomLevel;
            model.SwimLaneLimits = _plannerManager.PlannerView.SwimLaneLimit;
            // Read back by UpdatePlannerView (LanesLimit) when the options are posted again.
            model.LaneLimits = _plannerManager.PlannerView.LanesLimit;
            model.AutoLimit = _plannerManager.PlannerView.AutoLimit;
            model.DateRangeSelected = _plannerManager.PlannerView.DateRangeProperty;
            model.TottingModeSelected = _plannerManager.PlannerView.TottingModeProperty;

            // When the manager reports no axis or ordering value, the selection falls back to the
            // empty value and "asc". For Axis2, OrderBy and ThenBy this matches the empty-value
            // entry added by BuildListValues. Example: with HasAxis2 false, Axis2Selected is ""
            // and picks the Nothing entry.
            if (_plannerManager.HasAxis1)
            {
                model.Axis1Selected = _plannerManager.PlannerView.Axis1Property;
                model.Axis1Sort = _plannerManager.PlannerView.Axis1SortDirection;
            }
            else
            {
                // Axis1Values has no empty-value entry, so this empty selection matches none of
                // its pairs.
                model.Axis1Selected = string.Empty;
                model.Axis1Sort = "asc";
            }

            if (_plannerManager.HasAxis2)
            {
                model.Axis2Selected = _plannerManager.PlannerView.Axis2Property;
                model.Axis2Sort = _plannerManager.PlannerView.Axis2SortDirection;
            }
            else
            {
                model.Axis2Selected = string.Empty;
                model.Axis2Sort = "asc";
            }

            if (_plannerManager.HasOrderBy)
            {
                model.OrderBySelected = _plannerManager.PlannerView.OrderByProperty;
                model.OrderBySort = _plannerManager.PlannerView.OrderBySortDirection;
            }
            else
            {
                model.OrderBySelected = string.Empty;
                model.OrderBySort = "asc";
            }

            if (_plannerManager.HasThenBy)
            {
                model.ThenBySelected = _plannerManager.PlannerView.ThenByProperty;
                model.ThenBySort = _plannerManager.PlannerView.ThenBySortDirection;
            }
            else
            {
                model.ThenBySelected = string.Empty;
                model.ThenBySort = "asc";
            }

            // Unlike the four selections above, ColorBy is copied with no Has... check or
            // fallback.
            model.ColorBySelected = _plannerManager.PlannerView.ColorByProperty;
        }

        /// <summary>
        /// Builds the filter part of the model for the given screen fields. It reads the same
        /// TransformedFilter that BuildListValues uses for its permission checks.
        /// </summary>
        public void AddFilterToModel(PlannerModel model, List<ScreenField> fields)
        {
            // originalFilter is the manager's filter object itself. PopulateModel receives both
            // this object and its inner TransformedFilter.
            IssuesFilter originalFilter = _plannerManager.TransformedFilter;

            model.Filter = new InstantItemFilterModel();
            // The new model object is handed to PopulateModel, and the field is then replaced by
            // whatever that call returns.
            model.Filter = IssueFilterHelper.PopulateModel(model.Filter, _plannerManager.TransformedFilter.TransformedFilter, originalFilter, PermissionsManager, ItemFilterManager, fields, false);
        }

        /// <summary>
        /// Gives the localized label for a resource key and the current user. When options is
        /// omitted, the default Resourcing value is passed.
        /// </summary>
        string GetResource(string id, Resourcing options = default(Resourcing))
        {
            return LocalizationHelper.GetResourceTemplate(UserContext, id, options);
        }
    }
}
