/*
 * Drives the admin screens for organizations: listing, creating, editing, inline property edits,
 * member management and deletion. Add and Editor render the Organization partial view with a
 * member picker built by GetMembers, and SaveData reads the same form fields back and reconciles
 * memberships against the selected user ids. Deleting takes two calls. DeleteMessage first builds
 * confirmation HTML that, when issues are linked, holds a select of target organizations.
 * DeleteAction then reads that select's value from the request to move issues before removing the
 * organization. In members mode, Editor renders a report instead of the editor.
 */
namespace Solvalix.Gemini.Models.Admin
{
    using Solvalix.Foundation.Commons.Extensions;
    using static Solvalix.Gemini.Commons.Constants;
    using Solvalix.Gemini.Commons.Dto;
    using Solvalix.Gemini.Commons.Entity;
    using Solvalix.Gemini.Commons.Entity.Security;
    using Solvalix.Gemini.Infrastructure;
    using Solvalix.Gemini.Infrastructure.Managers;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Web.Mvc;

    public class PeopleOrganizationsModelBuilder : BaseAdminModelBuilder
    {
        public override BaseAdminModel GetModel()
        {
            return new PeopleOrganizationModel
            {
                Organizations = Controller.GeminiContext.Organizations.GetAll()
            };
        }

        public override string DeleteAction(int id)
        {
            OrganizationManager orgManager = new OrganizationManager(Controller.ProjectGroupManager);

            // The confirm dialog's select (DeleteMessage) is named "new-organization"; when it is
            // absent (no issues to move), issues are not moved before the delete.
            string moveTo = Controller.Request["new-organization"];

            if (moveTo != null)
            {
                // The move runs before Delete, while the id still points at an existing
                // organization.
                orgManager.MoveIssuesToOrganization(id, moveTo.ToInt());
            }

            orgManager.Delete(id);

            return "OK";
        }

        public override string DeleteMessage(int id)
        {
            OrganizationManager orgManager = new OrganizationManager(Controller.IssueManager);

            Organization org = orgManager.Get(id);

            StringBuilder sb = new StringBuilder();

            // The name is HTML-encoded because the message goes back as raw HTML.
            sb.AppendFormat("<h2>Delete organization: {0}?</h2>", HttpUtility.HtmlEncode(org.Name));

            // The member count is only reported as a warning; this method changes nothing.
            if (org.Members.Any())
            {
                sb.AppendLine(string.Format("{0} members will be removed from the organization. Please review security for these users.", org.Members.Count));
            }

            //Are there any issue linked?
            IssuesFilter filter = new IssuesFilter();

            // Closed issues are included so that every issue tied to the organization is counted,
            // not just open ones.
            filter.IncludeClosed = true;
            filter.Organizations = id.ToString();

            int totalCount = 0;
            // The 0 and 1 arguments keep the fetched list small: only whether any issue exists
            // matters here, and the full number comes back through totalCount.
            List<Gemini.Commons.Dto.IssueDto> issues = Controller.IssueManager.GetFiltered(filter, 0, 1, out totalCount);

            if (issues.Any())
            {
                sb.AppendLine(string.Format("{0} issues need moving to a new organization:", totalCount));

                // The select's name must match the request key DeleteAction reads; renaming one
                // without the other means issues are never moved.
                sb.AppendFormat("<br/><select name='new-organization' id='new-organization'>", new object[0]);

                sb.AppendFormat("<option value='0'>{0}</option>", Controller.GetResource(ResourceKeys.None));

                List<Organization> organizations = orgManager.GetAll();

                // The organization being deleted is left out of the targets so issues cannot be
                // moved onto it.
                foreach(Organization o in organizations.Where(o => o.Id != org.Id))
                {
                    sb.AppendFormat("<option value={0}>{1}</option>", o.Id, HttpUtility.HtmlEncode(o.Name));
                }

                sb.AppendLine("</select>");
            }

            return sb.ToString();
        }

