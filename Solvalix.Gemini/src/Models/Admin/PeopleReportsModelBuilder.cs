/*
 * Admin builder for the Excel report permissions screen. GetModel walks each report listed by the
 * ExcelReportsManager singleton and matches it to a stored permission by filename, ignoring case.
 * A matched report shows that permission with its group names; an unmatched one shows an unsaved
 * placeholder labelled "Everyone". Editor renders the form for a stored or a new permission,
 * SaveData creates or updates it from the posted fields, and DeleteAction removes the stored
 * permission and the report itself.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Managers;
using System;
using System.Text;
using System.Web;

namespace Solvalix.Gemini.Models.Admin
{
    public class PeopleReportsModelBuilder : BaseAdminModelBuilder
    {
        public override BaseAdminModel GetModel()
        {
            var model = new PeopleReportsModel();

            var manager = Singleton<ExcelReportsManager>.Instance;

            var manifest = manager.Reports;

            var permissions = new ReportPermissionsManager(Controller.IssueManager).GetAll();

            // The sort orders only the list searched below; the model keeps the manifest's order.
            permissions.Sort((x, y) => x.Name.CompareTo(y.Name));

            var projectGroups = Controller.ProjectGroupManager.GetAll();

            foreach (var report in manifest)
            {
                // Each manifest entry's Key is the report filename and its Value the display name,
                // as the placeholder below uses them.
                var item = permissions.Find(c => c.Filename.Equals(report.Key, StringComparison.InvariantCultureIgnoreCase));

                if (item == null)
                {
                    // The placeholder is not saved here and has no group ids, only the "Everyone"
                    // label.
                    item = new ReportPermission();
                    item.Filename = report.Key;
                    item.Name = report.Value;
                    item.GroupNames = "Everyone";
                }
                else
                {
                    StringBuilder builder = new StringBuilder();
                    // Group ids with no matching project group are skipped; the names are joined
                    // with ", " and the last separator trimmed, e.g. "Admins, Users, " becomes
                    // "Admins, Users".
                    foreach (var group in item.Groups)
                    {
                        var pgroup = projectGroups.Find(g => g.Id == group);

                        if (pgroup != null)
                            builder.AppendFormat("{0}, ", pgroup.Name);
                    }

                    if (builder.Length > 0)
                        item.GroupNames = builder.ToString(0, builder.Length - 2);
                }

                model.Permissions.Add(item);
            }
            
            return model;
        }

        public override string Add()
        {
            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/People/Editors/PermissionsAdd.cshtml", null);
        }

        public override object SaveData()
        {
            var name = Controller.Request["name"];

            var filename = Controller.Request["filename"];

            var id = Controller.Request["PermissionId"].ToInt(0);

            ReportPermission permission = null;

            // Id 0 builds a new permission from the posted name and filename; otherwise the stored
            // one is loaded and the posted name and filename are not applied.
            if (id == 0)
            {
                permission = new ReportPermission() { Name = name, Filename = filename };
            }
            else
            {
                permission = Controller.GeminiContext.ReportPermissions.Get(id);
            }

            // In both cases the groups are replaced by the comma-separated AssignedGroups list.
            permission.Groups = Controller.Request["AssignedGroups"].ToIntList(',', true);

            if (id == 0)
                new ReportPermissionsManager(Controller.IssueManager).Create(permission);
            else
                new ReportPermissionsManager(Controller.IssueManager).Update(permission);

            return string.Empty;
        }

        public override string DeleteAction(int id)
        {
            var reportManager = new ReportPermissionsManager(Controller.IssueManager);
            var name = Controller.Request["name"];

            if (name.IsEmpty())
                throw new Exception("Cannot delete report, not found");

            // Id 0 means the report has no stored permission, so only the report file is deleted.
            if (id != 0)
            {
                reportManager.Delete(id);
            }

            var manager = Singleton<ExcelReportsManager>.Instance;

            manager.Delete(name);
            
            return string.Empty;
        }

        public override string Editor()
        {
            var id = Controller.Request["Id"].ToInt();

            PeopleReportsEditorModel model = new PeopleReportsEditorModel();

            // Id 0 opens a report that has no permission yet: the request supplies its display
            // name and filename, and group 1 is preselected.
            if (id == 0)
            {
                model.Permission = new ReportPermission();

                model.Permission.Name = Controller.Request["friendlyNanme"];
                model.Permission.Filename = Controller.Request["name"];
                model.Permission.Groups.Add(1);
            }
            else
            {
                model.Permission = new ReportPermissionsManager(Controller.IssueManager).Get(id);
            }

            // The permission's Groups ids mark which project groups start selected.
            model.ProjectGroups = new System.Web.Mvc.MultiSelectList(Controller.ProjectGroupManager.GetAll(), "Id", "Name", model.Permission.Groups);

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/People/Editors/ReportsEdit.cshtml", model);
        }
    }
}
