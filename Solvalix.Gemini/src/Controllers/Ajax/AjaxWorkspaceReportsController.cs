/*
 * Serves the workspace reports pane. GetModel lists the Excel reports held by the shared
 * ExcelReportsManager singleton, keeping those the current user may see for the projects in the
 * request's issue filter. GetReportsList returns that model as JSON, and GetReportsPane renders it
 * into content and toolbar partial views. UploadReport lets global admins store a workbook under
 * App_Data/reports and reinitializes the singleton, so later GetModel calls include it.
 */
using Solvalix.Foundation.Utility.Helpers;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Models;
using System;
using System.IO;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;
using FileHelper = Solvalix.Gemini.Infrastructure.Helpers.FileHelper;


namespace Solvalix.Gemini.Controllers.Ajax
{
    [ValidateInput(false), SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly), OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    public class AjaxWorkspaceReportsController : BaseAjaxController
    {
        [HttpPost]
        public ActionResult GetReportsList(string filter)
        {
            var filterModel = IssueFilterHelper.GetFilter(filter, UserContext);

            WorkspaceReportsModel model = GetModel(filterModel);

            return JsonSuccess(model);
        }


        [HttpPost]
        public ActionResult GetReportsPane(string filter)
        {
            var filterModel = IssueFilterHelper.GetFilter(filter, UserContext);

            WorkspaceReportsModel model = GetModel(filterModel);

            return JsonSuccess(new { Content = RenderPartialViewToString(this, "~/Views/Workspace/Reports/Reports.cshtml", model), Script = "gemini_reports.render", Toolbar = RenderPartialViewToString(this, "~/Views/Workspace/Reports/ReportsToolbar.cshtml", model) }); 
        }

        [HttpPost]
        public ActionResult UploadReport(string qqfile)
        {
            // Only global admins may upload report templates.
            if (!CurrentUser.IsGlobalAdmin)
            {
                return JsonNoPermissions();
            }

            string fileName = qqfile;

            var att = new IssueAttachment();
            // A multipart upload is taken when no qqfile request value is present and a file was
            // posted; otherwise the raw request body is the file and qqfile names it.
            if (string.IsNullOrEmpty(Request["qqfile"]) && Request.Files != null && Request.Files.Count > 0)
            {
                fileName = Request.Files[0].FileName;
                // The name is cut to the part after the last slash or backslash, so "C:\x\r.xlsx"
                // becomes "r.xlsx"; with no separator, -1 + 1 keeps the whole name.
                fileName = fileName.Substring(fileName.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
                att.Name = fileName;
                att.ContentLength = (int)Request.Files[0].InputStream.Length; 
                att.ContentType = Request.Files[0].ContentType;

                var data = new byte[att.ContentLength];
                Request.Files[0].InputStream.Read(data, 0, att.ContentLength);
                att.Content = data;
            }
            else
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    fileName = fileName.Substring(fileName.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
                }
                att.ContentLength = (int)Request.InputStream.Length;
                // A raw body carries no content type of its own, so one is looked up from the file
                // extension.
                att.ContentType = ContentHelper.GetFileContentType(FileHelper.GetFileExtension(fileName));
                att.Name = fileName;

                var data = new byte[att.ContentLength];
                Request.InputStream.Read(data, 0, att.ContentLength);
                att.Content = data;
            }

            // Only Excel extensions are written, and the check is case-sensitive; any other file
            // is dropped, yet the call still returns success.
            if (fileName.EndsWith(".xlsx") || fileName.EndsWith(".xls") || fileName.EndsWith(".xlsm"))
            {
                // An existing file with the same name is overwritten.
                System.IO.File.WriteAllBytes(Server.MapPath($"~/App_Data/reports/{fileName}"), att.Content);
                Singleton<ExcelReportsManager>.ReInitialize();
            }

            return JsonSuccess(string.Empty);
        }

        WorkspaceReportsModel GetModel(IssuesFilter filter)
        {
            var model = new WorkspaceReportsModel();

            model.CurrentPageCard = CurrentCard;

            var transformed = ItemFilterManager.TransformFilter(filter);

            var reportPermissionsManager = new ReportPermissionsManager(IssueManager);
            var reportPermissions = reportPermissionsManager.GetAll();

            foreach (var report in Singleton<ExcelReportsManager>.Instance.Reports)
            {
                // Permission records are matched to reports by file name, ignoring case.
                var permission = reportPermissions.Find(r => r.Filename.Equals(report.Key, StringComparison.InvariantCultureIgnoreCase));
                
                // A report with no permission record is listed for every user; otherwise
                // CanViewReport decides, using the projects from the transformed filter.
                if (permission == null || reportPermissionsManager.CanViewReport(PermissionsManager, CurrentUser, permission, transformed.ProjectsIn))
                {
                    // The singleton's key is the template file name and its value is the display
                    // name.
                    model.Reports.Add(new WorkspaceReportsModel.Report() { Name = report.Value, Template = report.Key });
                }
            }

            return model;
        }
    }
}