        public override string Add()
        {
            // An id of 0 opens a blank organization for creation; any other id loads the existing
            // one, so Add also serves as an edit entry.
            int id = Controller.Request["id"].ToInt();
            
            PeopleOrganizationEditModel model = new PeopleOrganizationEditModel();

            model.Organization = id == 0 ? new Organization() : Controller.GeminiContext.Organizations.Get(id);

            GetMembers(model);

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/People/Editors/Organization.cshtml", model);
        }

        /// <summary>
        /// Builds the member multi-select from active users only: current members first, then up to
        /// 100 other users, each group in case-insensitive full-name order.
        /// </summary>
        private void GetMembers(PeopleOrganizationEditModel model)
        {
            var users = Controller.Cache.Users.GetAll().FindAll(u => u.Active);

            // Lower-casing both sides makes the sort ignore case, e.g. "adams" sorts before
            // "Baker".
            users.Sort((x, y) => x.Fullname.ToLowerInvariant().CompareTo(y.Fullname.ToLowerInvariant()));

            // Members are matched by UserId against active users only, so inactive members neither
            // appear in the list nor count as selected.
            List<Commons.Entity.User> modeledUser = users.FindAll(u => model.Organization.Members.Find(m => m.UserId == u.Id) != null);

            List<int> modeledUserIds = modeledUser.Select(u => u.Id).ToList();
            List<Commons.Entity.User> finalUsers = new List<Gemini.Commons.Entity.User>();
            List<Commons.Entity.User> nonMemberUsers = new List<Gemini.Commons.Entity.User>();

            // Example: with 350 active users of whom 5 are members, the list holds those 5 plus
            // the first 100 non-members by name, 105 entries.
            foreach (var user in users)
            {
                if (modeledUserIds.Contains(user.Id))
                {
                    finalUsers.Add(user);
                }
                else if (nonMemberUsers.Count < 100)
                {
                    nonMemberUsers.Add(user);
                }
            }

            if (nonMemberUsers.Count > 0)
            {
                finalUsers.AddRange(nonMemberUsers);
            }

            // The member ids become the selected values, so existing members show as chosen.
            model.Members = new MultiSelectList(finalUsers, "Id", "Fullname", modeledUserIds);

            // The class is chosen from the full active count, not the capped list: above 100 users
            // the view gets the auto-complete classes, otherwise none.
            model.Classes = users.Count > 100 ? "no-chosen auto-complete-chosen" : string.Empty;
        }

        public override object SaveData()
        {
            Organization org = new Organization();

            int id = Controller.Request["id"].ToInt();

            OrganizationManager orgManager = new OrganizationManager(Controller.ProjectGroupManager);

            if (id == 0)
            {
                // Duplicate names are checked only on creation, case-insensitively with the
                // invariant culture, so "Sales" blocks "SALES"; a rejected create returns a failed
                // JsonResponse before anything is written.
                List<Organization> organizations = Controller.GeminiContext.Organizations.GetAll();

                org.Name = Controller.Request["OrganizationName"] ?? string.Empty;

                org.Description = Controller.Request["OrganizationDescription"] ?? string.Empty;

                //Control if we have the same values
                if (organizations.Count > 0 && organizations.Any(s => s.Name.Equals(org.Name, System.StringComparison.InvariantCultureIgnoreCase)))
                {
                    return  new JsonResponse() { Message = "Organization name already exists" , Success = false};
                }

                // org is replaced by what Create returns, and the membership calls below use that
                // object's Id.
                org = orgManager.Create(org);
            }
            else
            {
                org = Controller.GeminiContext.Organizations.Get(id);

                // Missing form fields become empty strings rather than null; renames on this path
                // skip the duplicate-name check.
                org.Name = Controller.Request["OrganizationName"] ?? string.Empty;

                org.Description = Controller.Request["OrganizationDescription"] ?? string.Empty;

                org = orgManager.Update(org);
            }

            List<int> selectedMembers = Controller.Request["Users"].SplitEntries();

            // Membership is reconciled as two set differences against the stored members, e.g.
            // selected {1,2,3} against stored {2,4} adds 1 and 3 and deletes 4; unchanged members
            // are left alone.
            IEnumerable<int> addedMemebers = selectedMembers.Except(org.Members.Select(gg => gg.UserId));

            IEnumerable<int> removedMembers = org.Members.Select(gg => gg.UserId).Except(selectedMembers);

            foreach (int did in addedMemebers)
            {
                orgManager.CreateMembership(new OrganizationMembership { OrganizationId = org.Id, UserId = did });
            }

            foreach (int did in removedMembers)
            {
                orgManager.DeleteMembership(org.Id, did, true);
            }

            // An empty string signals success; only the duplicate-name path returns a
            // JsonResponse.
            return string.Empty;
        }

