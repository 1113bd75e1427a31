/*
 * Manages navigation cards (workspaces) for users: it looks them up, creates, updates, deletes and
 * shares them, and keeps badge counts as issues and documents change. Reads go through
 * Cache.NavigationCards and writes go through GeminiContext.NavigationCards. After a write the
 * cache is invalidated, and in many paths the other web nodes are told to drop the same cache key.
 * IssueUpdated is a long-running loop: once a second it takes everything in the static
 * Notifications list, under a shared lock, until Stop sets the static Shutdown flag. A
 * per-instance dictionary caches workspace issue sequences by card id. Chat and email opt-out
 * calls are passed through to storage, and chats get their dates converted and author names filled
 * in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Extensibility.Events;
using System.Web;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Models;
using Newtonsoft.Json;

namespace Solvalix.Gemini.Infrastructure.Managers
{
	/// <summary>
	/// Builds its user, project and version managers over its own cache, user context and data
	/// context, so they all work on the same state.
	/// </summary>
	public class NavigationCardsManager : BaseManager
	{
		#region Properties

		/// <summary>
		/// Shared-group ids are compared against these in ShareCard and GetUsersFromGroups to pick
		/// the group rule; SystemUserId is the user left out of the guest group.
		/// </summary>
		const int TeamGroupId = 1;
		const int GuestGroupId = 3;
		const int SystemUserId = -1;

		/// <summary>
		/// Set once in the constructor; _versionManager is replaced in IssueUpdated for each card
		/// owner that is checked.
		/// </summary>
		ProjectManager projects = null;
		VersionManager _versionManager = null;
		UserManager _userManager = null;

        /// <summary>
        /// Keyed by card id, or by the originator card id for locked copies. It lives as long as
        /// this instance, and only SaveSequencedIssues replaces an entry.
        /// </summary>
        Dictionary<int, WorkspaceIssueSequence> _workspaceIssueSequenceCache;
        #endregion

        #region Constructors

        /// <summary>
        /// Takes the cache, user context and data context of an existing manager, so both managers
        /// read and write the same state.
        /// </summary>
        public NavigationCardsManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext)
        {
            
        }

        public NavigationCardsManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext)
            : base(cache, userContext, geminiContext)
		{
			projects = new ProjectManager(this);
			_versionManager = new VersionManager(this);
			_userManager = new UserManager(this);
			_workspaceIssueSequenceCache = new Dictionary<int, WorkspaceIssueSequence>();
		}

		#endregion

		#region Methods

		/// <summary>
		/// A card matches in one of two ways. The first is a card with no issue and the same
		/// project, user and options, whose url matches ignoring case. The second, only when the
		/// entity has an issue id, is any card of the same project and user for that issue. For
		/// example, an entity with IssueId 42 and a new url still matches a stored card for issue
		/// 42.
		/// </summary>
		public bool CardExists(NavigationCard entity)
		{
			if (Cache.NavigationCards.Exists(n => n.ProjectId == entity.ProjectId && n.UserId == entity.UserId && !n.IssueId.HasValue && n.Options == entity.Options && n.Url.Equals(entity.Url, StringComparison.InvariantCultureIgnoreCase)))
				return true;

			if (entity.IssueId.HasValue) {
				if (Cache.NavigationCards.Exists(n => n.ProjectId == entity.ProjectId && n.UserId == entity.UserId && n.IssueId == entity.IssueId))
					return true;
			}

			return false;
		}

        /// <summary>
        /// Returns the first cached card for the issue whatever its user or project, or null when
        /// there is none.
        /// </summary>
        public NavigationCard FindCardForIssue(int issueId)
        {
            var existingCard = Cache.NavigationCards.Find(n => n.IssueId == issueId);
            return existingCard;
        }

        /// <summary>
        /// Uses the same two matching rules as CardExists but returns the match. It falls back to
        /// the entity it was given, so the result is only null when the argument is.
        /// </summary>
        public NavigationCard FindCard(NavigationCard entity)
		{
			NavigationCard existingCard = Cache.NavigationCards.Find(n => n.ProjectId == entity.ProjectId && n.UserId == entity.UserId && !n.IssueId.HasValue && n.Options == entity.Options && n.Url.Equals(entity.Url, StringComparison.InvariantCultureIgnoreCase));

			if (existingCard != null)
				return existingCard;

			if (entity.IssueId.HasValue) {
				existingCard = Cache.NavigationCards.Find(n => n.ProjectId == entity.ProjectId && n.UserId == entity.UserId && n.IssueId == entity.IssueId);

				if (existingCard != null)
					return existingCard;
			}

			return entity;
		}

		/// <summary>
		/// Returns the entity untouched if it already exists, or if nobody is signed in and
		/// ignoreAuth is false. ShareCard passes ignoreAuth true so it can create cards for other
		/// users.
		/// </summary>
		public NavigationCard Create(NavigationCard entity, bool invalidate = true, bool ignoreAuth = false)
		{
			if (entity.IsExisting) {
				return entity;
			}

			if (!ignoreAuth && !UserContext.IsAuthenticated) {
				return entity;
			}
			
			// The all-projects id is stored as a null project id.
			if (IsAllProjects(entity.ProjectId))
			{
				entity.ProjectId = null;
			}

			// The before-created handler may return a different instance; that instance is the one
			// numbered and stored.
			entity = GeminiEventDispatcher.Instance.BeforeCreated(UserContext.User.Entity, entity);

			
			// Generated cards keep the sequence they already have. Any other card goes after the
			// current user's highest sequence.
			if (!entity.IsGenerated)
				entity.Sequence = GetNextSequence();

			// A card with no key gets a default key based on its card type; several types share a
			// key, and unlisted types get the dashboard key.
			if (entity.Key.IsEmpty())
			{
				switch (entity.CardType) {
					case ProjectTemplatePageType.List:
						entity.Key = "Log";
						break;
					case ProjectTemplatePageType.Board:
						entity.Key = "Brn";
						break;
					case ProjectTemplatePageType.Report:
						entity.Key = "Rmp";
						break;
					case ProjectTemplatePageType.Planner:
						entity.Key = "Pln";
						break;
					case ProjectTemplatePageType.Wiki:
					case ProjectTemplatePageType.Defects:
					case ProjectTemplatePageType.Feedback:
					case ProjectTemplatePageType.Requirements:
					case ProjectTemplatePageType.Projects:
					case ProjectTemplatePageType.Contacts:
						entity.Key = "Act";
						break;
					case ProjectTemplatePageType.Documents:
						entity.Key = "Doc";
						break;
					case ProjectTemplatePageType.Test:
						entity.Key = "Tst";
						break;
					case ProjectTemplatePageType.Versions:
						entity.Key = "Rpt";
						break;
					case ProjectTemplatePageType.Tasks:
						entity.Key = "Task";
						break;
					case ProjectTemplatePageType.Grid:
						entity.Key = "Grd";
						break;
					case ProjectTemplatePageType.Calendar:
						entity.Key = "Cal";
						break;
					case ProjectTemplatePageType.Timeline:
						entity.Key = "Tml";
						break;
					case ProjectTemplatePageType.Dashboard:
						entity.Key = "GEM";
						break;

					case ProjectTemplatePageType.Custom:
						entity.Key = "Csft";
						break;
					case ProjectTemplatePageType.All:
						entity.Key = "All";
						break;
					case ProjectTemplatePageType.Favourites:
					case ProjectTemplatePageType.Groups:
					case ProjectTemplatePageType.Attachments:
					default:
						entity.Key = "GEM";
						break;
				}
			}

			// The data context returns the stored card, and ShareCard reads its Id from this
			// result.
			entity = GeminiContext.NavigationCards.Create(entity);

			// With invalidate false, both the cache invalidation and the after-created event are
			// skipped, so the caller must invalidate. ShareCard does this once after its loop.
			if (invalidate) {
				Cache.NavigationCards.Invalidate();
				
				GeminiEventDispatcher.Instance.AfterCreated(UserContext.User.Entity, entity);
			}

			// The experience flag is set on the user in the current context, not on entity.UserId,
			// and is saved only the first time.
			if (!UserContext.User.Entity.HasExperienced(User.UserExperience.UsedWorkspaces)) {
				UserContext.User.Entity.AddExperience(User.UserExperience.UsedWorkspaces);
				_userManager.Update(UserContext.User.Entity);
			}

			return entity;
		}

		/// <summary>
		/// Reloads the stored original. If it is missing or new, or if checkUser is on and the card
		/// belongs to someone else, nothing is saved and the entity comes back unchanged.
		/// Background callers pass checkUser false so they can update other users' cards.
		/// </summary>
		public NavigationCard Update(NavigationCard entity, bool refreshCache = true, bool checkUser = true)
		{
			NavigationCard original = GeminiContext.NavigationCards.Get(entity.Id);

			if (original == null || original.IsNew || (checkUser && entity.UserId != UserContext.User.Entity.Id)) {
				return entity;
			}

			if (IsAllProjects(entity.ProjectId))
			{
				entity.ProjectId = null;
			}

			// The handler gets both the new and the stored version, and may replace the entity
			// that is saved.
			entity = GeminiEventDispatcher.Instance.BeforeUpdated(UserContext.User.Entity, entity, original);

            entity = GeminiContext.NavigationCards.Update(entity);

			// With refreshCache false, both the invalidation and the after-updated event are
			// skipped.
			if (refreshCache) {
				Cache.NavigationCards.Invalidate();

				GeminiEventDispatcher.Instance.AfterUpdated(UserContext.User.Entity, entity, original);
			}

			return entity;
		}

		public void UpdateSequence(int userId, string sequenceString)
		{
			// The string holds pipe-separated card ids in display order. For example, "12|0|7"
			// gives card 12 sequence 1 and card 7 sequence 2; entries that convert to zero or less
			// are skipped without using up a number.
			string[] seq = sequenceString.Split('|');

			int i = 1;

			foreach (string s in seq) {
				var id = s.ToInt();

				if (id > 0) {

					NavigationCard card = GeminiContext.NavigationCards.Get(id);

					card.Sequence = i;

					card = GeminiContext.NavigationCards.Update(card);
					i++;
				}
			}

			Cache.NavigationCards.Invalidate();

            // Other web nodes get the cache key so they drop their own copy of the navigation card
            // cache.
            GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { NodeGuid = GeminiApp.GUID, Key = "cache", Value = Cache.NavigationCards.CacheKey });
		}

		public void Delete(int id)
		{
			// The card is read from the cache before the delete, so the before and after events
			// both get the full card.
			NavigationCard card = Cache.NavigationCards.Get(id);

            GeminiEventDispatcher.Instance.BeforeDeleted(UserContext.User.Entity, card);

			// The delete-all flag is set for a locked card that has no originator (null or 0), and
			// it is passed to the data context together with the id.
			bool deleteAll = card.OriginatorCardId.GetValueOrDefault() == 0
				    && card.CardData.Lock;

			GeminiContext.NavigationCards.Delete(id, deleteAll);
			Cache.NavigationCards.Invalidate();

            GeminiEventDispatcher.Instance.AfterDeleted(UserContext.User.Entity, card);
        }

		public NavigationCard Get(int id)
		{
			return Cache.NavigationCards.Get(id);
		}

		public List<NavigationCard> GetAll()
		{
			return Cache.NavigationCards.GetAll();
		}

		public List<NavigationCard> GetPendingAlertCards()
		{
			// Returns every cached card whose CardData has at least one alert queued.
			var cards = Cache.NavigationCards.GetAll().FindAll(c => c.CardData.Alerts.Count > 0);

			return cards;
		}

		/// <summary>
		/// The id -1 returns only the system cards visible to anonymous users. Otherwise the list
		/// holds, in order: system cards, the user's workspaces (no LastSeen, in cache order), then
		/// last-seen cards sorted by Sequence.
		/// </summary>
		public List<NavigationCard> GetUser(int userId, bool includeSystem = true)
		{
			if (userId == -1)
			{
				return GetSystemCardsForAnonymousUser();
			}

			List<NavigationCard> systemCards = GetSystemCardsForAuthenticatedUser();

			List<NavigationCard> workspaces = Cache.NavigationCards.FindAll(c => c.UserId == userId && !c.LastSeen.HasValue);
			List<NavigationCard> lastseen = Cache.NavigationCards.FindAll(c => c.UserId == userId && c.LastSeen.HasValue).OrderBy("Sequence").ToList();

			List<NavigationCard> cards = new List<NavigationCard>();

			if (includeSystem && systemCards != null && systemCards.Count > 0)
			{
				cards.AddRange(systemCards);
			}

			if (workspaces != null && workspaces.Count > 0)
			{
				cards.AddRange(workspaces);
			}

			if (lastseen != null && lastseen.Count > 0)
			{
				cards.AddRange(lastseen);
			}

			if ((workspaces.Count + lastseen.Count) == 0)
			{
				GetDefaultWorkspace();
			}

			// Cards are inserted at index 0, so they end up at the front: the product update card
			// first, then any licence card, then the rest. An invalid instance shows its card to
			// every user; an expired licence shows its card only to global admins.
			if (GeminiApp.GeminiLicense.InvalidInstance)
			{
				cards.Insert(0, GetInvalidLicenseCard()); 
			}
			else if (GeminiApp.GeminiLicense.Expired)
			{
				var userManager = new UserManager(this);
				var user = userManager.Get(userId);
				if (user != null && user.IsGlobalAdmin)
				{
					cards.Insert(0, GetExpiryLicenseCard()); 
				}
			}

            var productUpdateCard = ProductUpdateWorker.GetNavigationCard(UserContext);
            if (productUpdateCard != null)
			{
                cards.Insert(0, productUpdateCard);
			}
			
			return cards;
		}

		public bool HasOwnWorkspaces(int userId)
		{
			// Counts any card the user owns, including last-seen ones.
			return Cache.NavigationCards.Find(c => c.UserId == userId) != null;
		}

		public NavigationCard GetDefaultWorkspace()
		{
            // Copies the configured default workspace, or the card with id 0 when none is
            // configured. The copy gets Id -1, the current user as owner and no originator, so it
            // is a copy that has not been saved.
            var originalCard = Get(GeminiApp.Config.DefaultWorkspaceId ?? 0);

            var card = new NavigationCard(originalCard)
            {
                Color = "#AABBCC",
                Key = "WSP",
                Title = "Default Workspace",
                UserId = UserContext.User.Entity.Id,
                Id = -1,
                OriginatorCardId = null
            };

			// Clears everything that belongs to the source card's owner (alerts, badges, sharing,
			// chat, comment and subscription) so none of it carries over to the copy.
			if (card.CardData != null) {
				card.CardData.AlertsLastSent = null;
				card.CardData.Chat = new NavigationCard.CardDataOptions.ChatOptions();

				if (card.CardData.Alerts != null) {
					card.CardData.Alerts.Clear();
				}

				if (card.CardData.Badges != null) {
					card.CardData.Badges.Clear();
				}

				if (card.CardData.SharedGroups != null) {
					card.CardData.SharedGroups.Clear();
				}

				if (card.CardData.SharedUsers != null) {
					card.CardData.SharedUsers.Clear();
				}
								
				card.CardData.Comment = String.Empty;
				card.CardData.Subscription = new NavigationCard.CardDataOptions.SubscriptionSettings();
			}

			// The URL is built last because it is generated from the card after the changes above.
			card.Url = NavigationHelper.GetWorkspaceUrl(card, string.Empty, string.Empty);
            
			return card;
		}
		
		public List<NavigationCard> RemoveSystemCards(List<NavigationCard> cards)
		{
			// Returns a new list without generated cards; the input list is not changed.
			return cards.FindAll(c => !c.IsGenerated);
		}

		public NavigationCard GetDefaultCard()
		{
			NavigationCard card = GeminiContext.NavigationCards.GetDefaultCard();

			// When storage has no default card, a plain card pointing at "projects" is returned.
			if (card == null) {
				card = new NavigationCard();
				card.Url = "projects";
			}

			return card;
		}

        public List<NavigationCard> GetSystemCards()
		{
			return GeminiContext.NavigationCards.GetSystemCards();
		}

		public List<NavigationCard> GetSystemCardsForAnonymousUser()
		{
			// Anonymous users get the system cards visible to them, sorted by Sequence, with any
			// product update card placed first.
			List<NavigationCard> cards = Cache.NavigationCards.FindAll(c => c.IsGenerated && c.VisibleToAnonymousUser).OrderBy(c => c.Sequence).ToList();
            var productUpdateCard = ProductUpdateWorker.GetNavigationCard(UserContext);
            if (productUpdateCard != null)
			{
                cards.Insert(0, productUpdateCard);
			}

			return cards;
		}

		public List<NavigationCard> GetSystemCardsForAuthenticatedUser()
		{
			return Cache.NavigationCards.FindAll(c => c.IsGenerated && c.VisibleToAuthenticatedUser).OrderBy(c => c.Sequence).ToList();
		}

		/// <summary>
		/// Looks at every card the current user owns, last-seen ones included. For example,
		/// sequences 1, 4 and 2 give 5, and no cards give 1.
		/// </summary>
		public int GetNextSequence()
		{
			List<NavigationCard> cards = Cache.NavigationCards.FindAll(c => c.UserId == UserContext.User.Entity.Id).OrderBy("Sequence").ToList();

			if (cards == null || cards.Count == 0) {
				return 1;
			}

			return cards.Max(m => m.Sequence) + 1;
		}

		public bool IsInCardDataBadges(NavigationCard card, Issue issue)
		{
			// Badges holds plain ids. This overload and the document overload both check the same
			// list by Id.
			return card.CardData.Badges.Contains(issue.Id);
		}

		public bool IsInCardDataBadges(NavigationCard card, ProjectDocument document)
		{
			return card.CardData.Badges.Contains(document.Id);
		}

		/// <summary>
		/// Only Documents cards are considered. A card gets a badge when it is in the document's
		/// project, is owned by someone other than the user who changed the document, and has no
		/// badge yet for that document.
		/// </summary>
		public void DocumentUpdated(ProjectDocumentEventArgs document)
		{
		    UserManager um = new UserManager(this);
            UserContext.Copy(um.Convert(document.User));
			// Iterates over a copy of the matching cards rather than the cache's own collection.
			List<NavigationCard> cards = new List<NavigationCard>(Cache.NavigationCards.FindAll(n => n.CardType == ProjectTemplatePageType.Documents));

			foreach (NavigationCard card in cards)
			{
				if (card.UserId != document.User.Id  && !IsInCardDataBadges(card, document.Entity) )
				{
					if (card.ProjectId == document.Entity.ProjectId) {
					    card.IncrementBadge(document.Entity.Id);
                        // The save skips cache invalidation and the owner check, because the card
                        // belongs to another user.
                        Update(card, false, false);
					}
				}
			}
		}

		/// <summary>
		/// The flag is static, so every IssueUpdated loop in the process stops after the pass it is
		/// running.
		/// </summary>
		public static void Stop(bool immediate)
		{
            Shutdown = true;
        }
         
        /// <summary>
        /// The loop copies and clears this list inside a lock on ExtensibilityPoints._synchObject,
        /// so items added under the same lock are not lost between the copy and the clear.
        /// </summary>
        public static List<IssueEventArgs> Notifications = new List<IssueEventArgs>();

        static bool Shutdown = false;

		/// <summary>
		/// Blocks the calling thread until Stop is called. Once a second it takes all queued
		/// notifications, and for each cached card it adds a badge for every changed issue that the
		/// card's owner can see and that matches the card's filter.
		/// </summary>
		public void IssueUpdated()
		{
            UserManager um = new UserManager(this);
            IssueManager im = new IssueManager(this);

            List<IssueEventArgs> notifications = new List<IssueEventArgs>();

            Dictionary<int, IssueDto> issueCache = new Dictionary<int, IssueDto>();

            while (!Shutdown)
            {
                // The lock is held only while the queue is copied into the local list and cleared,
                // so other code can keep adding while cards are processed.
                Thread.Sleep(1000);
                lock (ExtensibilityPoints._synchObject)
                {
                    notifications.Clear();
                    notifications.AddRange(Notifications);
                    Notifications.Clear();
                }

                var needCacheRefresh = false;

                if (notifications.Count > 0)
                {
					// For each batch it reloads the cache and loads the current issue types and
					// permission sets into the permissions manager before checking any
					// permissions.
					Cache = GeminiApp.Cache();
                    List<IssueTypeDto> metaTypes = new MetaManager(this).TypeGetAll();
                    List<PermissionSetDto> permissionSetDto = new PermissionSetManager(this).GetAll();
                    UserContext.PermissionsManager.SetMeta(metaTypes, permissionSetDto);

                    if (UserContext.ResourceManager == null)
                    {
                        UserContext.ResourceManager = Business.ResourceManager.Instance;
                    }

                    List<NavigationCard> cards = new List<NavigationCard>(Cache.NavigationCards.GetAll());
                    // Holds converted issues for this batch only, keyed by issue id. Each issue is
                    // converted once, by the IssueManager of the first card owner that needs it.
                    issueCache.Clear();

                    foreach (NavigationCard c in cards)
                    {
                        try
                        {
                            var performCardUpdate = false;
                            
                            foreach (var notification in notifications)
                            {
                                // A card already holding the item, a card with no owner, and a
                                // change made by the card's own owner all add no badge.
                                if (!c.HasItemId(notification.Entity.Id))
                                {
                                    if (c.UserId.HasValue)
                                    {
                                        if (c.UserId != notification.User.Id)
                                        {
                                            var user = um.Get(c.UserId.Value);
                                            // Here continue moves on to the next notification, not
                                            // the next card. For example, an inactive owner with
                                            // three queued notifications is checked three times.
                                            if (!user.Entity.Active )
                                                continue;

                                            // Filter, issue and planner managers are built with
                                            // the owner's context, so the visibility and filter
                                            // checks run as that owner.
                                            UserContext notifierContext = UserContext.Copy(user);

                                            var filterManager = new ItemFilterManager(Cache, notifierContext, GeminiContext);
                                            im = new IssueManager(Cache, notifierContext, GeminiContext);
                                            _versionManager = new VersionManager(Cache, notifierContext,GeminiContext);
                                            PlannerManager pm = new PlannerManager(Cache, notifierContext, GeminiContext, (PlannerModel)null);

                                            IssueDto issueDto;

                                            if (!issueCache.TryGetValue(notification.Entity.Id, out issueDto))
                                            {
                                                issueDto = im.Convert(notification.Entity);
                                                issueCache.Add(notification.Entity.Id, issueDto);
                                            }

                                            if (notifierContext.PermissionsManager.CanSeeItem(issueDto.Project, issueDto))
                                            {
                                                var filter = c.Filter;
                                                if (filter != null && filterManager.IsItemInFilter(issueDto, filter))
                                                {
                                                    c.IncrementBadge(notification.Entity.Id);
                                                    performCardUpdate = true;
                                                    needCacheRefresh = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Each changed card is saved once, after all notifications have been
                            // applied to it, with no cache refresh and no owner check.
                            if (performCardUpdate)
                            {
                                Update(c, false, false);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure only skips the current card. Closing the data session
                            // afterwards is done on a best-effort basis.
                            GeminiApp.LogException(ex, false, "Notifications Process");
                            try
                            {
                                // Close any connection that a named connection may have leaked, so we don't run out of connections
                                new Foundation.Data.SessionManager().CloseSession();
                            }
                            catch { }
                        }
                    }

                    // Invalidates the cache and notifies other nodes only once per batch, and only
                    // if at least one badge was added.
                    if (needCacheRefresh)
                    {
                        try
                        {
                            Cache.NavigationCards.Invalidate();

                            GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { NodeGuid = GeminiApp.GUID, Key = "cache", Value = Cache.NavigationCards.CacheKey });
                        }
                        catch { }
                    }
                }
            } // end while
        }

		/// <summary>
		/// Deserialises the card from model.Card and gives one copy to each selected user, taken
		/// from the selected groups and the selected users. It then removes copies from users who
		/// are no longer selected, unless ignoreUsersNotShared is set.
		/// </summary>
		public void ShareCard(ShareModel model, bool ignoreUsersNotShared = false)
		{
			Dictionary<int, User> allUsers = new Dictionary<int, User>();

			NavigationCard sharedCard = model.Card.FromJson<NavigationCard>();
		    WorkspaceIssueSequence sequence = null;

            // An unlocked card takes a copy of the source card's issue sequence. It is read here,
            // while the card still has its original Id.
            if (!sharedCard.CardData.Lock)
		    {
                sequence = GetSequencedIssues(sharedCard);
            }

			var subscription = sharedCard.CardData.Subscription;
			var origCardData = sharedCard.CardData;			
			
			// CardData is rebuilt with only the subscription flags and the display settings;
			// alerts, badges, shared lists, chat and comment are not copied.
			sharedCard.CardData = new NavigationCard.CardDataOptions();

			sharedCard.CardData.Subscription = new NavigationCard.CardDataOptions.SubscriptionSettings();
			sharedCard.CardData.Subscription.Created = subscription.Created;
			sharedCard.CardData.Subscription.Commented = subscription.Commented;
			sharedCard.CardData.Subscription.IndividualAlert = subscription.IndividualAlert;
			sharedCard.CardData.Subscription.Updated = subscription.Updated;

			sharedCard.CardData.Lock = origCardData.Lock;
			sharedCard.CardData.EnableOthersToSequence = origCardData.EnableOthersToSequence;
			sharedCard.CardData.Dashboard = origCardData.Dashboard;
			sharedCard.CardData.ShowBadgeCounts = origCardData.ShowBadgeCounts;
			sharedCard.CardData.HighlightChanges = origCardData.HighlightChanges;
			sharedCard.CardData.Menu = origCardData.Menu;
			sharedCard.CardData.Taxonomy = origCardData.Taxonomy;
			sharedCard.CardData.EnableChat = origCardData.EnableChat;

            int cardId = sharedCard.Id;

            // cardId keeps the source id, and the Id is set to 0 so that each copy below is
            // created as a new card.
            sharedCard.Id = 0;

            ItemFilterManager filterManager = new ItemFilterManager(this);

			foreach (ListItem group in model.Groups.FindAll(g => g.IsSelected))
			{
				int id = group.ItemId.ToInt();

				if (id == 0) { continue; }
				
                // The projects come from the card's filter. A member of another group counts if
                // its membership has no project or a project in that list.
                var projects = filterManager.TransformFilter(sharedCard.Filter).ProjectsIn;

				List<User> users;

				if (id == TeamGroupId)
				{
					users = Cache.Users.FindAll(u => u.Active);
				}
				else if (id == GuestGroupId)
				{
					// The guest group gets every active user except SystemUserId; the team group
					// gets every active user.
					users = Cache.Users.FindAll(u => u.Active && u.Id != SystemUserId);
				}
				else
				{
					users = Cache.Users.FindAll(u => u.Active && u.GetProjectGroups().Find(p => p.ProjectGroupId == id && (!p.ProjectId.HasValue || projects.Contains(p.ProjectId.Value))) != null);
				}
				
				foreach (User user in users)
				{
					// allUsers is keyed by user id, so a user reached through several groups or
					// also picked directly is added only once.
					if (!allUsers.ContainsKey(user.Id))
					{
						allUsers.Add(user.Id, user);
					}
				}
			}

			foreach (ListItem group in model.Users.FindAll(g => g.IsSelected))
			{
				int id = group.ItemId.ToInt();
				if (id == 0) { continue; }
				
				User userToAdd = Cache.Users.Find(u => u.Id == id);

				if (!allUsers.ContainsKey(id))
				{
					allUsers.Add(id, userToAdd);
				}
			}

			// When sharing an existing card, the sharer is taken off the list. When sharing a new
			// card (cardId 0), the option values are HTML-decoded once instead.
			if (cardId != 0) {
				allUsers.Remove(UserContext.User.Entity.Id);
			}
			else {
				foreach (string key in sharedCard.Options.Keys)
				{
					sharedCard.Options[key] = HttpUtility.HtmlDecode(sharedCard.Options[key]);
				}
			}


			// User id -2 is never given a copy.
			allUsers.Remove(-2);

			// Copies made earlier are found by their OriginatorCardId.
			List<NavigationCard> allCards = Cache.NavigationCards.FindAll(c => c.OriginatorCardId == cardId);


		    // The same sharedCard object is reused for every recipient; its Id, owner and LastSeen
		    // are reset each time.
		    foreach (KeyValuePair<int, User> user in allUsers)
            {
                sharedCard.Id = 0;

                sharedCard.UserId = user.Key;
                sharedCard.LastSeen = null;

                NavigationCard existingCard = allCards.Find(u => u.UserId == user.Key);

                if (existingCard == null)
                {
                    // A locked new copy records the source as its originator. An unlocked one
                    // stands alone and gets its own copy of the issue sequence.
                    if (sharedCard.CardData.Lock)
                    {
                        sharedCard.OriginatorCardId = cardId;
                    }

                    var newCard = Create(sharedCard, false, true);

                    if (!sharedCard.CardData.Lock && sequence != null)
                    {
                        sequence.Id = 0; // cause an insert
                        sequence.CardId = newCard.Id;
                        SaveSequencedIssues(sequence);
                    }
                }
                else
                {
                    // An existing copy is refreshed from the source only when the card is locked;
                    // unlocked copies the user already has are left as they are.
                    if (sharedCard.CardData.Lock)
                    {
                        existingCard.Options = sharedCard.Options;
                        existingCard.Url = sharedCard.Url;
                        existingCard.Filter = sharedCard.Filter;
                        existingCard.CardData.Dashboard = sharedCard.CardData.Dashboard;
                        existingCard.CardData.Taxonomy = sharedCard.CardData.Taxonomy;
                        existingCard.CardData.Menu = sharedCard.CardData.Menu;
                        existingCard.CardData.ShowBadgeCounts = sharedCard.CardData.ShowBadgeCounts;
                        existingCard.CardData.HighlightChanges = sharedCard.CardData.HighlightChanges;
                        existingCard.CardData.EnableChat = sharedCard.CardData.EnableChat;
                        existingCard.CardData.EnableOthersToSequence = sharedCard.CardData.EnableOthersToSequence;
                        Update(existingCard, false, false);
                    }
                }
            }

			// For example, if copies exist for users 4 and 7 and the card is now shared with 7 and
			// 9, then the copy for 4 is deleted, one for 9 is created, and the copy for 7 is
			// refreshed if the card is locked.
			if (!ignoreUsersNotShared) {
                List<int> usersNotToDelete = allUsers.Keys.ToList();                
                List<NavigationCard> cardsToDelete = allCards.FindAll(a => a.OriginatorCardId == cardId && !usersNotToDelete.Contains(a.UserId.GetValueOrDefault()));
                GeminiContext.NavigationCards.DeleteCards(cardId, cardsToDelete.Select(d => d.Id));
            }

            Cache.NavigationCards.Invalidate();

            GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { NodeGuid = GeminiApp.GUID, Key = "cache", Value = Cache.NavigationCards.CacheKey });
		}

		public NavigationCard GetInvalidLicenseCard()
		{
			LicenseManager lManager = new LicenseManager();

			// Built in memory and never stored; its Url is the purchase URL from the licence
			// manager.
			NavigationCard reach = new NavigationCard { IsGenerated = true, Key = string.Empty, Title = "User Limit Reached", CardType = ProjectTemplatePageType.Custom, Url = lManager.GetCustomerPurchaseUrl() };
			
			return reach;
		}

		public NavigationCard GetResourceCenterCard()
		{
			LicenseManager lManager = new LicenseManager();

			// The card belongs to the current user and has LastSeen set to now. It gets one badge
			// entry, so its Badges list is not empty.
			NavigationCard mySite = new NavigationCard { IsGenerated = true, Key = "RENEW", Title = "Support Expired", CardType = ProjectTemplatePageType.Dashboard, LastSeen = DateTime.Now, UserId = UserContext.User.Entity.Id, Url = "help" };
			mySite.CardData.Badges.Add(0);

			return mySite;
		}

		public NavigationCard GetExpiryLicenseCard()
		{
			LicenseManager lManager = new LicenseManager();

			// Like the invalid-licence card, it is built in memory and links to the renewal URL.
			NavigationCard reach = new NavigationCard { IsGenerated = true, Key = string.Empty, Title = "Support Expired", CardType = ProjectTemplatePageType.Custom, Url = lManager.GetCustomerRenewalUrl() };

			return reach;
		}

        /// <summary>
        /// Removes the issue id from the Badges of every card that holds it. The cache is
        /// invalidated and other nodes are notified only if at least one card actually changed.
        /// </summary>
        public void DeleteCardBadgeItem(Issue issue)
		{
			var cards = GetAll();
            if (cards != null)
            {
                var workspaces = cards.Where(c => c.CardData.Badges.Contains(issue.Id));
                bool updateCache = false;

                foreach (NavigationCard card in workspaces)
                {
                    if (card.CardData.Badges.Remove(issue.Id))
                    {
                        updateCache = true;
                        // Update keeps its default owner check here, so only cards owned by the
                        // current user are written to storage.
                        Update(card, false);
                    }
                }

                if (updateCache)
                {
                    Cache.NavigationCards.Invalidate();
                    GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { NodeGuid = GeminiApp.GUID, Key = "cache", Value = Cache.NavigationCards.CacheKey });
                }
            }          
		}

		public void SetUpAppNavSchedule()
		{
			// The machine name and process id go only into the debug log.
			string guid = string.Format("{0}-{1}", Environment.MachineName, Process.GetCurrentProcess().Id);

			GeminiApp.LogManager().LogDebug("Report Generation", "Scheduling Reports on " + guid);

			UserManager userManager = new UserManager(this);

			// Schedules a report for every card that has sending turned on and has an owner, using
			// that owner's user record.
			var cards = Cache.NavigationCards.FindAll(c => c.CardData.Reports.SendReport && c.UserId.HasValue);

			foreach (NavigationCard card in cards)
			{
				AppManager.Instance.ScheduleAppNavReport(userManager.Get(card.UserId.Value), card);
			}
		}
		
		public List<NavigationCard> GetByOriginalCard(int originalId)
		{
			// Returns the source card together with every copy that names it as originator.
			return Cache.NavigationCards.FindAll(c => c.Id == originalId || c.OriginatorCardId.GetValueOrDefault() == originalId);
		}

        public List<Chat> GetChats(List<int> chatIds)
        {
            return ConvertChat(GeminiContext.Chats.Get(chatIds));
        }

        public Chat GetChat(int chatId)
        {
            return ConvertChat(GeminiContext.Chats.Get(chatId));
        }

        public Chat CreateChat(Chat chat)
        {
            return ConvertChat(GeminiContext.Chats.Create(chat));
        }

        public void DeleteChat(int chatId)
        {
            GeminiContext.Chats.Delete(chatId);
        }

        public List<Chat> GetChats(List<int> cardIds, DateTime from, DateTime to)
        {
            // Unlike the other chat getters, this one returns the stored chats without running
            // ConvertChat.
            return GeminiContext.Chats.Get(cardIds, from, to);
        }

        public List<Chat> GetChat(int cardId, DateTime from)
        {
            return ConvertChat(GeminiContext.Chats.Get(cardId, from));
        }

        public List<Chat> GetChat(int cardId, DateTime from, DateTime to)
        {
            return ConvertChat(GeminiContext.Chats.Get(cardId, from, to));
        }

        /// <summary>
        /// Changes the chat in place and returns it. A null UserId makes the comparison false, so
        /// chats with no user get no name lookup.
        /// </summary>
        private Chat ConvertChat(Chat chat)
        {
            ConvertDates(chat);

            if (chat.UserId > 0)
            {
                var user = _userManager.Get(chat.UserId.Value);
                if (user != null)
                {
                    chat.Fullname = user.Fullname;
                }
            }
            
            return chat;
        }

        /// <summary>
        /// Converts every chat in the list in place and returns the same list.
        /// </summary>
        private List<Chat> ConvertChat(List<Chat> chats)
        {
            chats.ForEach(c =>
            {
                ConvertChat(c);
            });
            
            return chats;
        }

        /// <summary>
        /// A locked copy shares its originator's sequence; for example, locked card 30 with
        /// originator 12 reads the sequence stored for 12. The first result for each id is kept for
        /// the rest of this instance's life.
        /// </summary>
        public WorkspaceIssueSequence GetSequencedIssues(NavigationCard card)
		{
            var cardId = card.Id;

            if (card.OriginatorCardId > 0 && card.Locked) {
               cardId = card.OriginatorCardId.GetValueOrDefault();
            }

            if (!_workspaceIssueSequenceCache.ContainsKey(cardId))
            {
                _workspaceIssueSequenceCache.Add(cardId, GeminiContext.NavigationCards.GetWorkspaceIssueSequence(cardId));
            }

            return _workspaceIssueSequenceCache[cardId];
		}

        /// <summary>
        /// Drops any cached entry for the card id, then caches what storage returns, so later reads
        /// through this instance see the saved version.
        /// </summary>
        public WorkspaceIssueSequence SaveSequencedIssues(WorkspaceIssueSequence sequence)
        {
            if (_workspaceIssueSequenceCache.ContainsKey(sequence.CardId))
            {
                _workspaceIssueSequenceCache.Remove(sequence.CardId);
            }

            WorkspaceIssueSequence saved = GeminiContext.NavigationCards.SaveWorkspaceIssueSequence(sequence);

            _workspaceIssueSequenceCache.Add(sequence.CardId, saved);

            return saved;
        }

        public void DeleteSequencedIssues(int id)
        {
            // Deletes a single sequence by its own id; the next method deletes all sequences for a
            // card.
            GeminiContext.NavigationCards.DeleteWorkspaceIssueSequence(id);
        }

        public void DeleteSequencedIssuesByWorkspace(int cardId)
        {
            GeminiContext.NavigationCards.DeleteWorkspaceIssueSequenceByWorkspace(cardId);
        }

        /// <summary>
        /// Uses the same group rules as ShareCard but returns UserDto entries from the active users
        /// list. Group ids that cannot be found are skipped, and users are kept only once by id.
        /// </summary>
        public List<UserDto> GetUsersFromGroups(NavigationCard card, IEnumerable<int> sharedGroups, bool includeOwner = false)
        {
            var allUsers = _userManager.GetActiveUsers(true);
            
            var filterManager = new ItemFilterManager(this);

            var projectgroupManager = new ProjectGroupManager(this);

            var users = new List<UserDto>();
            
            var projects = filterManager.TransformFilter(card.Filter).ProjectsIn;

            foreach (var group in sharedGroups)
            {
                var sharedGroup = projectgroupManager.Get(group);
                if (sharedGroup != null)
                {
                    if (sharedGroup.Id == TeamGroupId)
                    {
                        foreach (var user in allUsers)
                        {
                            if (user.Entity.Active && users.Find(t => t.Entity.Id == user.Entity.Id) == null)
                            {
                                users.Add(user);
                            }
                        }
                    }
                    else if (sharedGroup.Id == GuestGroupId)
                    {
                        foreach (var user in allUsers)
                        {
                            if (user.Entity.Id != SystemUserId && user.Entity.Active && users.Find(t => t.Entity.Id == user.Entity.Id) == null)
                            {
                                users.Add(user);
                            }
                        }
                    }
                    else
                        foreach (var groupUser in sharedGroup.MembersForProjects(projects))
                        {
                            var user = allUsers.Find(u => u.Entity.Id == groupUser.UserId);
                            if (user != null && users.Find(t => t.Entity.Id == groupUser.UserId) == null)
                                users.Add(user);
                        }
                }
            }

            // Unless includeOwner is set, the card owner is removed, which needs card.UserId to
            // have a value.
            if (!includeOwner)
            {
                var owner = users.FindIndex(u => u.Entity.Id == card.UserId.Value);
                if (owner != -1)
                    users.RemoveAt(owner);
            }

            return users;
        }

        public void MoveOwner(NavigationCard from, NavigationCard to, bool invalidate = true)
        {
            // Passes both card ids to the data context's ChangeOwner; with invalidate false, the
            // caller handles cache refresh.
            GeminiContext.NavigationCards.ChangeOwner(from.Id, to.Id);

            if (invalidate)
            {
                Cache.NavigationCards.Invalidate();

                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { NodeGuid = GeminiApp.GUID, Key = "cache", Value = Cache.NavigationCards.CacheKey });
            }
        }

        public OptOutEmails CreateOptOut(OptOutEmails entity)
        {
            return GeminiContext.NavigationCards.CreateOptOut(entity);
        }

        public List<OptOutEmails> GetOptOuts(int userId)
        {
            return GeminiContext.NavigationCards.GetOptOuts(userId);
        }

        public List<OptOutEmails> GetOptOuts()
        {
            return GeminiContext.NavigationCards.GetOptOuts();
        }

        public List<OptOutEmails> GetOptOutsByCard(int cardId)
        {
            return GeminiContext.NavigationCards.GetOptOutsByCard(cardId);
        }

        public void DeleteOptOut(int optOutId)
        {
            GeminiContext.NavigationCards.DeleteOptOut(optOutId);
        }

        /// <summary>
        /// Builds one entry per cached card for which the user gets email alerts or reports. Each
        /// entry has that card's opt-outs attached, and cards the user owns are placed first.
        /// </summary>
        public List<UserAlerts> GetOptOutSettings(UserDto user)
        {
            var optouts = GetOptOuts(user.Entity.Id);

            List<UserAlerts> alerts = new List<UserAlerts>();
            
            var cards = GetAll();

            if (cards != null && cards.Count > 0)
            {
                foreach (var card in cards)
                {
                    var alert = new UserAlerts();
                    
                    // The user gets an email alert by being in the subscription's user list, or by
                    // owning a card with any of the created, updated or commented flags set.
                    // Otherwise, being in any subscribed project group is enough.
                    if (card.CardData.Subscription.Users.Contains(user.Entity.Id) || ((card.UserId == user.Entity.Id) && (card.CardData.Subscription.Commented || card.CardData.Subscription.Created || card.CardData.Subscription.Updated)))
                    {
                        alert.HasEmailAlert = true;
                    }
                    else
                    {
                        // Subscriptions social (groups)
                        foreach (var groupId in card.CardData.Subscription.Groups)
                        {
                            if (user.ProjectGroups.Any(p => p.Id == groupId))
                            {
                                alert.HasEmailAlert = true;
                                break;
                            }
                        }
                    }

                    // Reports follow the same pattern: being listed in EmailUsers, or owning a
                    // card with Excel reports, otherwise membership of one of the email groups.
                    if (card.CardData.Reports.EmailUsers.Contains(user.Entity.Id) || ((card.UserId == user.Entity.Id) && card.CardData.Reports.ExcelReports.Count > 0))
                    {
                        alert.HasReportAlert = true;
                    }
                    else
                    {
                        // Report group membership
                        foreach (var groupId in card.CardData.Reports.EmailGroups)
                        {
                            if (user.ProjectGroups.Any(p => p.Id == groupId))
                            {
                                alert.HasReportAlert = true;
                                break;
                            }
                        }
                    }

                    // Only the first alert opt-out and the first report opt-out for the card are
                    // recorded, together with their ids so they can be deleted later.
                    var optout = optouts.FindAll(c => c.CardId == card.Id);
                    if (optout != null)
                    {
                        var alertOut = optout.Find(s => s.OptOutType == OptOutEmails.OptOutTypes.Alert);
                        if (alertOut != null)
                        {
                            alert.OptedOutFromAlerts = true;
                            alert.OptOutIds.Add(new Pair<OptOutEmails.OptOutTypes, int>() { Key = OptOutEmails.OptOutTypes.Alert, Value = alertOut.Id });
                        }

                        var reportOut = optout.Find(s => s.OptOutType == OptOutEmails.OptOutTypes.Report);
                        if (reportOut != null)
                        {
                            alert.OptedOutFromReports = true;
                            alert.OptOutIds.Add(new Pair<OptOutEmails.OptOutTypes, int>() { Key = OptOutEmails.OptOutTypes.Report, Value = reportOut.Id });
                        }                        
                    }

                    // A card the user has opted out of but gets no alerts or reports from is left
                    // out.
                    if (alert.HasReportAlert || alert.HasEmailAlert)
                    {
                        alert.Card = card;
                        if (card.UserId.HasValue)
                            alert.CardUsername = _userManager.Get(card.UserId.Value).Fullname;

                        // Inserting at index 0 reverses the order of the user's own cards: own
                        // cards A then B come out as B, A, followed by other users' cards in cache
                        // order.
                        if (card.UserId == user.Entity.Id)
                            alerts.Insert(0, alert);
                        else
                            alerts.Add(alert);
                    }

                }
            }

            return alerts;
        }

        #endregion
    }
}
