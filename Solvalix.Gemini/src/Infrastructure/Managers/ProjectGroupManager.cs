/*
 * Maintains project groups, their user memberships and their Active Directory mappings, and keeps
 * shared navigation cards in step with membership. Each membership or mapping change reads the
 * group first, writes the change through the data context, and then calls Update with the group
 * read beforehand. Adding a member gives the user a copy of every card shared with that group that
 * they neither own nor already hold a copy of. Removing a member deletes their copies of locked
 * cards shared with that group, unless the original is also shared with another group the user
 * still belongs to.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Models;
using Solvalix.Gemini.Models.Admin;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Dto;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class ProjectGroupManager : BaseManager<ProjectGroup, ProjectGroup, IProjectGroups, IProjectGroupCache>
    {
        public ProjectGroupManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext) { }

        public ProjectGroupManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext) : base(cache, userContext, geminiContext, geminiContext.ProjectGroups, cache.ProjectGroups) { }

        protected override ProjectGroup ConvertInternal(ProjectGroup entity)
        {
            return entity;
        }        

        //Adds any cards for which this user belongs to the group(s)
        public void AddCards(int groupId, int userId)
        {
            UserManager userManager = new UserManager(this);
            UserDto user = userManager.Get(userId);

            NavigationCardsManager cardsManager = new NavigationCardsManager(this);

            var cards = cardsManager.GetAll();

            // Only cards with a non-empty SharedGroups list can reach a group.
            var allSharedCards = cards.FindAll(n => n.CardData.SharedGroups != null && n.CardData.SharedGroups.Count > 0);

            foreach (var card in allSharedCards)
            {
                // Skips cards the user owns and cards already copied to them, found by a user card
                // whose OriginatorCardId points at the shared card, so repeated calls add no
                // duplicates.
                if (card.UserId != userId && cards.Find(c => c.UserId == userId && c.OriginatorCardId == card.Id) == null)
                {
                    if (card.CardData.SharedGroups.Contains(groupId))
                    {
                        ShareModel model = new ShareModel();
                        model.Card = card.ToJson();
                        // The share names this single user, marked as selected.
                        model.Users.Add(new ListItem { IsSelected = true, ItemId = userId.ToString() });

                        cardsManager.ShareCard(model, true);
                    }
                }
            }
        }

        public void RemoveCards(int groupId, int userId)
        {
            UserManager userManager = new UserManager(this);
            UserDto user = userManager.Get(userId);

            NavigationCardsManager cardsManager = new NavigationCardsManager(this);

            var cards = cardsManager.GetAll();

            var allSharedCards = cards.FindAll(n => n.CardData.SharedGroups != null && n.CardData.SharedGroups.Count > 0);

            // A positive OriginatorCardId marks a card the user received as a copy of another
            // card.
            var myCards = cards.FindAll(c => c.UserId == userId && c.OriginatorCardId > 0);

            foreach (var card in myCards)
            {
                // Only copies whose original is locked and lists this group are candidates; copies
                // of unlocked originals are kept.
                var origCard = cards.Find(c => c.CardData.Lock && c.Id == card.OriginatorCardId && c.CardData.SharedGroups != null && c.CardData.SharedGroups.Contains(groupId));//has the shared group

                if (origCard != null)
                {
                    bool removeCard = true;

                    // Example: the original is shared with groups 3 and 7 and the user leaves
                    // group 3. The copy stays if the user's ProjectGroups still holds group 7;
                    // otherwise it is deleted.
                    var otherGroups = origCard.CardData.SharedGroups.FindAll(g => g != groupId);

                    foreach (var group in otherGroups)
                    {
                        if (user.ProjectGroups.Find(p => p.Id == group) != null)
                        {
                            removeCard = false;
                            break;
                        }
                    }

                    if (removeCard)
                    {
                        // Deletes the user's copy by its own Id; the original card is untouched.
                        cardsManager.Delete(card.Id);
                    }
                }
            }
        }

        public ProjectGroupMembership CreateMembership(ProjectGroupMembership projectGroupMembership)
        {
            var projectGroup = Get(projectGroupMembership.ProjectGroupId);
            // The membership is written before AddCards runs, so cards are handed out only after
            // the user has joined.
            var projectGroupMembershipCreated = GeminiContext.ProjectGroups.CreateMembership(projectGroupMembership);
            this.Update(projectGroup);
            AddCards(projectGroupMembership.ProjectGroupId, projectGroupMembership.UserId);
            return projectGroupMembershipCreated;
        }

        public void DeleteMembership(int groupId, int userId, int? projectId)
        {
            var projectGroup = Get(groupId);
            // The membership is removed before RemoveCards checks which groups the user still
            // belongs to.
            GeminiContext.ProjectGroups.DeleteMembership(groupId, userId, projectId);
            this.Update(projectGroup);
            RemoveCards(groupId, userId);
        }

        public ActiveDirectoryGroupMapping CreateActiveDirectoryMapping(ActiveDirectoryGroupMapping activeDirectoryGroupMapping)
        {
            var projectGroup = Get(activeDirectoryGroupMapping.ProjectGroupId);
            // Unlike memberships, mapping changes leave navigation cards untouched.
            var activeDirectoryGroupMappingCreated = GeminiContext.ProjectGroups.CreateActiveGroupMapping(activeDirectoryGroupMapping);
            this.Update(projectGroup);
            return activeDirectoryGroupMappingCreated;
        }
         
        public void DeleteActiveDirectoryMapping(int groupId, int removedGroup)
        {
            var projectGroup = Get(groupId);
            GeminiContext.ProjectGroups.DeleteActiveGroupMapping(groupId, removedGroup);
            this.Update(projectGroup);
        }
                
        public List<ListItem> ToListItem(List<Pair<int, string>> visibilities, List<int> selected)
        {
            List<ListItem> data = new List<ListItem>(visibilities.Count);

            // Each key/value pair becomes an item whose text and label are both the value; the key
            // sets the item id and whether it is selected.
            visibilities.ForEach(v => data.Add(new ListItem { ItemId = v.Key.ToString(), ItemText = v.Value, ItemLabel = v.Value, IsSelected = selected.Contains(v.Key) }));

            return data;
        }
    }
}
