/*
 * Manages the admin list of Breeze reply email addresses, each tied to zero or more projects.
 * Every entry lives in one BreezeReplyOptions object that GetOptions loads from the global
 * configuration widget store under a fixed key and SaveOptions writes back whole. Each add, edit
 * and delete therefore reads the full list, changes it in memory and saves it again. GetModel
 * turns the list into display pairs of an entry and its project-name text, and Editor and Add
 * render the same partial view. SaveData and DeleteAction raise before and after events from
 * GeminiEventDispatcher around each save.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Mvc;

namespace Solvalix.Gemini.Models.Admin
{
	public class BreezeReplyAddressesModel : BaseAdminModel
	{
		public List<Pair<BreezeReplyOptions.BreezeEmailProjects, string>> Emails { get; set; }

		public BreezeReplyAddressesModel()
		{
			Emails = new List<Pair<Gemini.Commons.Breeze.BreezeReplyOptions.BreezeEmailProjects, string>>();
		}
	}

	public class BreezeReplyAddressesEditModel : BaseAdminModel
	{
		public BreezeReplyOptions.BreezeEmailProjects Email { get; set; }
		public MultiSelectList Projects { get; set; }
	}

	public class BreezeReplyAddressesModelBuilder : BaseAdminModelBuilder
	{
		/// <summary>
		/// Falls back to a new, default BreezeReplyOptions when nothing is stored or the stored
		/// value is null, so this never returns null. Its Emails list can still be null, which
		/// GetModel handles.
		/// </summary>
		public BreezeReplyOptions GetOptions()
		{
			BreezeReplyOptions options = new BreezeReplyOptions();
			var widget = Controller.GeminiContext.GlobalConfigurationWidgetStore.Get<BreezeReplyOptions>("4192EAA7-9D09-4E36-97C3-64FCE039EDB4");
			if (widget != null && widget.Value != null)
			{
				options = widget.Value;
			}

			return options;
		}

		public void SaveOptions(BreezeReplyOptions options)
		{
			Controller.GeminiContext.GlobalConfigurationWidgetStore.Save<BreezeReplyOptions>("4192EAA7-9D09-4E36-97C3-64FCE039EDB4", options);
		}

		public override BaseAdminModel GetModel()
		{
			BreezeReplyAddressesModel model = new BreezeReplyAddressesModel();
			var options = GetOptions();

			if (options.Emails == null)
			{
				options.Emails = new List<BreezeReplyOptions.BreezeEmailProjects>();
			}

			// Sorting by Email only sets the display order; the sorted list is not saved.
			options.Emails.Sort(delegate(BreezeReplyOptions.BreezeEmailProjects x, BreezeReplyOptions.BreezeEmailProjects y)
			{
				return x.Email.CompareTo(y.Email);
			});

			foreach (var emailOption in options.Emails)
			{
				// The label defaults to "All Projects" and is replaced only when at least one
				// project id still resolves to a project. An entry whose projects no longer exist
				// also shows as all projects.
				var item = new Pair<BreezeReplyOptions.BreezeEmailProjects, string>(emailOption, "All Projects");
				var projects = new StringBuilder();
				foreach (var projectId in emailOption.Projects)
				{
					var project = Controller.ProjectManager.Get(projectId);
					if (project != null)
					{
						projects.AppendFormat("{0}, ", project.Entity.Name);
					}
				}
				// Each name found adds a trailing ", ", so the last two characters are cut. For
				// projects Alpha and Beta, "Alpha, Beta, " becomes "Alpha, Beta".
				if (projects.Length > 1)
				{
					projects.Remove(projects.Length - 2, 2);
					item.Value = projects.ToString();
				}

				model.Emails.Add(item);
			}

			return model;
		}

		public override object SaveData()
		{
			// An id of 0 means a new entry; any other id edits the stored entry with that Id.
			var id = Controller.Request["id"].ToInt();
			var options = GetOptions();

			BreezeReplyOptions.BreezeEmailProjects email;
			if (id == 0)
			{
				// add the new Reply Email Addresses entry
				email = new BreezeReplyOptions.BreezeEmailProjects();
				// A new id is one more than the highest in use, so ids 1 and 3 give 4, and an
				// empty list starts at 1. After the highest entry is deleted, its id is handed out
				// again.
				email.Id = options.Emails.Count == 0 ? 1 : options.Emails.Max(o => o.Id) + 1;
			}
			else
			{
				// find the existing entry
				email = options.Emails.Find(o => o.Id == id);
			}

			email.Email = Controller.Request["Email"];
			if (Controller.Request["Project"].HasValue())
			{
				email.Projects = Controller.Request["Project"].ToIntList(',', true);
			}
			else
			{
				email.Projects = new List<int>();
			}
			email.UseUserFullname = Controller.Request["UseUserFullname"].ToBool();
			// The form posts a Disabled flag, so Active is its inverse.
			email.Active = !Controller.Request["Disabled"].ToBool();

			BreezeReplyOptions.BreezeEmailProjects old = null;
			if (id == 0)
			{
				// trigger the BeforeCreated event
				email = GeminiEventDispatcher.Instance.BeforeCreated(Controller.UserContext.User.Entity, email);
				// The instance returned by BeforeCreated is the one added and saved, not the one
				// built above.
				options.Emails.Add(email);
			}
			else
			{
				// trigger the BeforeUpdated event
				var previousEmails = GetOptions();
				// The previous entry comes from a second load of the options, not from the entry
				// whose fields were just overwritten. It is passed as the old value to both
				// BeforeUpdated and AfterUpdated.
				old = previousEmails.Emails.Find(o => o.Id == id);
				email = GeminiEventDispatcher.Instance.BeforeUpdated(Controller.UserContext.User.Entity, email, old);
			}

			// Saving happens between the before and after events, so the After handlers run only
			// once the whole options object has been written.
			SaveOptions(options);

			if (id == 0)
			{
				// trigger the AfterCreated event
				GeminiEventDispatcher.Instance.AfterCreated(Controller.UserContext.User.Entity, email);
			}
			else
			{
				// trigger the AfterUpdated event
				GeminiEventDispatcher.Instance.AfterUpdated(Controller.UserContext.User.Entity, email, old);
			}

			return string.Empty;
		}

		public override string Editor()
		{
			var id = Controller.Request["Id"].ToInt();
			var options = GetOptions();
			var editEmail = options.Emails.Find(o => o.Id == id);

			BreezeReplyAddressesEditModel model = new BreezeReplyAddressesEditModel();
			model.Email = editEmail;
			// Marks the entry's current project ids as selected in a list of all projects, with
			// each project's Entity.Id as the value and Entity.Name as the text.
			model.Projects = new MultiSelectList(Controller.ProjectManager.GetAll(), "Entity.Id", "Entity.Name", editEmail.Projects);

			return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Breeze/Editors/ReplyAddresses.cshtml", model);
		}

		public override string Add()
		{
			// Renders the same editor as Editor, but with a new, empty entry and no projects
			// selected.
			BreezeReplyAddressesEditModel model = new BreezeReplyAddressesEditModel();
			model.Email = new BreezeReplyOptions.BreezeEmailProjects();
			model.Projects = new MultiSelectList(Controller.ProjectManager.GetAll(), "Entity.Id", "Entity.Name");

			return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Breeze/Editors/ReplyAddresses.cshtml", model);
		}

		public override string DeleteMessage(int id)
		{
			var options = GetOptions();
			var email = options.Emails.Find(o => o.Id == id);

			// Builds the confirmation text from the entry's email address.
			return string.Format("Delete {0}?", email.Email);
		}

		public override string DeleteAction(int id)
		{
			var options = GetOptions();
			var email = options.Emails.Find(o => o.Id == id);

			// trigger the BeforeDeleted event
			GeminiEventDispatcher.Instance.BeforeDeleted(Controller.UserContext.User.Entity, email);

			// RemoveAll drops every entry with this id, not only the first one found.
			options.Emails.RemoveAll(o => o.Id == id);
			SaveOptions(options);

			// trigger the AfterDeleted event
			GeminiEventDispatcher.Instance.AfterDeleted(Controller.UserContext.User.Entity, email);

			return string.Empty;
		}
	}
}
