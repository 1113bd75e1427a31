/*
 * Installs project templates shipped as zip packages. LoadTemplates scans the templates folder for
 * zip files. LoadTemplate reads each package's JSON manifest into a Template, unpacks the
 * package's files into a per-template folder (images go to a separate per-template image folder)
 * and queues the template. SaveTemplate then writes each queued template and its metadata lists to
 * the store inside one transaction. IsInsideFolder checks every path built from the manifest key
 * or a zip entry name, so no file is written outside its target folder. The installed-template
 * list read at construction decides whether a template is created or updated, and existing
 * metadata is matched to the package by label or name.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Foundation.Utility.Helpers;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.ProjectTemplates;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Infrastructure.Managers;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using CustomField = Solvalix.Gemini.Commons.Entity.CustomField;

namespace Solvalix.Gemini.Infrastructure
{
    /// <summary>
    /// Holds the templates unpacked in the current load pass (Templates) and the installed ones
    /// read when the instance was built (InstalledTemplates). It needs a GeminiContext before
    /// LoadTemplates can run, because SaveTemplate looks templates up in InstalledTemplates.
    /// </summary>
    public class ProjectTemplateImporter
    {
        private GeminiContext _context;
        /// <summary>
        /// Relative part of the templates folder. AppsDirectory below prefixes it with the
        /// application base directory.
        /// </summary>
        private static readonly string AppsDirectoryRaw = "app_data\\templates\\";
        private static readonly string AppsDirectory = AppDomain.CurrentDomain.BaseDirectory + AppsDirectoryRaw;
        /// <summary>
        /// Image files from packages land under this folder in one subfolder per template key.
        /// SaveTemplate stores image paths in the matching web-relative form
        /// assets/images/meta/{key}/{file}.
        /// </summary>
        private static readonly string ImagesDirectory = AppDomain.CurrentDomain.BaseDirectory + "\\assets\\images\\meta\\";

        public List<Template> Templates { get; set; }
        public List<InstalledProjectTemplate> InstalledTemplates { get; set; }

        /// <summary>
        /// Keeps instances from being made without a context, since both the constructor below and
        /// SaveTemplate depend on _context.
        /// </summary>
        private ProjectTemplateImporter()
        {

        }

        public ProjectTemplateImporter(GeminiContext context)
        {
            _context = context;

            // The snapshot is read once. SaveTemplate does not add the templates it saves to this
            // list.
            InstalledTemplates = _context.ProjectTemplates.GetAll();
        }

        public void LoadTemplates()
        {
            try
            {
                // Reset on each call, so a pass saves only the packages unpacked during that pass.
                Templates = new List<Template>();
  
                var directoryInfo = new DirectoryInfo(AppsDirectory);

                // Only zip files directly in the templates folder are read. An exception from any
                // package leaves this loop and is logged below, so the later packages are neither
                // loaded nor saved.
                foreach(var file in directoryInfo.GetFiles("*.zip"))
					LoadTemplate(file.FullName);
                
                // Saving starts only after every package has been unpacked. SaveTemplate rethrows
                // on failure, which stops the remaining saves.
                foreach (var template in Templates)
                     SaveTemplate(template);

            }
            catch (System.Security.SecurityException se)
            {
                // Security errors from folder access are logged the same way as any other failure,
                // and the method returns normally.
                GeminiApp.LogException(se, true, "Error loading template");
            }
            catch (Exception e)
            {
                GeminiApp.LogException(e, true, "Error loading template");
            }
        }

        private void LoadTemplate(string zipfile)
        {
            // Stays null when the package has no manifest entry.
            Stream manifestStream = null;

            using (var zip = ZipFile.Read(zipfile))
            {
                // The first entry whose name ends in .manifest, in any letter case, is taken and
                // any later ones are ignored.
                foreach(ZipEntry entry in zip)
                    if (entry.FileName.ToLower().EndsWith(".manifest"))
                    {
						manifestStream = new MemoryStream();
						entry.Extract(manifestStream);
						// Extraction leaves the stream positioned at its end, so it is rewound
						// before the reader below reads it.
						manifestStream.Seek(0, SeekOrigin.Begin);
						break;
					}
                
                // A package without a manifest is skipped silently and nothing from it is
                // extracted.
                if (manifestStream == null)
                    return;
        
				string data = null;

				// Disposing the reader also disposes the memory stream it wraps.
				using (TextReader textReader = new System.IO.StreamReader(manifestStream))
					data = textReader.ReadToEnd();    				

				// The manifest text is JSON and deserializes into the Template that SaveTemplate
				// later persists.
				var template = data.FromJson<Template>();

				// The key is used as a folder name under both roots, so it must resolve inside
				// each of them. For example, a key of ..\other resolves beside the templates
				// folder and the whole package is skipped.
				if (!IsInsideFolder(AppsDirectory, template.TemplateKey) || !IsInsideFolder(ImagesDirectory, template.TemplateKey))
					return;

				//now dynamically explode the zip to top level folder to fire it up
				string path = Path.Combine(AppsDirectory, template.TemplateKey);

				// An existing folder means the key was unpacked before. The package is then
				// neither extracted nor added to Templates, so it is not saved again until that
				// folder is removed.
				if (Directory.Exists(path))
					return;

				// The folder is created before any entry is checked, so it exists even if every
				// entry is later skipped.
				Directory.CreateDirectory(path);

                foreach(var entry in zip)
                {
                    // Folder entries are skipped because extracting a file creates the folders on
                    // its path.
                    if (entry.IsDirectory)
                        continue;

                    // The content type comes from the entry's file extension alone, and it decides
                    // which root the file goes to.
                    var contentType = ContentHelper.GetFileContentType(FileHelper.GetFileExtension(entry.FileName));

                    var newPath = String.Empty;

                    // ImagesDirectory already ends with a separator, so appending the key gives
                    // the template's image subfolder.
                    if(ContentHelper.IsImageContentType(contentType))
						newPath = string.Format("{0}{1}", ImagesDirectory, template.TemplateKey);
                    else
                        newPath = path;

                    if (newPath.HasValue())
                    {
                        // Each entry name is checked against its own target folder. An entry whose
                        // path leaves that folder is skipped, and the rest of the package is still
                        // extracted.
                        if (!IsInsideFolder(newPath, entry.FileName))
                            continue;

                        if (!Directory.Exists(newPath))
                            Directory.CreateDirectory(newPath);

                        // The entry is written under newPath with its internal folder structure
                        // kept, and existing files are overwritten without prompting.
                        entry.Extract(newPath, ExtractExistingFileAction.OverwriteSilently);
                    }
                }

                // The template is queued for saving only after its files have been extracted.
                Templates.Add(template);
            }

        }

        /// <summary>
        /// Resolves the base folder and the combined target to absolute paths, then requires the
        /// target to start with the base plus one separator, ignoring case. The appended separator
        /// keeps a sibling such as templates2 from matching the base templates. Any exception while
        /// resolving, for example from invalid path characters, counts as outside.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string relativePath)
        {
            try
            {
                // Trailing separators are trimmed and exactly one is added back, so base folders
                // given with or without a trailing slash compare the same way.
                var root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var target = Path.GetFullPath(Path.Combine(baseFolder, relativePath));

                return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
        #region Save template

        /// <summary>
        /// Creates or updates the installed-template record, then builds severities, priorities,
        /// resolutions, time types, link types, statuses, custom fields and issue types from the
        /// package and saves them, all in one transaction. Issue types are saved last because their
        /// screens refer to custom fields and their workflows refer to statuses.
        /// </summary>
        internal void SaveTemplate(Template template)
        {
            //assign existing installed guid if we have an update
            var installed = InstalledTemplates.Find(p => p.TemplateKey == template.TemplateKey) ?? new InstalledProjectTemplate();

            // The package's descriptive fields overwrite those of an existing record, and the
            // whole Template is stored on the record as well.
            installed.Publisher = template.Publisher;
            installed.Published = template.Published;
            installed.Description = template.Description;
            installed.Name = template.Name;
            installed.TemplateKey = template.TemplateKey;
            installed.VersionNumber = template.Version;
            installed.Template = template;

            // The transaction is begun on this manager's session, committed at the end and rolled
            // back in the catch block.
            var session = new SessionManager();

            try
            {
				// Captured before the branch below, because installed is replaced there by the
				// object returned from Create or Update.
				var isUpdate = !installed.IsNew;
				// Running sequence for ordered lists. It is reset to 1 before each list that uses
				// it, so manifest order becomes display order.
				var index = 1;

                session.GetSession().BeginTransaction();

                // The current user is passed to the before and after event hooks.
                var user = GeminiApp.UserContext().User;

                if (installed.IsNew)
                {
                    // The object returned by the before hook is what gets created. The Id on the
                    // created record becomes the TemplateId of every child item below.
                    installed = GeminiEventDispatcher.Instance.BeforeCreated(user.Entity, installed);
                    installed = _context.ProjectTemplates.Create(installed);
                    GeminiEventDispatcher.Instance.AfterCreated(user.Entity, installed);
                }
                else
                {
                    // The stored version is passed to the update hooks alongside the new values.
                    var original = _context.ProjectTemplates.Get(installed.Id);
                    installed = GeminiEventDispatcher.Instance.BeforeUpdated(user.Entity, installed, original);
                    installed = _context.ProjectTemplates.Update(installed);
                    GeminiEventDispatcher.Instance.AfterUpdated(user.Entity, installed, original);
                }

                // Built in memory first, in manifest order; for example, the third severity in the
                // package gets Sequence 3.
                var newSeverities = new List<IssueSeverity>(template.Severity.Count);

                foreach(var severity in template.Severity)
                {
                    var i = new IssueSeverity();
                    
                    // update the images
                    i.Color = severity.Color;
                    // The web-relative path points at the image subfolder that LoadTemplate
                    // extracted the file into.
                    i.Image = "assets/images/meta/" + installed.TemplateKey + "/" + severity.Image;
                    i.Label = severity.Label;
                    i.TemplateId = installed.Id;
                    i.Sequence = index++;
                    
                    newSeverities.Add(i);
                }

                // On update, each new severity is matched by Label among this template's existing
                // severities. A match keeps its Id and is updated, a new label is created, and
                // existing rows that the package no longer lists are left untouched.
                if (isUpdate)
                {
                    var currentSeverities = _context.Meta.SeverityGet().FindAll(s => s.TemplateId == installed.Id);

                    newSeverities.ForEach(s =>
                    {
                        var found = currentSeverities.Find(e => e.Label == s.Label);

                        if (found == null)
                            _context.Meta.SeverityCreate(s);
                        else
                        {
                            s.Id = found.Id;
                            _context.Meta.SeverityUpdate(s);
                        }
                    });
                }
                else
                    newSeverities.ForEach(s => _context.Meta.SeverityCreate(s));

                #region Create priority
                // Priorities follow the same pattern as severities: sequence from manifest order,
                // then matched by Label on update.
                var newPriorities = new List<IssuePriority>(template.Priority.Count);
                index = 1;
                
                foreach (var priority in template.Priority)
                {
                    // images
                    var i = new IssuePriority();

                    i.Color = priority.Color;
                    i.Image = "assets/images/meta/" + installed.TemplateKey + "/" + priority.Image;
                    i.Label = priority.Label;
                    i.TemplateId = installed.Id;
                    i.Sequence = index++;
                    
                    newPriorities.Add(i);
                }

                if (isUpdate)
                {
                    var currentPriorities = _context.Meta.PriorityGet().FindAll(s => s.TemplateId == installed.Id);

                    newPriorities.ForEach(p =>
                    {
                        var found = currentPriorities.Find(e => e.Label == p.Label);

                        if (found == null)
                            _context.Meta.PriorityCreate(p);
                        else
                        {
                            p.Id = found.Id;
                            _context.Meta.PriorityUpdate(p);
                        }
                    });
                }
                else
                    newPriorities.ForEach(p => _context.Meta.PriorityCreate(p));
                #endregion

                #region Create resolution
                // Resolutions carry no image. A resolution marked final in the package is stored
                // as resolved.
                var newResolutions = new List<IssueResolution>(template.Resolution.Count);
                index = 1;

                foreach (var resolution in template.Resolution)
                {
                    var i = new IssueResolution();

					i.IsResolved = resolution.Final;
					i.Label = resolution.Label;
                    i.TemplateId = installed.Id;
                    i.Sequence = index++;

                    newResolutions.Add(i);
                }

                if (isUpdate)
                {
                    var currentResolutions = _context.Meta.ResolutionGet().FindAll(s => s.TemplateId == installed.Id);

                    newResolutions.ForEach(p =>
                    {
                        var found = currentResolutions.Find(e => e.Label == p.Label);

                        if (found == null)
                            _context.Meta.ResolutionCreate(p);
                        else
                        {
                            p.Id = found.Id;
                            _context.Meta.ResolutionUpdate(p);
                        }
                    });
                }
                else
                    newResolutions.ForEach(p => _context.Meta.ResolutionCreate(p));

                #endregion

                #region Create time types

                // Time types carry no sequence, and index is not reset here.
                var newTimeTypes = new List<TimeType>(template.Time.Count);

                foreach (var time in template.Time)
                {
                    var i = new TimeType();

                    i.Label = time.Label;
                    i.TemplateId = installed.Id;

                    newTimeTypes.Add(i);
                }

                if (isUpdate)
                {
                    var currentTimeTypes = _context.Meta.TimeTypeGet().FindAll(s => s.TemplateId == installed.Id);

                    newTimeTypes.ForEach(t =>
                    {
                        var found = currentTimeTypes.Find(e => e.Label == t.Label);

                        if (found == null)
                            _context.Meta.TimeTypeCreate(t);
                        else
                        {
                            t.Id = found.Id;
                            _context.Meta.TimeTypeUpdate(t);
                        }
                    });
                }
                else
                    newTimeTypes.ForEach(t => _context.Meta.TimeTypeCreate(t));
                #endregion

                #region Create link types

                // Link types are built from template.Link; the loop variable is named time but
                // holds link entries.
                var newLinkTypes = new List<IssueLinkType>(template.Link.Count);

                foreach (var time in template.Link)
                {
                    var i = new IssueLinkType();

                    i.Label = time.Label;
                    i.TemplateId = installed.Id;

                    newLinkTypes.Add(i);
                }

                if (isUpdate)
                {
                    var currentLinks = _context.Meta.LinkTypeGet().FindAll(s => s.TemplateId == installed.Id);

                    newLinkTypes.ForEach(t =>
                    {
                        var found = currentLinks.Find(e => e.Label == t.Label);

                        if (found == null)
                            _context.Meta.LinkTypeCreate(t);
                        else
                        {
                            t.Id = found.Id;
                            _context.Meta.LinkTypeUpdate(t);
                        }
                    });
                }
                else
                    newLinkTypes.ForEach(t => _context.Meta.LinkTypeCreate(t));

                #endregion

                #region Create status

                // Statuses restart the sequence at 1. Final sets both IsFinal and the Closed or
                // Open type.
                var newStatusTypes = new List<IssueStatus>(template.Status.Count);
                index = 1;

                foreach (var status in template.Status)
                {
                    var i = new IssueStatus();
                    
                    //update the images
                    i.Label = status.Label;
                    i.Color = status.Color;
                    i.IsFinal = status.Final;
                    i.Type = status.Final ? Solvalix.Gemini.Commons.IssueStatusType.Closed : IssueStatusType.Open;
                    i.Image = "assets/images/meta/" + installed.TemplateKey + "/" + status.Image;
                    i.TemplateId = installed.Id;
                    i.Sequence = index++;

                    newStatusTypes.Add(i);
                }

                if (isUpdate)
                {
                    var currentStatus = _context.Meta.StatusGet().FindAll(s => s.TemplateId == installed.Id);

                    newStatusTypes.ForEach(t =>
                    {
                        var found = currentStatus.Find(e => e.Label == t.Label);

                        if (found == null)
                            _context.Meta.StatusCreate(t);
                        else
                        {
                            t.Id = found.Id;
                            _context.Meta.StatusUpdate(t);
                        }
                    });
                }
                else
                    newStatusTypes.ForEach(t => _context.Meta.StatusCreate(t));
                #endregion

                #region Create custom fields
                // Each custom field's Name comes from the package Label. That name is the key for
                // matching on update and for screen-field references further down.
                var newCustomFields = new List<CustomField>(template.CustomField.Count);

                foreach (var cf in template.CustomField)
                {
                    var i = new CustomField();
                    
                    i.CanMultiSelect = cf.CanMultiSelect;
                    i.Name = cf.Label;
                    // Optional text settings that are null in the package are stored as empty
                    // strings.
                    i.ListLimiter = cf.ListLimiter ?? string.Empty;
                    i.LookupStaticData = cf.LookupStaticData ?? string.Empty;
                    // Static lookup is switched on only when the package supplies static lookup
                    // data.
                    i.UseStaticData = cf.LookupStaticData.HasValue();
                    i.MaxLen = cf.MaxLen;
                    i.MaxValue = cf.MaxValue;
                    i.MinValue = cf.MinValue;
                    i.ProjectIdFilter = cf.ProjectIdFilter;
                    i.RegularExpression = cf.RegularExpression ?? string.Empty;
                    i.ScreenDescription = cf.ScreenDescription ?? string.Empty;
                    i.ScreenLabel = cf.ScreenLabel ?? string.Empty;
                    i.ScreenTooltip = cf.ScreenTooltip ?? string.Empty;
                    i.ShowInAttributes = cf.ShowInAttributes;
                    i.Type = cf.Type;
                    i.TemplateId = installed.Id;
                    i.LookupName = cf.LookupName;
                    i.LookupSortField = cf.LookupSortField;
                    i.LookupTextField = cf.LookupTextField;
                    i.LookupValueField = cf.LookupValueField;
                    i.CanFilter = cf.CanFilter;
                    // Every field created from a template is marked as used on issues.
                    i.UsedIn = CustomField.UsedInType.Issue;

                    newCustomFields.Add(i);
                }

                if (isUpdate)
                {
                    // Existing custom fields are matched by Name among those that belong to this
                    // template.
                    var currentCustomFields = _context.CustomFields.GetAll().FindAll(s => s.TemplateId == installed.Id);

                    newCustomFields.ForEach(t =>
                    {
                        var found = currentCustomFields.Find(e => e.Name == t.Name);

                        if (found == null)
                            _context.CustomFields.Create(t);
                        else
                        {
                            t.Id = found.Id;
                            _context.CustomFields.Update(t);
                        }
                    });
                }
                else
                    newCustomFields.ForEach(t => _context.CustomFields.Create(t));
                #endregion

                #region Create issue types
                var newIssueTypes = new List<IssueType>(template.Process.Count);
                index = 1;
                
                // Holds only when the template Guid is present and equals the license Id, ignoring
                // case. Only then are the package's group settings kept; otherwise every screen
                // field and transition is given group 1 alone.
                var hasLicense = template.Guid.HasValue() && template.Guid.Equals(GeminiApp.GeminiLicense.Id, StringComparison.InvariantCultureIgnoreCase);

                foreach (var process in template.Process)
                {
                    var i = new IssueType();

                    i.Label = process.Label;
                    i.Color = process.Color;
                    i.Image = "assets/images/meta/" + installed.TemplateKey + "/" + process.Image;
                    i.Sequence = index++;
                    i.TemplateId = installed.Id;
                    i.Tag = process.Tag;

                    var screen = new Screen();

                    // Each screen keeps its own counter. For example, with field A on create and
                    // view and field B on view only, A gets create 1 and view 1, and B gets view
                    // 2.
                    int indexCreate = 1, indexEdit = 1, indexView = 1;

                    foreach (var pscreen in process.TheScreen.Item)
                    {
                        var scrfld = new ScreenField();

                        // groups

                        if(hasLicense)
                            scrfld.ProjectGroups = pscreen.Groups;
						else 
                            scrfld.ProjectGroups.Add(1);

                        // A custom-field reference is looked up by name among the fields built
                        // above. A field with no match is dropped from all three screens.
                        if (pscreen.IsExternalCustomField)
                        {
                            scrfld.Type = ScreenField.FieldType.CustomField;
                            var cfd = newCustomFields.Find(c => c.Name == pscreen.ExternalFieldRef);

                            if (cfd == null)
                                continue;

                            // The screen field refers to the custom field through the Id held on
                            // the object built above.
                            scrfld.Id = cfd.Id.ToString();
                        }
                        else if(pscreen.IsExternalWidgetField)
                        {
                            scrfld.Type = ScreenField.FieldType.Widget;
                            scrfld.Id = pscreen.ExternalFieldRef;
                        }
                        else
                        {
                            scrfld.Type = ScreenField.FieldType.System;
                            scrfld.Id = pscreen.InternalField.ToString();
                        }

                        if (pscreen.CreateScreen)
                        {
                            scrfld.Sequence = indexCreate++;
							scrfld.Required = pscreen.IsRequired;

							screen.Create.Add(scrfld);
                        }

                        if (pscreen.EditScreen)
                        {
                            // The edit and view screens each get their own copy, so each copy can
                            // carry its own Sequence.
                            var ecpy = new ScreenField(scrfld);
                            ecpy.Sequence = indexEdit++;
							ecpy.Required = pscreen.IsRequired;

							screen.Edit.Add(ecpy);
                        }

                        if (pscreen.ViewScreen)
                        {
                            var vcpy = new ScreenField(scrfld);
                            vcpy.Sequence = indexView++;
							vcpy.Required = pscreen.IsRequired;

							screen.View.Add(vcpy);
                        }
                    }

                    i.Screen = screen;

                    // Workflow
                    var wf = new ItemWorkflow();

                    // Re-read inside the open transaction, so the statuses saved above are
                    // included when workflow labels are resolved.
                    var currentStatuses = _context.Meta.StatusGet().FindAll(t => t.TemplateId == installed.Id);

                    // A workflow is built only when the process does not borrow another process's
                    // workflow. A borrowing process keeps an empty workflow and gets a ReferenceId
                    // in the second pass.
                    if (process.TheWorkflow.UseFromProcessRef.IsEmpty())
                    {
                        foreach (var inWf in process.TheWorkflow.Item)
                        {
                            var newWf = new ItemWorkflow.WorkflowItem();

                            newWf.Left = inWf.Left.ToInt(10);
                            newWf.Top = inWf.Top.ToInt(10);

                            var cstatus = currentStatuses.Find(s => s.Label == inWf.StatusFieldRef);

                            // A status label that matches no saved status leaves the workflow item
                            // with StatusId 0.
                            newWf.StatusId = cstatus != null && cstatus.Id > 0 ? cstatus.Id : 0;

                            newWf.Transitions = new List<ItemWorkflow.WorkflowTransition>();

                            // The index advances for every transition reference, matched or not,
                            // so Groups[n] stays paired with the nth reference. With references
                            // Open, Missing and Closed, Open gets Groups[0], Missing is dropped
                            // and Closed gets Groups[2].
                            int groupIndex = 0;

                            foreach (var trans in inWf.TransitionStatusFieldRef)
                            {
                                var fstatus = currentStatuses.Find(s => s.Label == trans);

                                if (fstatus != null && fstatus.Id > 0)
                                {
                                    var wfTrans = new ItemWorkflow.WorkflowTransition();
                                    wfTrans.StatusId = fstatus.Id;
                                    
                                    // Group 1 is used when the template is unlicensed or when the
                                    // package has no group list at that position or an empty one.
                                    if(hasLicense && inWf.Groups != null && inWf.Groups.Count > groupIndex && inWf.Groups[groupIndex].Count > 0 )
                                        wfTrans.Groups = inWf.Groups[groupIndex];
									else
                                        wfTrans.Groups.Add(1);

                                    newWf.Transitions.Add(wfTrans);
                                }

                                groupIndex++;
                            }

                            wf.Status.Add(newWf);
                        }

                        wf.AllowAll = process.TheWorkflow.AllowAll;
                    }

                    i.Workflow = wf;

                    newIssueTypes.Add(i);
                }

                // Maps each process label to its saved issue type for the reference pass below.
                // Two processes with the same label make Add throw, which rolls back the whole
                // save.
                var findTypes = new Dictionary<string, IssueType>();

                if (isUpdate)
                {
                    var currentIssueTypes = _context.Meta.TypeGet().FindAll(s => s.TemplateId == installed.Id);

                    foreach (var newtype in newIssueTypes)
                    {
                        var found = currentIssueTypes.Find(e => e.Label == newtype.Label);

                        if (found == null)
                        {
                            found = _context.Meta.TypeCreate(newtype);
                        }
                        else
                        {
                            // After the update, the new object carries the existing Id, so that
                            // object is what the dictionary holds.
                            newtype.Id = found.Id;
                            _context.Meta.TypeUpdate(newtype);
                            found = newtype;
                        }

                        findTypes.Add(newtype.Label, found);
                    }
                }
                else
                    foreach (var newtype in newIssueTypes)
                        findTypes.Add(newtype.Label, _context.Meta.TypeCreate(newtype));

                #region Auto Screen and Workflow By Ref

                // Second pass for screen sharing using reference
                foreach (var process in template.Process)
                {
                    //Screen replacement routine if reference is found, after types geneterated
                    if (process.TheScreen.UseFromProcessRef.HasValue())
                    {
                        // Indexing throws when a referenced label is not a process in the package,
                        // which aborts the save and rolls it back.
                        var localType = findTypes[process.Label];
                        var remoteType = findTypes[process.TheScreen.UseFromProcessRef];

                        if (localType != null && remoteType != null)
                        {
                            // The type keeps the screen built for it in the first pass and also
                            // records the Id of the type whose screen it uses.
                            localType.Screen.ReferenceId = remoteType.Id;
                            _context.Meta.TypeUpdate(localType);
                        }
                    }
                    // Workflow replacement routine if reference is found, after types geneterated
                    if (process.TheWorkflow.UseFromProcessRef.HasValue())
                    {
                        var localType = findTypes[process.Label];
                        var remoteType = findTypes[process.TheWorkflow.UseFromProcessRef];

                        if (localType != null && remoteType != null)
                        {
                            // The same pattern applies to workflows. The empty workflow built for
                            // this type now records the Id of the type it borrows from.
                            localType.Workflow.ReferenceId = remoteType.Id;
                            _context.Meta.TypeUpdate(localType);
                        }
                    }
                }
                #endregion
                #endregion

                // Everything is committed only after every list has been saved, so a failure
                // anywhere leaves no partial template behind.
                session.GetSession().Transaction.Commit();

                // Cached templates and custom fields are cleared only after the commit, so the
                // next readers load the committed data.
                GeminiApp.Cache().ProjectTemplates.Invalidate();
                GeminiApp.Cache().CustomFields.Invalidate();
            }
            catch
            {
                // A failing step leaves the transaction open, so it is rolled back before the
                // session is closed.
                if (session.GetSession().Transaction != null)
                    session.GetSession().Transaction.Rollback();

                try
                {
                    // Any error while closing the session is ignored, so the exception rethrown
                    // below is the original one.
                    new SessionManager().CloseSession();
                }
                catch
                {
                }

                throw;
            }
        }
        #endregion
    }
}
