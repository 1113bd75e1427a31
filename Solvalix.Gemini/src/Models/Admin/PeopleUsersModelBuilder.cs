/*
 * Serves the admin user screens: it lists users, edits single yes/no properties inline, creates,
 * updates, merges and deletes users, and builds a per-project permission report. The report is
 * shown as a partial view or downloaded as an Excel sheet. Input is read from Controller.Request,
 * and its mode value sends both Editor and SaveData to the merge or report paths.
 * GetUserReportModel feeds both the report editor and Download, so the view and the spreadsheet
 * group permissions the same way, by project group name. Create, delete, merge and a change to
 * Active reload licensing. Delete, SaveData and Active changes also clear the cached user list so
 * the next listing shows them.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Models.Admin;
using System;
using System.Collections.Generic;
using System.Linq;
using GemBox.Spreadsheet;
using Solvalix.Gemini.Infrastructure.Managers;
using System.Drawing;
using Solvalix.Gemini.Commons.Permissions;
using System.Text;
using System.Web.Mvc;
using Solvalix.Foundation.Data;
namespace Solvalix.Gemini.Models.Admin
{
    /// <summary>
    /// Model for the user list; Users holds the DTOs that GetModel fills, with negative-id entries
    /// already removed.
    /// </summary>
    public class PeopleUsersModel : BaseAdminModel
    {
        public List<UserDto> Users { get; set; }
    }

    public class PeopleUsersModelBuilder : BaseAdminModelBuilder
    {
        /// <summary>
        /// Loads every user from the user manager and drops those whose entity id is below zero.
        /// This keeps ids such as -1 and -2, which EditorMerge also excludes, out of the list.
        /// </summary>
        public override BaseAdminModel GetModel()
        {
            PeopleUsersModel model = new PeopleUsersModel();

            var users = Controller.UserManager.GetAll();

            users.RemoveAll(u => u.Entity.Id < 0);

            model.Users = users;


            return model;
        }

        /// <summary>
        /// Turns a boolean property into display text, either the Yes resource or an empty string,
        /// matching property names while ignoring case. Locked and LockUserValuesFromADSync give
        /// Yes when set and an empty string otherwise; names that match none of the three fall
        /// through to the base conversion.
        /// </summary>
        protected string GetValue(User entity, string property)
        {
            if (string.Compare(property, "Active", true) == 0)
            {
                if (!entity.Active)
                {
                    return Controller.GetResource(ResourceKeys.Yes);
                }
                return string.Empty;
            }
            else if (string.Compare(property, "Locked", true) == 0)
            {
                if (!entity.Locked)
                {
                    return string.Empty;
                }
                else
                {
                    return Controller.GetResource(ResourceKeys.Yes);
                }
            }
            else if (string.Compare(property, "LockUserValuesFromADSync", true) == 0)
            {
                if (!entity.LockUserValuesFromADSync)
                {
                    return string.Empty;
                }
                else
                {
                    return Controller.GetResource(ResourceKeys.Yes);
                }
            }
            return base.GetValue(entity, property);
        }

        /// <summary>
        /// Reads the stored value for inline editing from the context rather than the user manager.
        /// For Active it returns the negated flag as text ("True" or "False"); other properties go
        /// through the base conversion.
        /// </summary>
        public override string GetProperty(int id, string property)
        {
            var item = Controller.GeminiContext.Users.Get(id);

            if (string.Compare(property, "Active", true) == 0)
            {
                return (!item.Active).ToString();
            }
            return base.GetValue(item, property);
        }

        /// <summary>
        /// Applies one inline edit: the value is written onto the entity, saved through the user
        /// manager, and the display text of the saved entity is returned. The cell therefore shows
        /// what was stored rather than what was sent.
        /// </summary>
        public override string SaveProperty(int id, string property, string value)
        {
            var item = Controller.GeminiContext.Users.Get(id);
            var trackHistory = true;
            // Names are compared exactly here, while GetValue ignores case, so only these exact
            // spellings skip history tracking.
            if (property == "Locked" || property == "LockUserValuesFromADSync")
                trackHistory = false; //do not track locking of user history

            SetValue(item, property, value, trackHistory);

            // Update returns the saved DTO; its entity, not the one edited above, supplies the
            // returned text.
            var user = Controller.UserManager.Update(item);

            // Toggling Active invalidates the user cache and reloads licensing once the update is
            // saved, so the licence counts the user as now (de)activated.
            if (property == "Active") //this should always be valid
            {
                GeminiApp.Cache().Users.Invalidate();
                GeminiApp.LoadLicensing();
            }

            return GetValue(user.Entity, property);
        }

        /// <summary>
        /// Builds the confirmation text shown before a delete, as HTML. When CanDelete refuses, it
        /// lists the user's reported issues, comments and time entries, each line only when its
        /// count is above zero, and asks about deactivation instead. Example: 3 reported, 0
        /// commented and 2 time entries give the heading, the reported line, the time line and the
        /// question. The full name is HTML-encoded because it is joined with &lt;br/&gt; markup.
        /// </summary>
        public override string DeleteMessage(int id)
        {
            var user = Controller.UserManager.Get(id);

            var stats = new UserManager.UserStats(id, Controller.GeminiContext, Controller.IssueManager);

            if (!Controller.UserManager.CanDelete(id))
            {
                StringBuilder errors = new StringBuilder();
                errors.AppendFormat("Unable to permanently remove {0}. <br/>", System.Web.HttpUtility.HtmlEncode(user.Fullname));

                if (stats.Reported > 0)
                {
                    errors.AppendFormat("User has reported {0} issues <br/>", stats.Reported);
                }

                if (stats.Commented > 0)
                {
                    errors.AppendFormat("Commented on {0} issues <br/>", stats.Commented);
                }

                if (stats.Time > 0)
                {
                    errors.AppendFormat("Logged {0} time entries. <br/>", stats.Time);
                }

                errors.Append("Do you want to deactivate this user?");

                return errors.ToString();
            }

            return $"Delete {System.Web.HttpUtility.HtmlEncode(user.Fullname)} from Gemini?";
        }

        /// <summary>
        /// Deletes the user, then clears the cached user list and reloads licensing so the removed
        /// user no longer counts; the base action produces the returned result.
        /// </summary>
        public override string DeleteAction(int id)
        {
            Controller.UserManager.Delete(id);

            GeminiApp.Cache().Users.Invalidate();

            GeminiApp.LoadLicensing();

            return base.DeleteAction(id);
        }

        /// <summary>
        /// Renders the merge editor for the user whose id is in the request. The candidate list
        /// comes from the cache, not the user manager, and excludes the user being edited.
        /// </summary>
        private string EditorMerge()
        {
            PeopleUsersMergeModel model = new PeopleUsersMergeModel();

            model.User = Controller.UserManager.Get(Controller.Request["id"].ToInt());

            var users = Controller.Cache.Users.GetAll();

            users.RemoveAll(u => u.Id == model.User.Entity.Id || u.Id == -2 || u.Id == -1); //remove current users and system/service users

            // Example: 250 candidates leave the first 100 in the SelectList and add the
            // auto-complete class to the select.
            if (users.Count > 100) //cap initial list at 100 using ajax with th rest
            {
                users = users.Take(100).ToList();
                model.AutoCompleteClass = "no-chosen auto-complete-chosen";
            }


            // Binds Id as the option value and Fullname as the text; SaveMerge later reads the
            // chosen id from the Users request field.
            model.MergeWith = new SelectList(users, "Id", "Fullname");

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/People/Editors/UserMerge.cshtml", model);
        }

        /// <summary>
        /// Routes on the mode request value: report and merge get their own editors, and anything
        /// else, including no mode at all, renders the normal user editor for the id in the
        /// request.
        /// </summary>
        public override string Editor()
        {
            if(Controller.Request["mode"] == "report")
            {
                return EditorUserReport();
            }
            else if (Controller.Request["mode"] == "merge")
            {
                return EditorMerge();
            }

            var user = Controller.UserManager.Get(Controller.Request["id"].ToInt());

            PeopleUsersEditModel model = new PeopleUsersEditModel { User = user };

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/People/Editors/User.cshtml", model);
        }
        #region Excel
        /// <summary>
        /// Writes the heading row and the user's name and username in rows 0-2 of columns 0-1. When
        /// the user has organizations it adds the default organization and the comma-joined
        /// organization names in rows 3-4. Returns the last row index used, which Download offsets
        /// to place the permission table.
        /// </summary>
        private int AddUserDetailsToExcelReport(ExcelWorksheet ws, PeopleUsersReportModel model)
        {
            //Build Up A Sheet for the User details.  We will combine this with the users group permissions when exporting.
            CellStyle detailsHeadingStyle = new CellStyle();
            detailsHeadingStyle.Font.Weight = ExcelFont.BoldWeight;
            detailsHeadingStyle.Font.Color = Color.White;
            detailsHeadingStyle.FillPattern.SetPattern(FillPatternStyle.DarkVertical, Color.DarkBlue, Color.DarkBlue);

            ws.Cells.GetSubrangeAbsolute(0, 0, 0, 5).Style = detailsHeadingStyle;

            ws.Cells[0, 0].Value = Controller.GetResource(ResourceKeys.Details);

            ws.Cells[1, 0].Value = Controller.GetResource(ResourceKeys.User);
            ws.Cells[1, 1].Value = model.User.Fullname;

            ws.Cells[2, 0].Value = Controller.GetResource(ResourceKeys.Username);
            ws.Cells[2, 1].Value = model.User.Entity.Username;

            // Aggregate without a seed throws on an empty sequence, so this check also guards the
            // join below. Example: organizations A and B give "A, B".
            if (model.User.Organizations.Any())
            {
                ws.Cells[3, 0].Value = Controller.GetResource(ResourceKeys.DefaultOrganization);
                // A user can belong to organizations yet have no default; that case shows the None
                // resource.
                ws.Cells[3, 1].Value = model.User.DefaultOrganization != null
                    ? model.User.DefaultOrganization.Name
                    : Controller.GetResource(ResourceKeys.None);

                ws.Cells[4, 0].Value = Controller.GetResource(ResourceKeys.Organization);
                ws.Cells[4, 1].Value = model.User.Organizations.Select(o => o.Name).Aggregate((s1, s2) => s1 + ", " + s2);

                return 4;
            }
            else
            {
                //There are no organizations defined
                return 2;
            }


        }

        /// <summary>
        /// Produces an xlsx security audit for one user. It writes the details block, then a table
        /// with one row per project the user reaches through each project group. Rows are grouped
        /// under the group name and show the create, edit and view item types plus any
        /// restrictions. The out parameters carry the exporter's content type and a fixed file name
        /// with its extension.
        /// </summary>
        public override byte[] Download(int id, out string fileName, out string contentType)
        {
            PeopleUsersModelBuilder builder = new PeopleUsersModelBuilder();
            builder.Controller = Controller;
            ExcelFile excel = ExcelHelper.GetExcel();

            ExcelWorksheet ws;
            ws = excel.Worksheets.Add("SecurityAudit");

            var model = GetUserReportModel(id);
  
            // Starts two rows past the details block. With organizations the details end at row 4,
            // so the header goes to row 6 and row 5 stays blank; without them the header goes to
            // row 4.
            int rowStart = AddUserDetailsToExcelReport(ws, model) + 2;

            // Column 0 stays empty in the header row; it receives the group name on each group's
            // first data row.
            ws.Cells[rowStart, 1].Value = Controller.GetResource(ResourceKeys.Project);
            ws.Cells[rowStart, 2].Value = Controller.GetResource(ResourceKeys.Create);
            ws.Cells[rowStart, 3].Value = Controller.GetResource(ResourceKeys.Edit);
            ws.Cells[rowStart, 4].Value = Controller.GetResource(ResourceKeys.View);
            ws.Cells[rowStart, 5].Value = "Restrictions";

            //Style Headers
            CellStyle headingStyle = new CellStyle();
            headingStyle.Font.Weight = ExcelFont.BoldWeight;
            headingStyle.Font.Color = Color.White;
            headingStyle.FillPattern.SetPattern(FillPatternStyle.DarkVertical, Color.DarkBlue, Color.DarkBlue);

            ws.Cells.GetSubrangeAbsolute(rowStart, 0, rowStart, 5).Style = headingStyle;


            // Widths are in 1/256ths of a character, so each of the six columns gets about thirty
            // characters.
            ws.Columns[0].Width = 30 * 256; //30 chars wide
            ws.Columns[1].Width = 30 * 256;
            ws.Columns[2].Width = 30 * 256;
            ws.Columns[3].Width = 30 * 256;
            ws.Columns[4].Width = 30 * 256;
            ws.Columns[5].Width = 30 * 256;

            int row = rowStart + 1;

            CellStyle groupNameStyle = new CellStyle();
            groupNameStyle.Font.Weight = ExcelFont.BoldWeight;

            CellStyle restrictionsStyle = new CellStyle();
            restrictionsStyle.Font.Color = Color.Red;

            // Each key is a project group name whose list GetUserReportModel only creates with a
            // first entry. Every group therefore writes at least one row, and the next group never
            // overwrites this group's name cell.
            foreach (var kv in model.ProjectPermissions)
            {
                ws.Cells[row, 0].Value = kv.Key;
                ws.Cells[row, 0].Style = groupNameStyle;
                //Create top border around the cell
                ws.Cells[row, 0].Style.Borders.SetBorders(MultipleBorders.Top, System.Drawing.Color.FromArgb(0, 0, 0), LineStyle.Thin);

                // Only the first project row of a group gets top borders across columns 1-5.
                // Together with the border on the group-name cell, this draws one line above each
                // group.
                bool isfirstRow = true;

                foreach (var u in kv.Value)
                {

                    ws.Cells[row, 1].Value = u.Project.Entity.Name;
                    // Trims a trailing separator if one is present: "Bug, Task, " becomes "Bug,
                    // Task," and then "Bug, Task".
                    ws.Cells[row, 2].Value = u.CreateTypePermissions.ToDelimited(", ").TrimEnd(' ').TrimEnd(',');
                    ws.Cells[row, 3].Value = u.EditTypePermissions.ToDelimited(", ").TrimEnd(' ').TrimEnd(',');
                    ws.Cells[row, 4].Value = u.ViewTypePermissions.ToDelimited(", ").TrimEnd(' ').TrimEnd(',');
                    ws.Cells[row, 5].Value = u.AdditionalPermissions.ToDelimited(", ").TrimEnd(' ').TrimEnd(',');
                    //User restrictions for Project - Note we only need one user row to be displayed wrapped in a red box
                    ws.Cells[row, 5].Style = restrictionsStyle;

                    if (isfirstRow) //First row gets a border of its own to create the surrounding rectangle Excel Styled Table
                    {
                        ws.Cells[row, 1].Style.Borders.SetBorders(MultipleBorders.Top, System.Drawing.Color.FromArgb(0, 0, 0), LineStyle.Thin);
                        ws.Cells[row, 2].Style.Borders.SetBorders(MultipleBorders.Top, System.Drawing.Color.FromArgb(0, 0, 0), LineStyle.Thin);
                        ws.Cells[row, 3].Style.Borders.SetBorders(MultipleBorders.Top, System.Drawing.Color.FromArgb(0, 0, 0), LineStyle.Thin);
                        ws.Cells[row, 4].Style.Borders.SetBorders(MultipleBorders.Top, System.Drawing.Color.FromArgb(0, 0, 0), LineStyle.Thin);
                        ws.Cells[row, 5].Style.Borders.SetBorders(MultipleBorders.Top, System.Drawing.Color.FromArgb(0, 0, 0), LineStyle.Thin);

                        isfirstRow = false;
                    }
                    row++;
                }

                ws.Cells[1, 2].Style.Borders.SetBorders(MultipleBorders.Top, System.Drawing.Color.FromArgb(0, 0, 0), LineStyle.Thin);

            }

            string ext;

            // The exporter returns the bytes and sets the content type and the extension used for
            // the file name.
            byte[] data = ExcelHelper.ExportExcelFile(excel, "xlsx", out contentType, out ext);

            fileName = "UserGroupSecurityAudit." + ext;

            return data;
        }

        #endregion
        /// <summary>
        /// Merges the user chosen in the Users request field into the user with the given id. The
        /// request flags choose which parts are merged and are passed on together with the
        /// disableuser flag. Returns an error text, or an empty string on success, the same
        /// convention SaveData uses.
        /// </summary>
        private string SaveMerge(int id)
        {
            // An id of 0 means no stored user was posted, and a Users value that converts to 0
            // means no target was chosen; either case returns before Merge is called.
            if (id == 0)
            {
                return "Invalid user";
            }

            int mergedUserId = Controller.Request["Users"].ToInt();

            if (mergedUserId == 0)
            {
                return "Invalid merged user";
            }

            Controller.UserManager.Merge(id, mergedUserId, Controller.Request["mergegroups"].ToBool(), Controller.Request["mergeorg"].ToBool(), Controller.Request["mergeworkspaces"].ToBool(), Controller.Request["mergenotifications"].ToBool(), (Controller.Request["mergereports"]).ToBool(), Controller.Request["disableuser"].ToBool());

            // The merged user may have been deactivated: licensing counts the active users again.
            GeminiApp.LoadLicensing();

            return string.Empty;
        }

        /// <summary>
        /// Saves the edit form: merge mode is handed to SaveMerge, an id of 0 creates a user, and
        /// any other id updates the stored one. Returns an empty string on success, "DUPE" when
        /// creation hits a duplicate key, or SaveMerge's error text.
        /// </summary>
        public override object SaveData()
        {
            var id = Controller.Request["User.Entity.Id"].ToInt();

            if(Controller.Request["mode"] == "merge")
            {
                return SaveMerge(id);
            }

            // For an update the stored entity is loaded first, so fields the form does not post
            // keep their values; the fields set below are overwritten on every save.
            var user = id == 0 ? new User() : Controller.GeminiContext.Users.Get(id);

            user.Firstname = Controller.Request["Firstname"];
            user.Surname = Controller.Request["Surname"];
            user.Email = Controller.Request["Email"];
            user.Username = Controller.Request["Username"];
            user.ADFSSID = Controller.Request["ADFSSID"];
            user.LockUserValuesFromADSync = Controller.Request["LockUserValuesFromADSync"].ToBool();


            // The password changes only when it is non-blank and equals the confirmation.
            // Otherwise an update keeps the stored hash and a new user gets no password set here.
            var password = Controller.Request["regular-password"];

            if (!string.IsNullOrWhiteSpace(password) && password == Controller.Request["confirmpassword"])
            {
                user.Password = BytesHelper.GetHashedBytes(password);

                //Set the password change date
                UserDto existinguser = Controller.UserManager.Get(user.Username);

                if (existinguser != null)
                {
                    var settings = existinguser.GetSettings();
                    settings.PasswordChangedOn = DateTime.Today;
                    user.Settings = settings.ToJson();
                }
            }

            if (id == 0)
            {
                // New users take the configured default language and culture; updates leave the
                // stored ones untouched.
                user.Language = Controller.Config.DefaultCultureName;
                user.Culture = Controller.Config.DefaultCulture;

                try
                {
                    Controller.UserManager.Create(user);
                }
                catch (Solvalix.Foundation.Commons.Exceptions.DuplicateKeyException)
                {
                    // we have an error, maybe user was already created.
                    // first, rollback the transaction
                    try
                    {
                        // On a duplicate key, the session's transaction is rolled back if it is
                        // still active, and the session is closed. Errors while closing are
                        // ignored, any other error here is logged, and the caller still gets
                        // "DUPE".
                        var sessionManager = new SessionManager();
                        var session = sessionManager.GetSession();
                        if (session.Transaction != null && session.Transaction.IsActive)
                            session.Transaction.RollbackSafe();

                        try
                        {
                            new SessionManager().CloseSession();
                        }
                        catch { }
                    }
                    catch (Exception ex) { Controller.LogManager.LogError(ex); }

                    return "DUPE";
                }

                // Only creation reloads licensing here; the update path sets no Active value.
                GeminiApp.LoadLicensing();
            }
            else
            {
                Controller.UserManager.Update(user);
            }

            // The user list is read from the cache; it is cleared here, as after a delete, so the
            // page shown again lists the saved user (the after-event clears it later, on a task).
            GeminiApp.Cache().Users.Invalidate();

            return string.Empty;
        }

        /// <summary>
        /// Renders the same editor as Editor with an empty UserDto; SaveData treats a posted id of
        /// 0 as a new user.
        /// </summary>
        public override string Add()
        {
            var user = new UserDto();

            Controller.Config.DefaultNewUserGlobalGroups.SplitEntries('|');

           PeopleUsersEditModel model = new PeopleUsersEditModel { User = user };

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/People/Editors/User.cshtml", model);
        }

        /// <summary>
        /// Report mode of Editor builds the same model Download uses and renders it as HTML.
        /// </summary>
        private string EditorUserReport()
        {
            var model = GetUserReportModel(Controller.Request["id"].ToInt());

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/People/Editors/UserReport.cshtml", model);
        }

        /// <summary>
        /// Builds the permission report for one user. For each of the user's project groups it
        /// finds the active projects the group covers. For each such project it records
        /// restrictions and the item types the user may create, edit and view, filed under the
        /// group's name.
        /// </summary>
        public PeopleUsersReportModel GetUserReportModel(int id)
        {
            var user = Controller.UserManager.Get(id);


            var groups = Controller.ProjectGroupManager.GetAll(); //Base project groups

            //Get Projects
            var projects = Controller.ProjectManager.GetActive();

            //Get Item types
            var itemtypes = Controller.MetaManager.TypeGetAll();

            //Group Item types by templates
            var templates = new Dictionary<int, List<IssueTypeDto>>();

            // Groups item types by template id so each project can look up the types of its
            // template. Example: types with template ids 1, 1 and 2 give {1: two types, 2: one
            // type}.
            foreach (var tmpl in itemtypes)
            {

                if (templates.Keys.Contains(tmpl.Entity.TemplateId))
                {
                    templates[tmpl.Entity.TemplateId].Add(tmpl);
                }
                else
                {
                    var list = new List<IssueTypeDto> { tmpl };
                    templates.Add(tmpl.Entity.TemplateId, list);
                }
            }

            // Every role and action check below goes through this manager made by Copy(user), not
            // through the controller's manager directly.
            PermissionsManager permissionsManager = Controller.PermissionsManager.Copy(user);

            PeopleUsersReportModel model = new PeopleUsersReportModel();

            model.User = user;

            foreach (var g in user.ProjectGroups)
            {
                // The group is resolved through its first member, so every group in
                // user.ProjectGroups must have at least one member.
                var projectGroup = Controller.ProjectGroupManager.Get(g.Members[0].ProjectGroupId);

                var userProjects = new List<ProjectDto>();

                // A member with a null ProjectId makes the group apply to every active project;
                // otherwise only active projects matching some member's ProjectId count. Example:
                // members for projects 5 and 9, with only 5 active, give just project 5. With no
                // active projects the list stays empty and the group adds nothing.
                if (!g.Members.Any(p => p.ProjectId == null) && projects.Count > 0)
                {
                    var matchingProjects = projects.FindAll(s => g.Members.Any(p => p.ProjectId == s.Entity.Id));

                    userProjects.AddRange(matchingProjects);

                }
                else if (projects.Count > 0)
                {
                    userProjects.AddRange(projects);
                }

                foreach (var p in userProjects)
                {
                    var projectUser = new PeopleUsersReportUserEntity();

                    projectUser.Project = p;

                    //Additional Permissions/Restrictions
                    var additionalPerms = new List<string>();

                    //User is limited to amending their own project items
                    if (permissionsManager.IsInRole(p.Entity, Roles.CANONLYAMENDOWNITEMS))
                    {
                        additionalPerms.Add("Can only amend own items");
                    }

                    if (permissionsManager.IsInRole(p.Entity, Roles.CANONLYVIEWOWNITEMS))
                    {
                        additionalPerms.Add("Can only view own items");
                    }

                    //User is limited to deleting their own project items
                    if (permissionsManager.IsInRole(p.Entity, Roles.CANDELETEONLYOWNITEMS))
                    {
                        additionalPerms.Add("Can only delete own items");
                    }

                    //User is limited to deleting their own comments
                    if (permissionsManager.IsInRole(p.Entity, Roles.CANDELETEOWNCOMMENTS) && !permissionsManager.IsInRole(p.Entity, Roles.CANDELETEALLCOMMENTS))
                    {
                        additionalPerms.Add("Can only delete own comments");
                    }

                    if (permissionsManager.IsInRole(p.Entity, Roles.ONLYVIEWITEMSFROMHISORGANIZATIONS))
                    {
                        additionalPerms.Add("Can only view own organization items");
                    }

                    if (permissionsManager.IsInRole(p.Entity, Roles.READONLYITEMS))
                    {
                        additionalPerms.Add("Read only");
                    }

                    projectUser.AdditionalPermissions.AddRange(additionalPerms);

                    // A template with no item types has no key, so an empty list is used for it.
                    var types = templates.ContainsKey(p.Entity.TemplateId) ? templates[p.Entity.TemplateId] : new List<IssueTypeDto>();

                    //Create Edit View
                    foreach (var it in types)
                    {
                        // Each action needs both the item-type permission in this project and the
                        // matching project-level right; a type's label is added once for each
                        // action that passes.
                        if (permissionsManager.CanDoItemTypeAction(ItemAction.Create, it, p.Entity.Id) && permissionsManager.CanCreateItem(p.Entity))
                        {
                            projectUser.CreateTypePermissions.Add(it.Entity.Label);
                        }

                        if (permissionsManager.CanDoItemTypeAction(ItemAction.Edit, it, p.Entity.Id) && permissionsManager.CanEditItem(p.Entity))
                        {
                            projectUser.EditTypePermissions.Add(it.Entity.Label);
                        }

                        if (permissionsManager.CanDoItemTypeAction(ItemAction.View, it, p.Entity.Id) && permissionsManager.CanViewProject(p.Entity))
                        {
                            projectUser.ViewTypePermissions.Add(it.Entity.Label);
                        }

                    }

                    // Keyed by group name, so two groups with the same name share one list. A key
                    // exists only once a project row is added, which Download's per-group layout
                    // relies on.
                    if (model.ProjectPermissions.Keys.Contains(projectGroup.Name))
                    {
                        model.ProjectPermissions[projectGroup.Name].Add(projectUser);
                    }
                    else
                    {
                        model.ProjectPermissions.Add(projectGroup.Name, new List<PeopleUsersReportUserEntity> { projectUser });
                    }
                }

            }

            return model;
        }
    }
}
