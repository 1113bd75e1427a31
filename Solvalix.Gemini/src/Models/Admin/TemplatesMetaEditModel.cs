/*
 * Carries one meta-data item into and out of the shared editor dialog: an issue type, status,
 * priority, severity, resolution, link type or time type. Each entity constructor copies that
 * entity's fields, switches on the inputs it uses, and sets ControlOrder and ObjectName. The
 * controller constructor instead rebuilds the values from a posted form, which is what the
 * builders' SaveData methods use.
 */
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Infrastructure.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace Solvalix.Gemini.Models.Admin
{
    using Foundation.Commons.Extensions;

    /// <summary>
    /// Encapsulates the data model used to display the meta-data editor modal.
    /// This modal is generic and uses a list of fields to dictate the inputs to be used
    /// and the order of which they are placed in the dialog. This allows us to re-use
    /// the editor functionality.
    /// </summary>
    public class TemplatesMetaEditModel : TemplatesBaseModel
    {
        /// <summary>
        /// Cache for ImagesAvailable; it stays null until the property is first read.
        /// </summary>
        private IEnumerable<SelectListItem> _imagesAvailable = null;

        public TemplatesMetaEditModel(Gemini.Infrastructure.BaseController controller) : base()
        {
            // The controller constructor sets neither ControlOrder nor ObjectName, so its result
            // serves for reading a submission rather than for rendering.
            this.Id = controller.Request["Id"].ToInt();
            this.Label = controller.Request["Label"];
            this.Comment = controller.Request["Comment"];
            // A field counts as enabled when the form posted it at all. An input missing from the
            // dialog gives null and leaves its Enable flag false.
            this.EnableComment = Comment != null;
            this.Color = controller.Request["Color"];
            this.EnableColor = Color != null;
            this.Icon = controller.Request["Icon"];
            this.EnableIcon = Icon != null;
            // A checked checkbox posts "on" and an unchecked one posts nothing, so Flag is true
            // only for "on".
            this.Flag = controller.Request["Flag"]=="on";
            // EnableFlag can't be inferred from Flag, because an unchecked box is simply absent.
            // It is read from a separate EnableFlag value compared with "True".
            this.EnableFlag = controller.Request["EnableFlag"] == "True";
        }

        public TemplatesMetaEditModel(IssueType item) : base()
        {
            this.Id = item.Id;
            this.Label = item.Label;
            this.Icon = item.Image;
            this.EnableIcon = true;
            this.Color = item.Color;
            this.EnableColor = true;
            this.ControlOrder = new List<string>() { "Icon", "Label", "Color" };
            this.ObjectName = "Process";
        }

        public TemplatesMetaEditModel(IssueStatus item) : base()
        {
            this.Id = item.Id;
            this.Label = item.Label;
            this.Icon = item.Image;
            this.EnableIcon = true;
            this.Color = item.Color;
            this.EnableColor = true;
            this.Comment = item.Comment;
            this.EnableComment = true;
            this.Flag = item.IsFinal;
            this.EnableFlag = true;
            this.FlagLabel = "Final?";
            // Status is the only entity whose editor shows all five inputs. Its Flag is labelled
            // "Final?" and maps to IsFinal.
            this.ControlOrder = new List<string>() { "Icon", "Label", "Comment", "Color", "Flag" };
            this.ObjectName = "Status";
        }

        public TemplatesMetaEditModel(IssuePriority item) : base()
        {
            this.Id = item.Id;
            this.Label = item.Label;
            this.Icon = item.Image;
            this.EnableIcon = true;
            this.Color = item.Color;
            this.EnableColor = true;
            this.ControlOrder = new List<string>() { "Icon", "Label", "Color" };
            this.ObjectName = "Priority";
        }

        public TemplatesMetaEditModel(IssueSeverity item) : base()
        {
            this.Id = item.Id;
            this.Label = item.Label;
            this.Icon = item.Image;
            this.EnableIcon = true;
            this.Color = item.Color;
            this.EnableColor = true;
            this.ControlOrder = new List<string>() { "Icon", "Label", "Color" };
            this.ObjectName = "Severity";
        }

        public TemplatesMetaEditModel(IssueResolution item) : base()
        {
            this.Id = item.Id;
            this.Label = item.Label;
            // Here the flag maps to IsResolved and is labelled "Resolved?".
            this.Flag = item.IsResolved;
            this.EnableFlag = true;
            this.FlagLabel = "Resolved?";
            this.ControlOrder = new List<string>() { "Label", "Comment", "Flag" };
            this.ObjectName = "Resolution";
        }

        public TemplatesMetaEditModel(IssueLinkType item) : base()
        {
            this.Id = item.Id;
            this.Label = item.Label;
            // Link and time types keep their text in Description, which is shown in the dialog's
            // Comment input.
            this.Comment = item.Description;
            this.EnableComment = true;
            this.ControlOrder = new List<string>() { "Label", "Comment" };
            this.ObjectName = "Links";
        }

        public TemplatesMetaEditModel(TimeType item) : base()
        {   
            this.Id = item.Id;
            this.Label = item.Label;
            this.Comment = item.Description;
            this.EnableComment = true;
            this.ControlOrder = new List<string>() { "Label", "Comment" };
            this.ObjectName = "Time";
        }

        #region Field Members

        public int Id { get; set; }
        
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Color { get; set; }

        public string Comment { get; set; }

        public bool Flag { get; set; }

        public string FlagLabel { get; set; }
        #endregion

        public bool EnableComment { get; set; }
        public bool EnableFlag { get; set; }
        public bool EnableIcon { get; set; }
        public bool EnableColor { get; set; }

        public List<string> ControlOrder { get; set; }

        public string ObjectName { get; set; }

        /// <summary>
        /// The list is built lazily and cached per instance, so the installed-image lookup runs at
        /// most once per model.
        /// </summary>
        public IEnumerable<SelectListItem> ImagesAvailable
        {
            get
            {
                if (_imagesAvailable == null)
                {
                    var dictionary = ImageHelper.GetInstalledMetaImages(true, GeminiApp.UserContext().Url);
                    // The first image key is preselected; when no images are installed, the
                    // selected value is the empty string.
                    _imagesAvailable = new SelectList(dictionary, "Key", "Value", dictionary.Count > 0 ? dictionary.First().Key : string.Empty);
                }
                return _imagesAvailable;
            }
        }
    }
}