        public override string GetProperty(int id, string property)
        {
            Organization org = Controller.GeminiContext.Organizations.Get(id);

            return GetValue(org, property);
        }

        public override string SaveProperty(int id, string property, string value)
        {
            Organization org = Controller.GeminiContext.Organizations.Get(id);

            // A rename is refused when any organization already has that name, ignoring case; the
            // current name is returned and nothing is saved.
            if(property == "Name")
            {
                List<Organization> organizations = Controller.GeminiContext.Organizations.GetAll();

                if (organizations.Count > 0 && organizations.Any(s => s.Name.Equals(value, System.StringComparison.InvariantCultureIgnoreCase)))
                {
                    return org.Name;
                }
            }
            SetValue(org, property, value);

            OrganizationManager orgManager = new OrganizationManager(Controller.ProjectGroupManager);

            org = orgManager.Update(org);

            // The value is read back from the entity Update returned, so the caller sees what was
            // stored.
            return GetValue(org, property);
        }

        public override string Editor()
        {
            // Without a mode parameter the edit form is shown; "members" switches to the
            // membership report.
            string mode = Controller.Request["mode"] ?? "edit";

            if (mode == "members")
            {
                return this.MembersInOrganizationReport();
            }

            PeopleOrganizationEditModel model = new PeopleOrganizationEditModel();

            model.Organization = Controller.GeminiContext.Organizations.Get(Controller.Request["id"].ToInt());

            GetMembers(model);

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/People/Editors/Organization.cshtml", model);
        }

        /// <summary>
        /// Lists each member with the other organizations they belong to, sorted by surname.
        /// </summary>
        private string MembersInOrganizationReport()
        {
            PeopleOrganizationMembershipModel model = new PeopleOrganizationMembershipModel();

            model.Organization = Controller.GeminiContext.Organizations.Get(Controller.Request["id"].ToInt());

            List<UserDto> users = new List<UserDto>();

            model.Organization.Members.ForEach(m =>
            {
                // Each member is fetched one at a time through UserManager by UserId.
                users.Add(Controller.UserManager.Get(m.UserId));
            });

            model.MembershipData = new List<Commons.Entity.Pair<UserDto, string>>();

            users = users.OrderBy(u => u.Entity.Surname).ToList();

            users.ForEach(delegate (UserDto u)
            {
                Pair<UserDto, string> data = new Pair<UserDto, string>();

                data.Key = u;

                // Other organizations are joined with ", ", e.g. memberships in Sales, Support and
                // this one give "Sales, Support"; with none left the text is "None". The Any check
                // guards Aggregate, which throws on an empty sequence.
                data.Value = u.Organizations.Any(o => o.Id != model.Organization.Id) ? u.Organizations.Where(o => o.Id != model.Organization.Id).Select(o => o.Name).Aggregate((s1, s2) => s1 + ", " + s2) : "None";

                model.MembershipData.Add(data);
            });

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/People/Editors/OrganizationMembers.cshtml", model);
        }
    }
}
