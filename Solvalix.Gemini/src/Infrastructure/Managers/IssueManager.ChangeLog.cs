/*
 * Builds issue lists in a workspace's saved order, turns an issue's audit history into a change
 * log the viewing user is allowed to see, and returns the items for a navigation card.
 * GetChangeLog filters the history by date, then by attribute, custom-field and comment
 * permissions, and passes each remaining entry to FormatAuditEntry. FormatAuditEntry writes the
 * readable Change and FullChange text, naming the field through LocalizeAuditEntryChangeField or a
 * custom field's label. FormatAuditEntry briefly changes the shared UserContext user's language so
 * resource lookups use the requested language, and sets it back at its end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Foundation.Data.Entity;
using Solvalix.Foundation.Utility.Helpers;
using Solvalix.Gemini.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Foundation.Commons.Enums;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public partial class IssueManager : BaseManager
    {
        /// <summary>
        /// Returns the issues named in the sequence, ordered by their Sequence value, or an empty
        /// list when the sequence is null or has no entries. When a caller's issues list is given,
        /// every issue that is in the sequence is removed from that list, so the caller gets no
        /// duplicates.
        /// </summary>
        public List<IssueDto> GetSequenced(WorkspaceIssueSequence sequence, IssuesFilter filter, List<IssueDto> issues = null)
        {
            if (sequence != null && sequence.Sequence.Count > 0)
            {
                List<int> ids = sequence.Sequence.Select(t => t.Key).ToList();

                // The ids are joined with a trailing pipe after each one, e.g. keys 5 and 9 become
                // "5|9|", which is the form the Issues filter is given here.
                StringBuilder buffer = new StringBuilder();
                ids.ForEach(i => buffer.AppendFormat("{0}|", i));

                // Closed issues are included unless the caller's filter asks only for open
                // sequenced issues.
                IssuesFilter search = new IssuesFilter { IncludeClosed = !filter.SequencedOpen, Issues = buffer.ToString() };

                List<IssueDto> sequencedIssues = GetFiltered(search, false);
                // The result is sorted by each issue's own Sequence value, not by the order of the
                // keys in the sequence.
                sequencedIssues.Sort((x, y) => x.Sequence.CompareTo(y.Sequence));

                // This changes the list the caller passed in.
                if (issues != null && issues.Count > 0)
                    issues.RemoveAll(i => sequence.Sequence.Find(s => s.Key == i.Id) != null);

                // When dependencies are grouped, a sub-issue is dropped if the id of another
                // returned issue appears pipe-wrapped in its HierarchyKey, e.g. HierarchyKey
                // "|12|40|" with issue 12 present, so it is not also listed on its own.
                if (filter.GroupDependencies || filter.GroupDependenciesOpen)
                    sequencedIssues.RemoveAll(i => i.Entity.IsSubIssue && sequencedIssues.Find(s => i.Entity.HierarchyKey.Contains(string.Format("|{0}|", s.Entity.Id))) != null);

                return sequencedIssues;
            }
            return new List<IssueDto>();
        }

        /// <summary>
        /// Returns the history entries created at or after from that the user may see, each
        /// replaced by a new dto whose time is moved into the user's time zone and whose text is
        /// formatted. Returns an empty list when user is null. It also sets item.Reviser as a side
        /// effect.
        /// </summary>
        public List<IssueAuditDto> GetChangeLog(IssueDto item, UserDto source, UserDto user, DateTime from)
        {
            if (user == null)
                return new List<IssueAuditDto>();

            // Permission checks below use all item types, permission sets and organizations, plus
            // the help desk mode group from config.
            PermissionsManager manager = new PermissionsManager(user, _metaManager.TypeGetAll(), new PermissionSetManager(this).GetAll(), 
                                                                new OrganizationManager(this).GetAll(), UserContext.Config.HelpDeskModeGroup);

            // FindAll builds a new list, so the removals below do not change item.History.
            List<IssueAuditDto> audits = item.History.FindAll(h => h.Entity.Created >= from);

            // Attribute and custom-field visibility checks run only for user ids of -2 or above;
            // lower ids skip straight to the comment checks.
            if (user.Entity.Id >= -2)
            {
                // Each attribute is checked once, and if it is hidden, every entry for it is
                // removed.
                List<ItemAttributeVisibility> dvfields = audits.FindAll(a => a.Entity.IsCustom == false).Select(a => a.Entity.AttributeChanged).Distinct().ToList();

                foreach (ItemAttributeVisibility field in dvfields)
                {
                    if (!manager.CanSeeAttribute(ItemAction.View, field, item.Project, item))
                    {
                        audits.RemoveAll(a => a.Entity.AttributeChanged == field);
                    }
                }

                // Custom entries are grouped by the FieldChanged string, which is what
                // CanSeeCustom is given.
                List<string> dvcustfields = audits.FindAll(a => a.Entity.IsCustom == true).Select(a => a.Entity.FieldChanged).Distinct().ToList();

                foreach (string custom in dvcustfields)
                {
                    if (!manager.CanSeeCustom(ItemAction.View, custom, item.Project, item))
                    {
                        audits.RemoveAll(a => a.Entity.FieldChanged == custom);
                    }
                }
            }

            #region check comment ids

            // For comment entries, IdAfter holds the comment id. An entry is removed when its
            // comment is no longer on the item or the user may not see it, and that id is kept so
            // that linked attachment entries can be removed next.
            List<IssueAuditDto> commentAudits = audits.FindAll(a => a.Entity.IsCustom == false && a.Entity.AttributeChanged == ItemAttributeVisibility.History);

            List<int> hiddenCommentIds = new List<int>();

            foreach (IssueAuditDto comment in commentAudits)
            {
                int commentid = comment.Entity.IdAfter.ToInt();

                // An id of 0 gives nothing to look up, so the entry is kept as is.
                if (commentid == 0)
                    continue;

                IssueCommentDto itemComment = item.Comments.Find(c => c.Entity.Id == commentid);
                if (itemComment == null || !manager.CanSeeComment(item, itemComment))
                {
                    hiddenCommentIds.Add(commentid);
                    audits.Remove(comment);
                }

            }

            // Attachment entries whose IdAfter matches a hidden comment are removed as well, so an
            // attachment added with a hidden comment does not show.
            List<IssueAuditDto> attachmentAudits = audits.FindAll(a => a.Entity.IsCustom == false && a.Entity.AttributeChanged == ItemAttributeVisibility.Attachments && a.Entity.IdAfter.HasValue() && a.Entity.IdAfter.ToInt() != 0);

            foreach (IssueAuditDto attachment in attachmentAudits)
            {
                int commentid = attachment.Entity.IdAfter.ToInt();

                if (commentid == 0)
                    continue;

                if (hiddenCommentIds.Contains(commentid))
                {
                    audits.Remove(attachment);
                }
            }

            #endregion

            // Each slot is replaced with a new dto built from a new IssueAudit, and the time
            // change and formatting are applied to that new object.
            for (int i = 0; i < audits.Count; i++)
            {
                IssueAudit newAudit = new IssueAudit(audits[i].Entity);
                // The stored time is read as the source user's local time, converted to UTC, then
                // to the viewing user's time zone.
                newAudit.Created = newAudit.Created.ToUtc(source.TimeZone).ToLocal(user.TimeZone);

                IssueAuditDto auditDto = new IssueAuditDto(newAudit);
                // Formatted in the viewing user's language, without translating custom field
                // values.
                FormatAuditEntry(item, auditDto, false, user.Entity.Language);
                audits[i] = auditDto;
            }


            // Reviser gets the full name on the first remaining entry only when there is at least
            // one entry and the user may view the Reviser attribute; otherwise it is cleared.
            if (audits.Count > 0 && manager.CanDoAction(UserAction.View, ItemAttributeVisibility.Reviser, item.Project, item))
            {
                item.Reviser = audits[0].Entity.Fullname;
            }
            else
            {
                item.Reviser = string.Empty;
            }
            return audits;
        }

        /// <summary>
        /// Sets the short Change text and the longer FullChange text, plus Field, on the given
        /// audit dto. With translateCustomFieldValue, it also rewrites the entity's ValueBefore and
        /// ValueAfter for list and combo custom fields into display values.
        /// </summary>
        public void FormatAuditEntry(IssueDto item, IssueAuditDto audit, bool translateCustomFieldValue = false, string languageCode = "en-US")
        {
            // GetResource reads the language from the shared user, so it is switched here and
            // restored at the end.
            string oldLanguageCode = UserContext.User.Entity.Language;

            UserContext.User.Entity.Language = languageCode;

            // For custom entries FieldChanged holds a numeric id, which Enum.Parse accepts as a
            // numeric value; the parsed field is then ignored, because the switch uses null for
            // custom entries.
            ItemAttributeVisibility field = (ItemAttributeVisibility)Enum.Parse(typeof(ItemAttributeVisibility), audit.Entity.FieldChanged, true);

            // Custom field entries hold a field id rather than an attribute name, so they always
            // take the default formatting.
            switch (audit.Entity.IsCustom ? (ItemAttributeVisibility?)null : field)
            {
                // These attributes show only the word for changed, with no values.
                case ItemAttributeVisibility.Description:
                case ItemAttributeVisibility.Files:
                case ItemAttributeVisibility.Tags:
                    audit.Change = string.Format("{0}", GetResource(ResourceKeys.Changed));
                    audit.FullChange = audit.Change;
                    break;
                case ItemAttributeVisibility.Attachments:
                    audit.Change = string.Format("{0} {1}", audit.Entity.ValueAfter, GetResource(ResourceKeys.Added));
                    audit.FullChange = audit.Change;
                    break;
                // A value after means a watcher was added, a value before means one was removed;
                // with neither, Change is left as it was.
                case ItemAttributeVisibility.IssueWatchers:
                    if (audit.Entity.ValueAfter.HasValue())
                    {
                        audit.Change = string.Format("{0} {1}", audit.Entity.ValueAfter, GetResource(ResourceKeys.Added));
                        audit.FullChange = audit.Change;
                    }
                    else if (audit.Entity.ValueBefore.HasValue())
                    {
                        audit.Change = string.Format("{0} {1}", audit.Entity.ValueBefore, GetResource(ResourceKeys.Removed));
                        audit.FullChange = audit.Change;
                    }
                    break;
                // The short text is cut to 100 characters and turned from HTML into plain text,
                // while the full text keeps the raw value; both end in "...".
                case ItemAttributeVisibility.History:
                    if (audit.Entity.ValueBefore.HasValue() && audit.Entity.ValueAfter.HasValue())
                    {
                        audit.Change = string.Format("{1} {0}...", audit.Entity.ValueAfter.ToMax(100).ConvertHtmlToText2(), GetResource(ResourceKeys.Changed));
                        audit.FullChange = string.Format("{1} {0}...", audit.Entity.ValueAfter, GetResource(ResourceKeys.Changed));
                    }
                    else if (audit.Entity.ValueAfter.HasValue())
                    {
                        audit.Change = string.Format("{1} {0}...", audit.Entity.ValueAfter.ToMax(100).ConvertHtmlToText2(), GetResource(ResourceKeys.Added));
                        audit.FullChange = string.Format("{1} {0}...", audit.Entity.ValueAfter, GetResource(ResourceKeys.Added));
                    }
                    break;
                // Time tracking entries get no change text.
                case ItemAttributeVisibility.TimeTracked:
                    break;
                default:
                    // Covers three cases: both values are set ("From 'Open' To 'Closed'" when the
                    // resources read From and To), only before is set (removed), or only after is
                    // set (now). With both empty, Change is left untouched.
                    if (audit.Entity.ValueBefore.HasValue() && audit.Entity.ValueAfter.HasValue())
                    {
                        audit.Change = string.Format("{0} '{1}' {2} '{3}'", GetResource(ResourceKeys.From), audit.Entity.ValueBefore, GetResource(ResourceKeys.To), audit.Entity.ValueAfter);
                        audit.FullChange = audit.Change;
                    }
                    else if (audit.Entity.ValueBefore.HasValue() && audit.Entity.ValueAfter.IsEmpty())
                    {
                        audit.Change = string.Format("'{0}' {1}", audit.Entity.ValueBefore, GetResource(ResourceKeys.Removed));
                        audit.FullChange = audit.Change;
                    }
                    else if (audit.Entity.ValueBefore.IsEmpty() && audit.Entity.ValueAfter.HasValue())
                    {
                        audit.Change = string.Format("{0} '{1}'", GetResource(ResourceKeys.Now), audit.Entity.ValueAfter);
                        audit.FullChange = audit.Change;
                    }
                    break;
            }

            // Built-in attributes get a localized label; custom entries are labelled from the
            // custom field found by the id in FieldChanged.
            if (!audit.Entity.IsCustom)
            {
                audit.Field = LocalizeAuditEntryChangeField(field);
            }
            else
            {
                // An id of 0 or a field that is not found leaves Field and the text as set by the
                // switch.
                int id = audit.Entity.FieldChanged.ToInt();
                if (id != 0)
                {
                    CustomFieldDto cfield = _customFieldManager.Get(id);
                    if (cfield != null)
                    {
                        audit.Field = cfield.TranslatedLabel;

                        // Hide the custom field name
                        audit.Change = audit.Change.Replace(string.Format("{0}: ", cfield.Entity.ScreenLabel), string.Empty);
                        audit.FullChange = audit.Change;

                        if (translateCustomFieldValue)
                        {
                            // Hide the custom field name
                            audit.Entity.ValueBefore = audit.Entity.ValueBefore.Replace(string.Format("{0}: ", cfield.Entity.ScreenLabel), string.Empty);
                        }

                        // Only lookup list and combo fields that are not static lookups have their
                        // stored keys mapped to display values; their lookup data is loaded when
                        // it is empty.
                        if (!cfield.Entity.IsStaticLookup &&
                           (cfield.Entity.IsList || cfield.Entity.IsCombo))
                        {
                            if (cfield.Entity.LookupData.Count == 0)
                                cfield.Entity.LookupData = _customFieldManager.LoadLookup(cfield.Entity, null);

                            if (cfield.Entity.IsCombo)
                            {
                                // The combo key is the before value without the "Label: " prefix
                                // and the pipes, e.g. "|3|" gives "3", which is then replaced in
                                // Change by the lookup value.
                                string before = audit.Entity.ValueBefore.Replace(string.Format("{0}: ", cfield.Entity.ScreenLabel), string.Empty).Replace("|", string.Empty);

                                CustomFieldLookupData beforeItem = cfield.Entity.LookupData.Find(l => l.Key == before);

                                if (beforeItem != null)
                                {
                                    if (before.HasValue())
                                        audit.Change = audit.Change.Replace(before, beforeItem.Value);

                                    audit.FullChange = audit.Change;

                                    //For history + text
                                    if (translateCustomFieldValue)
                                    {
                                        audit.Entity.ValueBefore = beforeItem.Value;
                                    }
                                }

                                // Pipes are stripped to find the lookup entry, but the raw
                                // ValueAfter, pipes included, is the text replaced in Change.
                                var afterItem = cfield.Entity.LookupData.Find(l => l.Key == audit.Entity.ValueAfter.Replace("|", string.Empty));
                                if (afterItem != null)
                                {
                                    if (audit.Entity.ValueAfter.HasValue())
                                        audit.Change = audit.Change.Replace(audit.Entity.ValueAfter, afterItem.Value);

                                    audit.FullChange = audit.Change;

                                    //For history + text
                                    if (translateCustomFieldValue)
                                    {
                                        audit.Entity.ValueAfter = afterItem.Value ?? audit.Entity.ValueAfter; //handle deleted lookup value
                                    }
                                }
                            }
                            else if (cfield.Entity.IsList)
                            {
                                // List values are comma-separated keys. Each key followed by a
                                // comma is replaced by its value plus ", ", e.g. "1,2," becomes
                                // "High, Low, ", so a final key with no comma after it is not
                                // replaced. A single empty element clears ValueBefore.
                                string[] before = audit.Entity.ValueBefore.Replace(string.Format("{0}: ", cfield.Entity.ScreenLabel), string.Empty).Split(',');

                                if (before != null && before.Length > 0)
                                {
                                    foreach (string b in before)
                                    {
                                        if (b.IsEmpty())
                                        {
                                            if (before.Count() == 1)
                                            {
                                                audit.Entity.ValueBefore = string.Empty;
                                            }
                                            continue;
                                        }

                                        CustomFieldLookupData lookupItem = cfield.Entity.LookupData.Find(l => l.Key == b);

                                        if (lookupItem != null)
                                        {
                                            audit.Change = audit.Change.Replace(string.Format("{0},", b), string.Format("{0}, ", lookupItem.Value));
                                            audit.FullChange = audit.Change;

                                            //For history + text
                                            if (translateCustomFieldValue)
                                            {
                                                audit.Entity.ValueBefore = audit.Entity.ValueBefore.Replace(string.Format("{0},", b), string.Format("{0}, ", lookupItem.Value));
                                            }
                                        }
                                        
                                    }
                                }

                                // Same mapping for the after value, with no label prefix to strip.
                                string[] after = audit.Entity.ValueAfter.Split(',');

                                foreach (string a in after)
                                {
                                    if (a.IsEmpty())
                                    {
                                        if (after.Count()==1)
                                        {
                                            audit.Entity.ValueAfter = string.Empty;
                                        }

                                        continue;
                                    }
                                    CustomFieldLookupData lookupItem = cfield.Entity.LookupData.Find(l => l.Key == a);

                                    if (lookupItem != null)
                                    {
                                        audit.Change = audit.Change.Replace(string.Format("{0},", a), string.Format("{0}, ", lookupItem.Value));
                                        audit.FullChange = audit.Change;

                                        //For history + text
                                        if (translateCustomFieldValue)
                                        {
                                            audit.Entity.ValueAfter = audit.Entity.ValueAfter.Replace(string.Format("{0},", a), string.Format("{0}, ", lookupItem.Value));
                                        }
                                    }
                                }
                            }

                        }
                        else if (cfield.Entity.Type == "R")
                        {
                            // Hide the custom field name
                            audit.Entity.ValueBefore = audit.Entity.ValueBefore.Replace(string.Format("{0}: ", cfield.Entity.ScreenLabel), string.Empty);

                            // Fields of type R are formatted like comment history: the short form
                            // is cut to 100 characters and turned into plain text, the full form
                            // keeps the raw text, and both add "...".
                            if (audit.Entity.ValueBefore.HasValue() && audit.Entity.ValueAfter.HasValue())
                            {
                                audit.Change = string.Format("{0} '{1}...' {2} '{3}...'", GetResource(ResourceKeys.From), audit.Entity.ValueBefore.ToMax(100).ConvertHtmlToText2(), GetResource(ResourceKeys.To), audit.Entity.ValueAfter.ToMax(100).ConvertHtmlToText2());
                                audit.FullChange = string.Format("{0} '{1}...' {2} '{3}...'", GetResource(ResourceKeys.From), audit.Entity.ValueBefore, GetResource(ResourceKeys.To), audit.Entity.ValueAfter);
                            }
                            else if (audit.Entity.ValueBefore.HasValue() && audit.Entity.ValueAfter.IsEmpty())
                            {
                                audit.Change = string.Format("'{0}...' {1}", audit.Entity.ValueBefore.ToMax(100).ConvertHtmlToText2(), GetResource(ResourceKeys.Removed));
                                audit.FullChange = string.Format("'{0}...' {1}", audit.Entity.ValueBefore, GetResource(ResourceKeys.Removed));
                            }
                            else if (audit.Entity.ValueBefore.IsEmpty() && audit.Entity.ValueAfter.HasValue())
                            {
                                audit.Change = string.Format("{0} '{1}...'", GetResource(ResourceKeys.Now), audit.Entity.ValueAfter.ToMax(100).ConvertHtmlToText2());
                                audit.FullChange = string.Format("{0} '{1}...'", GetResource(ResourceKeys.Now), audit.Entity.ValueAfter);
                            }
                        }

                        //For history + text
                        if (translateCustomFieldValue)
                        {
                            // Cleans up the ", " left by the list mapping, e.g. "High, Low, " is
                            // trimmed to "High, Low," and then loses the trailing comma to become
                            // "High, Low".
                            audit.Entity.ValueBefore = audit.Entity.ValueBefore.Trim();
                            audit.Entity.ValueAfter = audit.Entity.ValueAfter.Trim();

                            if (audit.Entity.ValueBefore.HasValue())
                            {
                                audit.Entity.ValueBefore = audit.Entity.ValueBefore.TrimEnd(',');
                            }

                            //For history + text
                            if (audit.Entity.ValueAfter.HasValue())
                            {
                                audit.Entity.ValueAfter = audit.Entity.ValueAfter.TrimEnd(',');
                            }
                        }
                    }
                }
            }

            // Puts back the language saved at the start, so the shared user is not left in the
            // requested language.
            UserContext.User.Entity.Language = oldLanguageCode;
        }

        /// <summary>
        /// Gets the label for a built-in attribute from LocalizationHelper, using the current
        /// UserContext.
        /// </summary>
        string LocalizeAuditEntryChangeField(ItemAttributeVisibility attribute)
        {
            return LocalizationHelper.FromAttributeToResource(UserContext, attribute);
        }

        /// <summary>
        /// Returns the issues matching the card's filter, or an empty list when the card has no
        /// filter.
        /// </summary>
        public override List<IssueDto> GetItems(NavigationCard card)
        {
            List<IssueDto> items = new List<IssueDto>();
            IssuesFilter search = card.Filter;
            if (search != null)
            {
                items = GetFiltered(search, false);
            }
            return items;
        }
        
    }
}
