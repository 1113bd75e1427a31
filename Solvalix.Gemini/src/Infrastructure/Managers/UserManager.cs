/*
 * Manages user accounts on top of the generic base manager: it turns stored users into view
 * objects with built-in group memberships added, checks password, reset and OpenID logins, counts
 * failed attempts, enforces password rules, sends reset emails, and deletes, disables or merges
 * users. Reads go through the user cache when one was supplied and fall back to the data context
 * otherwise, and most updates pass through Update so blank credential fields are refilled from the
 * stored copy and a salt and API key always exist. A user's recent actions and pinned items live
 * as JSON in the Settings string and are rewritten through UpdateSettings. One static dictionary
 * of recent project ids is shared by every instance in the process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using static Solvalix.Gemini.Commons.Constants;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Dto.System;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Extensibility.Events;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Formatters;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Mailer;
using Solvalix.Gemini.Models;
using NHibernate;
using NHibernate.Exceptions;
using Solvalix.Foundation.Utility.Encryption;
using Solvalix.Foundation.Utility.Helpers;
using System.Web.Helpers;
using Google.Authenticator;
using Unity;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    /// <summary>
    /// Specialises the base manager for User entities and UserDto view objects; MyBusiness, MyCache
    /// and LocalCache used below come from that base class and are bound to the user data source
    /// and user cache passed in the second constructor.
    /// </summary>
    public class UserManager : BaseManager<User, UserDto, IUsers, IUserCache>
    {
        /// <summary>
        /// Maps a user id to that user's recent project ids. Being static, it is shared by every
        /// UserManager in the process and is only touched under a lock on itself; the list computed
        /// on a user's first request is reused on every later call, since nothing in this class
        /// removes entries.
        /// </summary>
        private static Dictionary<int, List<int>> _recentProjects = new Dictionary<int, List<int>>();

        /// <summary>
        /// Builds a user manager that works on the same cache, user context and Gemini context as
        /// an existing manager, so both see the same cached data.
        /// </summary>
        public UserManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext)
        {
        }

        /// <summary>
        /// Hands the base class the context's user store as the business layer and, when a cache is
        /// given, its user cache; with a null cache the manager runs uncached and Get falls back to
        /// GetNotCached.
        /// </summary>
        public UserManager(Contracts.Caching.ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext)
            : base(cache, userContext, geminiContext, geminiContext.Users, cache == null ? null : cache.Users)
        {
        }

        /// <summary>
        /// Builds the view object for a user. Beyond the name and admin flag, when a cache exists
        /// it regroups the user's memberships by group, adds the built-in groups 1 and 3 (and 2 for
        /// user -2) when the stored data lacks them, and attaches the organizations listing the
        /// user as a member.
        /// </summary>
        protected override UserDto ConvertInternal(User entity)
        {
            UserDto user = new UserDto(entity);

            // A null entity gives a null view object, so callers must check the result.
            if (entity == null)
                return null;

            user.Fullname = NameFormatter.Fullname(entity);
            // The user counts as a global admin when any of their memberships points at the global
            // administrators group, whatever its project id.
            user.IsGlobalAdmin = entity.GetProjectGroups().Find(g => g.ProjectGroupId == Constants.GlobalGroupAdministrators) != null;

            if (Cache != null)
            {
                // The group manager shares this manager's cache and contexts and is only used to
                // fetch group definitions.
                ProjectGroupManager pgm = new ProjectGroupManager(this);

                // fetch the project/global memberships
                foreach (ProjectGroupMembership project in entity.GetProjectGroups())
                {
                    // Several memberships in one group (for example the same group on two
                    // projects) are gathered under a single group object, so the list is searched
                    // before a new entry is made.
                    var g = user.ProjectGroups.Find(f => f.Id == project.ProjectGroupId);
                    bool isNewGlobalProjectGroup = false;

                    if (g == null)
                    {
                        isNewGlobalProjectGroup = true;
                        // The group definition is fetched once per group id and cloned without
                        // members; the loop then adds only this user's memberships to it.
                        g = ProjectGroup.CloneWithoutMembers(pgm.Get(project.ProjectGroupId));
                    }

                    g.Members2.Add(project);

                    // A group is appended only the first time its id is met, so user.ProjectGroups
                    // holds each group id once.
                    if (isNewGlobalProjectGroup)
                    {
                        user.ProjectGroups.Add(g);
                    }
                }

                // Group id 1 is the built-in group named "Everyone" below, which every user,
                // including the anonymous one, is given.
                var eGroup = user.ProjectGroups.Find(f => f.Id == 1);

                // Acts both when the group is missing entirely and when it exists but has no
                // membership row for this user.
                if (eGroup == null || eGroup.Members.Find(m => m.UserId == entity.Id) == null)
                {
                    if (eGroup == null)
                    {
                        // The synthesized group carries one global membership (ProjectId null),
                        // which is also pushed onto the entity so entity-level group checks see it
                        // too.
                        ProjectGroup group = new ProjectGroup
                        {
                            Id = 1,
                            Name = "Everyone",
                            Members = new List<ProjectGroupMembership>
                            {
                                new ProjectGroupMembership
                                {
                                    ProjectGroupId=1, UserId=entity.Id, ProjectId = null
                                }
                            }
                        };

                        // add it to the array for page rendering
                        user.ProjectGroups.Add(group);

                        // Add it to user object actual (so the array above only has one for where conditions above)
                        entity.ProjectGroups.Add(group.Members[0]);
                    }
                    else
                    {
                        // The group already exists from stored memberships but lacks this user, so
                        // only the membership is added; the entity's own list is left as it was in
                        // this branch.
                        eGroup.Members2.Add(new ProjectGroupMembership
                        {
                            UserId = entity.Id,
                            ProjectGroupId = 1
                        });
                    }
                }

                // Add authenticated to everyone except the anonymous user
                if (entity.Id != -1)
                {
                    // Group id 3 is the built-in "Everyone (Authenticated)" group; user -1 never
                    // reaches here.
                    ProjectGroup goodToGo = user.ProjectGroups.Find(f => f.Id == 3);

                    if (goodToGo == null)
                    {
                        ProjectGroup group = new ProjectGroup
                        {
                            Id = 3,
                            Name = "Everyone (Authenticated)",
                            Members = new List<ProjectGroupMembership>
                                {
                                    new ProjectGroupMembership
                                    {
                                        ProjectGroupId=3, UserId=entity.Id, ProjectId = null
                                    }
                                }
                        };

                        // add it to the array for page rendering
                        user.ProjectGroups.Add(group);

                        // Add it to user object actual (so the array above only has one for where conditions above)
                        entity.ProjectGroups.Add(group.Members[0]);
                    }
                    else
                    {
                        // A membership is only appended when none for this user exists, so
                        // repeated conversions of the same user don't stack duplicates.
                        if (goodToGo.Members.Find(m => m.UserId == entity.Id) == null)
                        {
                            goodToGo.Members2.Add(new ProjectGroupMembership
                            {
                                UserId = entity.Id,
                                ProjectGroupId = 3
                            });
                        }
                    }

                    // The system user belongs to the administrators group
                    if (entity.Id == -2)
                    {
                        // User -2 is given group 2 only when it is absent; if group 2 already
                        // exists no membership is appended for them.
                        ProjectGroup adminGroup = user.ProjectGroups.Find(f => f.Id == 2);

                        if (adminGroup == null)
                        {
                            ProjectGroup group = new ProjectGroup
                            {
                                Id = 2,
                                Name = "Gemini Administrators",
                                Members = new List<ProjectGroupMembership>
                                    {
                                        new ProjectGroupMembership
                                        {
                                            ProjectGroupId= 2, UserId=entity.Id, ProjectId = null
                                        }
                                    }
                            };

                            // add it to the array for page rendering
                            user.ProjectGroups.Add(group);

                            // Add it to user object actual (so the array above only has one for where conditions above)
                            entity.ProjectGroups.Add(group.Members[0]);
                        }
                    }
                    else
                    {
                        // Last step lookup their organizations
                        List<Organization> organizations = Cache.Organizations.GetAll();

                        // With no organizations at all, user.Organizations is left as the view
                        // object's constructor set it.
                        if (organizations.Count > 0)
                        {
                            // Keeps every organization whose Members list contains this user's id,
                            // e.g. organizations with members {4, 9} and {7} give user 9 only the
                            // first.
                            user.Organizations = organizations.FindAll(c => c.Members.Find(u => u.UserId == entity.Id) != null);
                        }
                    }
                }
            }

            return user;
        }

        /// <summary>
        /// Returns the projects a user touched recently. The id list is built once per user from
        /// project audits, filtered, and cached in the static dictionary; later calls only reload
        /// the projects for the cached ids.
        /// </summary>
        public List<ProjectDto> RecentProjects(int userId)
        {
            ProjectManager pm = new ProjectManager(this);
            List<int> projectIds;

            // Holding the lock around both the lookup and the insert means two requests for the
            // same user can't both insert, which would make Dictionary.Add throw on the duplicate
            // key.
            lock (_recentProjects)
            {
                if (!_recentProjects.TryGetValue(userId, out projectIds))
                {
                    projectIds = GeminiContext.ProjectAudits.GetUserRecentProjects(userId);

                    // Projects are loaded here only so the permission check below can inspect
                    // them.
                    var loadedProjects = pm.Get(projectIds);

                    foreach (var project in loadedProjects)
                    {
                        // The check uses the current request's permissions manager, not one built
                        // for userId, and drops projects where the administration area isn't
                        // visible.
                        if (!UserContext.PermissionsManager.CanSeeArea(AreaVisibility.Administration, project))
                        {
                            // Removal edits the very list object that is stored below, while the
                            // loop walks the separate loaded list, so the enumeration isn't
                            // disturbed.
                            projectIds.Remove(project.Entity.Id);
                        }
                    }

                    _recentProjects.Add(userId, projectIds);
                }
            }

            // Read outside the lock; the list was fully built before it was stored, and nothing
            // here changes it afterwards.
            if (projectIds.Count == 0)
            {
                // to show projects on first load
                return pm.GetAll();
            }
            else
            {
                return pm.Get(projectIds);
            }
        }

        /// <summary>
        /// Both paths pass through SetDefaultLanguageAndCulture, so any user returned here has
        /// Language and Culture set, defaulting to "en-US".
        /// </summary>
        public override UserDto Get(int id)
        {
            if (Cache == null)
            {
                return SetDefaultLanguageAndCulture(GetNotCached(id));
            }

            return SetDefaultLanguageAndCulture(base.Get(id));
        }

        /// <summary>
        /// Creates a user and prepares them: generates the salt and API key, settles the timezone,
        /// saves, adds the configured default global group memberships, reloads, and calls AddCards
        /// for the two built-in groups.
        /// </summary>
        public override UserDto Create(User entity)
        {
            // New user, create the salt
            SetUserDefaults(entity);

            // set the default the first time user logs in
            if (entity.Timezone == null || (TimeZoneInfo.Local != null && entity.Timezone == TimeZoneInfo.Local.Id))
            {
                // A timezone that is missing or equal to the server's own zone id is replaced;
                // e.g. if the server's local zone id is "UTC" and the entity carries "UTC", the
                // configured default zone id is stored instead.
                entity.Timezone = UserContext.Config.DefaultTimeZoneId.Id;
            }

            // The base create persists the entity; dto.Entity.Id is the new id used by every step
            // below.
            var dto = base.Create(entity);

            ProjectGroupManager pgm = new ProjectGroupManager(this);

            // by default add to global groups for all
            if (UserContext != null && UserContext.Config.DefaultNewUserGlobalGroups.HasValue())
            {
                // The setting holds group ids separated by '|', e.g. "2|5" gives memberships in
                // groups 2 and 5, each global (ProjectId null).
                var groups = UserContext.Config.DefaultNewUserGlobalGroups.ToIntList('|', true);

                foreach (var groupId in groups)
                {
                    pgm.CreateMembership(new ProjectGroupMembership
                    {
                        ProjectGroupId = groupId,
                        ProjectId = null,
                        UserId = dto.Entity.Id
                    });
                }

                // Memberships were written after the DTO was built, so the user is reloaded to
                // return a DTO that includes them.
                dto = GetNotCached(dto.Entity.Id);
            }

            // Groups 1 and 3 are the two built-in groups ConvertInternal gives every signed-in
            // user.
            pgm.AddCards(1, dto.Entity.Id);
            pgm.AddCards(3, dto.Entity.Id);

            // The Welcome experience is recorded on the current request's user, not on the user
            // just created.
            if (!UserContext.User.Entity.HasExperienced(User.UserExperience.Welcome))
            {
                UserContext.User.Entity.AddExperience(User.UserExperience.Welcome);
                // Saving goes through this manager's Update, so EnsureSensitiveData and
                // SetUserDefaults also run for the current user.
                this.Update(UserContext.User.Entity);
            }

            return dto;
        }

        /// <summary>
        /// Returns true only when a missing salt or API key had to be generated and the user was
        /// saved; false means nothing changed and nothing was written.
        /// </summary>
        public bool ApplySecrets(User entity)
        {
            // Always set the defaults in case Test utility toll reset the salt
            if (SetUserDefaults(entity))
            {
                // The caller's object already holds the new salt and key because SetUserDefaults
                // changed it; reassigning the parameter affects only this method's variable.
                entity = Update(entity).Entity;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each entry is replaced in place and the same list instance is returned, so the caller's
        /// list is changed too.
        /// </summary>
        public List<UserDto> RemoveSensitiveData(List<UserDto> users, bool removeExtra = false)
        {
            for (int i = 0; i < users.Count; i++)
            {
                users[i] = RemoveSensitiveData(users[i], removeExtra);
            }

            return users;
        }

        /// <summary>
        /// Strips credentials and login IP data from a user before it is sent out; with removeExtra
        /// it also drops group data, settings, email and login dates. A null user is returned as
        /// is.
        /// </summary>
        public UserDto RemoveSensitiveData(UserDto user, bool removeExtra = false)
        {
            if (user == null)
            {
                return user;
            }

            // The DTO's Entity reference is replaced with a new User built from the old one before
            // the fields are blanked.
            user.Entity = new User(user.Entity);

            user.Entity.Username = string.Empty;
            user.Entity.PasswordReset = null;
            user.Entity.OpenId = string.Empty;
            user.Entity.Password = null;
            user.Entity.PreviousPasswords = null;
            user.Entity.ApiKey = string.Empty;
            user.Entity.ADFSSID = string.Empty;
            user.Entity.IpLastLogin = "";
            user.Entity.IpRegisterLogin = "";

            // Remove the salt as well
            var model = user.GetSettings();
            {
                model.Salt = string.Empty;
            }
            // Settings are JSON, so the salt is cleared on the parsed model and the model is
            // serialized back into the entity.
            user.Entity.Settings = model.ToJson();

            if (removeExtra)
            {
                // RemoveExtraDataInternal empties Settings entirely, so with removeExtra the
                // salt-stripped JSON written above is discarded as well.
                user = RemoveExtraDataInternal(user, true);
            }

            return user;
        }

        /// <summary>
        /// Clears the entity's group list, settings and email and sets both login dates to
        /// DateTime.MinValue.
        /// </summary>
        private User RemoveExtraDataInternal(User user)
        {
            user.ProjectGroups.Clear();
            user.Settings = string.Empty;
            user.Email = string.Empty;
            user.LastLoggedIn = DateTime.MinValue;
            user.PreviouslyLoggedIn = DateTime.MinValue;

            return user;
        }

        /// <summary>
        /// Clears the DTO's group list and admin flag; with includeEndity true it also strips the
        /// entity through the User overload.
        /// </summary>
        private UserDto RemoveExtraDataInternal(UserDto user, bool includeEndity = true)
        {
            user.ProjectGroups.Clear();
            user.IsGlobalAdmin = false;
            user.ProjectGroups.Clear();

            if (includeEndity)
            {
                user.Entity = RemoveExtraDataInternal(user.Entity);
            }

            return user;
        }

        /// <summary>
        /// Saves a user straight through the data context, skipping base.Update and the cache. Only
        /// existing users are saved; sensitive fields are refilled, defaults applied and the
        /// BeforeUpdated event may replace the entity before it is written.
        /// </summary>
        public User UpdateWithoutCache(User entity)
        {
            User old = GeminiContext.Users.Get(entity.Id);

            if (old == null || old.IsNew)
            {
                // can't create via the edit profile method
                return entity;
            }

            // EnsureSensitiveData loads the original through Get, which reads the cache when one
            // exists.
            EnsureSensitiveData(entity);

            SetUserDefaults(entity);

            // Whatever the event handlers return is what gets written, so a handler can swap or
            // adjust the entity.
            entity = GeminiEventDispatcher.Instance.BeforeUpdated(UserContext.User.Entity, entity, old);

            entity = GeminiContext.Users.Update(entity);

            return entity;
        }

        /// <summary>
        /// Every update through this manager refills blank sensitive fields from the stored user
        /// and adds a salt and API key if missing before the base update runs.
        /// </summary>
        public override UserDto Update(User entity)
        {
            EnsureSensitiveData(entity);

            SetUserDefaults(entity);

            if (Cache != null)
            {
                // Since may be loaded off the gemini context, make sure to update the cache settings immediately
                // So apply secrets doesn't reset the salt

                User cachedUser = Cache.Users.Get(entity.Id);

                if (cachedUser != null)
                {
                    // Only Settings is copied onto the cached object; other cached fields wait for
                    // the base update.
                    cachedUser.Settings = entity.Settings;
                }
            }

            return base.Update(entity);
        }

        /// <summary>
        /// Because any blank field is replaced with the stored value, none of these fields can be
        /// cleared through Update; e.g. a profile form posting Username "" keeps the stored
        /// username. Password is only restored when null.
        /// </summary>
        private void EnsureSensitiveData(User entity)
        {
            // the UI will pass zero's for these, so grab the originals

            var original = Get(entity.Id).Entity;

            if (string.IsNullOrEmpty(entity.Username))
            {
                entity.Username = original.Username;
            }

            if (string.IsNullOrEmpty(entity.ApiKey))
            {
                entity.ApiKey = original.ApiKey;
            }

            if (string.IsNullOrEmpty(entity.ADFSSID))
            {
                entity.ADFSSID = original.ADFSSID;
            }

            if (string.IsNullOrEmpty(entity.OpenId))
            {
                entity.OpenId = original.OpenId;
            }

            if (entity.Password == null)
            {
                entity.Password = original.Password;
            }

            if (string.IsNullOrEmpty(entity.PreviousPasswords))
            {
                entity.PreviousPasswords = original.PreviousPasswords;
            }

            if (string.IsNullOrEmpty(entity.IpRegisterLogin))
            {
                entity.IpRegisterLogin = original.IpRegisterLogin;
            }

            if (string.IsNullOrEmpty(entity.IpLastLogin))
            {
                entity.IpLastLogin = original.IpLastLogin;
            }
        }

        /// <summary>
        /// Hard-deletes the user when CanDelete finds no reported issues, comments or time entries;
        /// otherwise, or if the database refuses on a foreign key, the user is kept but marked
        /// inactive and deleted with related rows removed.
        /// </summary>
        public override void Delete(int id)
        {
            var isWhackedToInactive = false;

            // Use nhibernate to determine if any forieng keys exists from other users, projects, etc.
            if (CanDelete(id))
            {
                try
                {
                    // Projects led by this user get lead -1 before the delete so they no longer
                    // reference the user's id.
                    var leadProjects = GeminiContext.Projects.FindWhere(p => p.LeadId == id);

                    leadProjects.ForEach(l => { l.LeadId = -1; GeminiContext.Projects.Update(l); });

                    base.Delete(id);
                }
                catch (ConstraintViolationException cve)
                {
                    // Falls through to the disable branch below after the session has been cleaned
                    // up.
                    isWhackedToInactive = true;

                    // need to de/re init the session here since the error throws up a non -rolled back transaction
                    var sessionManager = new SessionManager();
                    var session = sessionManager.GetSession();

                    // Only an active transaction is rolled back; a missing or finished one is left
                    // alone.
                    if (session.Transaction != null && session.Transaction.IsActive)
                    {
                        session.Transaction.Rollback();
                    }

                    sessionManager.CloseSession();

                    // The failure is logged as an error, yet the method continues and disables the
                    // user instead.
                    new LogManager(this).LogError(cve, $"Trying to delete a user, but foreign keys exists. User {id} will be disabled");
                }
            }
            else
            {
                // User has at least one issue, comment or time entry, delete the user keep the issues etc anyway
                isWhackedToInactive = true;
            }

            if (isWhackedToInactive)
            {
                // Still active, need to delete relations
                var user = Get(id).Entity;

                GeminiContext.Users.DeleteRelated(user); // Remove invalid memberships

                // Both flags are set, matching the Active and Deleted checks the login methods
                // make, so the kept user can't sign in.
                user.Active = false;
                user.Deleted = true;

                GeminiContext.Users.Update(user);
            }

            // Navigation cards are invalidated on every path, whether the user was deleted or
            // disabled.
            Cache.NavigationCards.Invalidate();
        }

        /// <summary>
        /// Looks the user up by username through the business layer and converts the result.
        /// </summary>
        public UserDto Get(string username)
        {
            return SetDefaultLanguageAndCulture(Convert(MyBusiness.Get(username)));
        }

        /// <summary>
        /// Serves a user from the base class's local store when present, otherwise loads the entity
        /// through MyCache and converts it fresh.
        /// </summary>
        public UserDto GetNotCached(int id)
        {
            if (LocalCache.ContainsKey(id))
            {
                return SetDefaultLanguageAndCulture(LocalCache[id]);
            }

            User entity = MyCache.Get(id);

            return SetDefaultLanguageAndCulture(Convert(entity));
        }

        /// <summary>
        /// True when no change date is stored or the days since it reach the limit; e.g. with
        /// ForceNewPasswordInDays 90, a password changed 90 days ago gives TotalDays 90, which is
        /// &gt;= 90, so a change is forced.
        /// </summary>
        public bool ForcePasswordChange(UserDto user)
        {
            var settings = user.GetSettings();

            if (settings.PasswordChangedOn == null || (DateTime.Today - settings.PasswordChangedOn.Value).TotalDays >= GeminiApp.Config.ForceNewPasswordInDays)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks the failed-attempt counter kept in the HTTP session for this user's username. A
        /// null user, or any user with Id 0, is counted under the key "anonymous".
        /// </summary>
        public bool IsMaximumLoginAttempt(User user)
        {
            HttpSessionManager sessionManager = new HttpSessionManager();
            if (user == null)
            {
                user = new User();
            }
            LoginAttempt loginAttempt = sessionManager.Get(SessionKey.LoginAttempts, default(LoginAttempt));

            // A session without an attempts record has no failures yet, so the limit can't have
            // been reached.
            if (loginAttempt == null)
            {
                return false;
            }

            string username = (user.Id == 0) ? "anonymous" : user.Username;

            // Dictionary keys are unique, so this matches at most one entry.
            var result = loginAttempt.LoginAttempts.Where(s => s.Key == username);

            if (result == null || result.Count() == 0)
            {
                return false;
            }

            // E.g. with AccountLockoutThreshold 3, counts 0 to 2 return false and 3 or more return
            // true.
            if (result.First().Value >= GeminiApp.Config.AccountLockoutThreshold)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks a username and password login and reports the outcome as a LoginResult. OpenID
        /// users are refused, lockout is checked before the password, and only after a correct
        /// password on an active, undeleted account are login details saved and the profile,
        /// password age and 2FA checks made.
        /// </summary>
        public LoginResult AuthenticateRegular(string ip, string username, string password, out User user)
        {
            user = null;

            user = MyBusiness.Get(username);

            if (user != null)
            {
                // The user object is saved at the update below, so the stored username takes the
                // casing typed at login.
                user.Username = username; // Username is case-insensitive
                // Settings are read here for the password age and MFA checks further down; missing
                // or unparsable settings fall back to defaults.
                var settings = user.Settings.FromJson<UserSettings>();

                if (settings == null)
                {
                    settings = new UserSettings();
                }
                if (user.OpenId.HasValue())
                {
                    return LoginResult.HasOpenId; //User openId or social login
                }
                else if (GeminiApp.Config.AccountLockoutThreshold > 0)
                {
                    if (IsMaximumLoginAttempt(user))
                    {
                        // if user is not locked
                        if (!user.Locked)
                        {
                            // The lock is saved straight to the data context, and the whole user
                            // cache is invalidated so cached copies see it.
                            user.Locked = true;
                            GeminiContext.Users.Update(user);
                            Cache.Users.Invalidate();
                        }
                        return LoginResult.AccountLocked;
                    }
                    else if (user.Locked)
                    {
                        // prevent brute forcing
                        return LoginResult.PasswordMismatch;
                    }
                }
                // With lockout on, a locked user has already returned above, so this only catches
                // locked users when the threshold is 0 or less.
                if (user.Locked)
                {
                    return LoginResult.AccountLocked;
                }

                // The password is tested before Active and Deleted, so a wrong password on a
                // disabled account reports PasswordMismatch, while the right one reports
                // UserNotFound.
                if (!BytesHelper.BytesAreSame(user.Password, BytesHelper.GetHashedBytes(password)))
                {
                    return LoginResult.PasswordMismatch;
                }
                else if (!user.Active)
                {
                    return LoginResult.UserNotFound;
                }
                else if (user.Deleted)
                {
                    return LoginResult.UserNotFound;
                }

                // Login details are saved before the checks below, so they are recorded even when
                // the result asks for a profile, a new password or a 2FA code.
                user.IpLastLogin = ip;
                user.PreviouslyLoggedIn = user.LastLoggedIn;
                user.LastLoggedIn = DateTime.UtcNow;
                user = GeminiContext.Users.Update(user);

                // An incomplete profile takes precedence over the password age and 2FA checks.
                if (RequiresProfile(user))
                {
                    return LoginResult.RequiresProfileMatched;
                }
                else if (!GeminiApp.Config.IsWindowsAuthentication && GeminiApp.Config.ForceNewPasswordInDays > 0)
                {
                    // Same age rule as ForcePasswordChange, applied only when Windows
                    // authentication is off and a positive limit is set.
                    if (settings.PasswordChangedOn == null || (DateTime.Today - settings.PasswordChangedOn.Value).TotalDays >= GeminiApp.Config.ForceNewPasswordInDays)
                    {
                        return LoginResult.ForceNewPassword;
                    }
                }

                if (GeminiApp.Config.Enable2FA)
                {
                    // A second factor is requested only when 2FA is enabled and this user has a
                    // stored secret.
                    if (settings.MFASecret.HasValue())
                    {
                        return LoginResult.Require2FA;
                    }
                }
                else
                {
                    settings.MFASecret = string.Empty;
                }

                return LoginResult.Success;
            }

            // Unknown usernames are checked against the "anonymous" counter, since
            // IsMaximumLoginAttempt treats the null user as Id 0.
            if (GeminiApp.Config.AccountLockoutThreshold > 0)
            {
                if (IsMaximumLoginAttempt(user))
                {
                    return LoginResult.AccountLocked;
                }
            }

            return LoginResult.UserNotFound;
        }

        /// <summary>
        /// With option "save" it adds one failed attempt to the session counter and, for real
        /// users, to the counter in their settings, locking the account when it reaches the
        /// threshold. Any other option clears the counters and unlocks the user. The user must not
        /// be null.
        /// </summary>
        public bool SaveLoginAttempt(User user, string option = "save")
        {
            // Counting is skipped when lockout is off (threshold 0), and false tells the caller
            // nothing was recorded.
            if (option == "save" && GeminiApp.Config.AccountLockoutThreshold == 0)
            {
                return false;
            }
            HttpSessionManager sessionManager = new HttpSessionManager();

            if (option == "save")
            {
                LoginAttempt loginAttempt = sessionManager.Get(SessionKey.LoginAttempts, default(LoginAttempt));
                LoginAttempt loginModel = loginAttempt != null ? loginAttempt : new LoginAttempt();

                // Matches the key IsMaximumLoginAttempt reads, so both methods agree on whose
                // counter is which.
                string username = (user.Id == 0) ? "anonymous" : user.Username;

                var result = loginModel.LoginAttempts.Where(s => s.Key == username);

                int attemptCount = 0;

                if (result != null && result.Count() > 0)
                {
                    // E.g. a stored count of 2 becomes 3.
                    attemptCount = result.First().Value + 1;

                    // Update the value
                    loginModel.LoginAttempts[username] = attemptCount;
                }
                else
                {
                    attemptCount = 1;

                    // Create the key and add it
                    loginModel.LoginAttempts.Add(username, attemptCount);
                }
                // The model is written back to the session so the next request sees the new count.
                sessionManager.Set(loginModel, SessionKey.LoginAttempts);

                if (user.Id > 0)
                {
                    // The user's own count locks the account, whatever session the attempts came in; locking starts it again
                    var settings = user.Settings.FromJson<UserSettings>() ?? new UserSettings();
                    settings.LoginAttempts++;
                    // E.g. with threshold 3, a stored count of 2 becomes 3, which locks the user
                    // and resets the count to 0.
                    if (settings.LoginAttempts >= GeminiApp.Config.AccountLockoutThreshold)
                    {
                        user.Locked = true;
                        settings.LoginAttempts = 0;
                    }
                    user.Settings = settings.ToJson();
                    GeminiContext.Users.Update(user);
                    // The lock was written straight to the data context, so the user cache is
                    // invalidated to drop stale copies.
                    Cache.Users.Invalidate();
                }
            }
            else
            {
                // Resetting replaces the whole session record, clearing the counters for every
                // username held in this session, not only this user's.
                sessionManager.Set(new LoginAttempt(), SessionKey.LoginAttempts);

                // Only users with a positive id have a saved counter and lock to clear.
                if (user.Id > 0)
                {
                    var settings = user.Settings.FromJson<UserSettings>() ?? new UserSettings();
                    settings.LoginAttempts = 0;
                    user.Settings = settings.ToJson();
                    user.Locked = false;
                    GeminiContext.Users.Update(user);
                }
            }

            return true;
        }

        /// <summary>
        /// Checks a login made with the temporary password from ResetPassword: the hash is compared
        /// with PasswordReset, not Password. On success PasswordReset is cleared, so the temporary
        /// password works once.
        /// </summary>
        public LoginResult AuthenticateReset(string ip, string username, string password, out User user)
        {
            user = null;

            var requiresProfile = false;

            user = MyBusiness.Get(username);

            if (user != null)
            {
                if (user.OpenId.HasValue())
                {
                    return LoginResult.HasOpenId;
                }
                else if (!BytesHelper.BytesAreSame(user.PasswordReset, BytesHelper.GetHashedBytes(password)))
                {
                    return LoginResult.PasswordMismatch;
                }
                else if (!user.Active)
                {
                    return LoginResult.UserNotFound;
                }
                else if (user.Deleted)
                {
                    return LoginResult.UserNotFound;
                }

                user.IpLastLogin = ip;
                user.LastLoggedIn = DateTime.UtcNow;
                user.PasswordReset = null;

                // The profile check runs before saving, on the values the user currently holds.
                requiresProfile = RequiresProfile(user);

                user = MyBusiness.Update(user);

                if (!requiresProfile)
                {
                    return LoginResult.Success;
                }
                else
                {
                    return LoginResult.RequiresProfileMatched;
                }
            }

            return LoginResult.UserNotFound;
        }

        /// <summary>
        /// Builds an HTML list of password rules. With justReturnPolicy true every enabled rule is
        /// listed; otherwise only the rules the password fails. E.g. MinimumLetters 8, uppercase
        /// required and password "abc" give the length and uppercase items.
        /// </summary>
        public string GetGeminiPasswordPolicy(string password, bool justReturnPolicy = false)
        {
            StringBuilder validityMessage = new StringBuilder();
            string template = "<li>{0}</li>";

            if (GeminiApp.Config.PreventPasswordReuse)
            {
                // The reuse rule is only listed in policy mode, as a plain password can't be
                // checked against history here.
                if(justReturnPolicy)
                {
                    validityMessage.AppendFormat(template, GetResource(ResourceKeys.PasswordRuleNew));
                }
            }

            // With policy enforcement off, the result holds at most the reuse item.
            if (!GeminiApp.Config.EnforcePasswordPolicy)
            {
                return validityMessage.ToString();
            }

            if (GeminiApp.Config.MinimumLetters > 0)
            {
                // In policy mode the || short-circuits before the password is read, so a null
                // password is tolerated only there.
                if (justReturnPolicy || password.Length < GeminiApp.Config.MinimumLetters)
                {
                    validityMessage.AppendFormat(template, string.Format(GetResource(ResourceKeys.PasswordRuleLength), GeminiApp.Config.MinimumLetters));
                }
            }

            if (GeminiApp.Config.UppercaseRequired)
            {
                if (justReturnPolicy || !Regex.IsMatch(password, "[A-Z]"))
                {
                    validityMessage.AppendFormat(template, GetResource(ResourceKeys.PasswordRuleUpper));
                }
            }

            if (GeminiApp.Config.LowercaseRequired)
            {
                if (justReturnPolicy || !Regex.IsMatch(password, "[a-z]"))
                {
                    validityMessage.AppendFormat(template, GetResource(ResourceKeys.PasswordRuleLower));
                }
            }

            if (GeminiApp.Config.NumberRequired)
            {
                if (justReturnPolicy || !Regex.IsMatch(password, "[0-9]"))
                {
                    validityMessage.AppendFormat(template, GetResource(ResourceKeys.PasswordRuleNumber));
                }
            }

            if (GeminiApp.Config.SymbolRequired)
            {
                // The class allows ~ ! @ # $ % ^ & . , - and _; the hyphen is escaped so it isn't
                // read as a range.
                if (justReturnPolicy || !Regex.IsMatch(password, "[~!@#$%^&.,\\-_]"))
                {
                    string requiredSymbols = "~!@#$%^&.,-_";
                    validityMessage.AppendFormat(template, GetResource(ResourceKeys.PasswordRuleCharacters, Resourcing.Bold) + requiredSymbols);
                }
            }
            
            return validityMessage.ToString();
        }

        /// <summary>
        /// Applies the same rules as the policy text without looking at EnforcePasswordPolicy, so
        /// callers decide whether it applies; a MinimumLetters of 0 or less lets any length
        /// through.
        /// </summary>
        public bool IsPasswordFormatValid(string password)
        {
            if (password.Length < GeminiApp.Config.MinimumLetters)
            {
                return false;
            }

            if (GeminiApp.Config.UppercaseRequired && !Regex.IsMatch(password, "[A-Z]"))
            {
                return false;
            }

            if (GeminiApp.Config.LowercaseRequired && !Regex.IsMatch(password, "[a-z]"))
            {
                return false;
            }

            if (GeminiApp.Config.NumberRequired && !Regex.IsMatch(password, "[0-9]"))
            {
                return false;
            }

            if (GeminiApp.Config.SymbolRequired && !Regex.IsMatch(password, "[~!@#$%^&.,\\-_]"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A profile is complete only when email, first name and surname all have values.
        /// </summary>
        private bool RequiresProfile(User user)
        {
            if (!user.Email.HasValue())
            {
                return true;
            }

            if (!user.Firstname.HasValue())
            {
                return true;
            }

            if (!user.Surname.HasValue())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds a 16-length salt and an API key when missing and reports whether anything changed;
        /// it does not save. Settings are only reserialized when a salt was added.
        /// </summary>
        private bool SetUserDefaults(User entity)
        {
            var settings = entity.Settings.FromJson<UserSettings>();

            bool doUpdate = false;

            if (settings == null)
            {
                settings = new UserSettings();
            }

            if (settings.Salt.IsEmpty())
            {
                settings.Salt = Crypto.GenerateSalt(16);
                entity.Settings = settings.ToJson();

                doUpdate = true;
            }

            if (entity.ApiKey.IsEmpty())
            {
                entity.ApiKey = Password.GenerateApiKey();

                doUpdate = true;
            }

            return doUpdate;
        }

        /// <summary>
        /// Replaces missing first names and surnames with empty strings.
        /// </summary>
        private void FillInBlanks(User user)
        {
            // In case sql settings don't allow nulls or not now, a few sites got errors on these fields, grr
            if (!user.Firstname.HasValue())
            {
                user.Firstname = string.Empty;
            }

            if (!user.Surname.HasValue())
            {
                user.Surname = string.Empty;
            }
        }

        /// <summary>
        /// Signs in through an external identity. A known OpenID id updates that user; otherwise a
        /// user found by email is linked to the id; otherwise, unless the email already exists, a
        /// new user is created from the supplied details.
        /// </summary>
        public LoginResult AuthenticateOpenId(string ip, string openId, string email, string firstname, string surname, string username, out User user)
        {
            user = null;

            var requiresProfile = false;

            user = MyBusiness.GetOpenIdUser(openId);

            if (user != null)
            {
                // These values are only saved on the path that reaches Update; an inactive or
                // deleted user returns before that.
                user.IpLastLogin = ip;
                user.LastLoggedIn = DateTime.UtcNow;

                if (!user.Active)
                {
                    return LoginResult.UserNotFound;
                }
                else if (user.Deleted)
                {
                    return LoginResult.UserNotFound;
                }

                // Supplied names only fill empty fields and never replace names the user already
                // has.
                if (firstname.HasValue() && user.Firstname.IsEmpty())
                {
                    user.Firstname = firstname;
                }

                if (surname.HasValue() && user.Surname.IsEmpty())
                {
                    user.Surname = surname;
                }

                // Checked before FillInBlanks runs, on the names as they stand after the fill-ins
                // above.
                requiresProfile = RequiresProfile(user);

                FillInBlanks(user);

                // Update refills blank credentials from the stored copy, so the OpenID login
                // doesn't wipe them.
                UserDto dto = Update(user);

                user = dto.Entity;

                if (!requiresProfile)
                {
                    return LoginResult.Success;
                }
                else
                {
                    return LoginResult.RequiresProfileMatched;
                }
            }

            if (email.HasValue())
            {
                user = MyBusiness.GetByEmail(email, true);

                if (user != null)
                {
                    user.OpenId = openId;// If there was no open id set, link the user up

                    if (firstname.HasValue() && user.Firstname.IsEmpty())
                    {
                        user.Firstname = firstname;
                    }

                    if (surname.HasValue() && user.Surname.IsEmpty())
                    {
                        user.Surname = surname;
                    }

                    user.IpLastLogin = ip;
                    user.LastLoggedIn = DateTime.UtcNow;

                    UserDto dto = Update(user);

                    user = dto.Entity;

                    // A user found by email always gets RequiresProfileMatched here, whether or
                    // not the profile is complete.
                    return LoginResult.RequiresProfileMatched;
                }
            }

            // Reached when no user was returned by email lookup; per the existing comment, an
            // existing address means an inactive account that can't register again.
            if (MyBusiness.EmailExists(email))
            {
                // email exists but its in-active, cannot register, thus let them know to contact admin
                return LoginResult.UserInactive;
            }

            // Create a new user here and skip all the rest
            user = new User();
            // A null password means this account can only sign in through OpenID;
            // AuthenticateRegular already returns HasOpenId for it.
            user.OpenId = openId;
            user.Password = null;
            user.Username = email;
            user.Firstname = firstname;
            user.Surname = surname;
            user.Email = email;
            user.IpRegisterLogin = ip;
            user.IpLastLogin = user.IpRegisterLogin;
            user.LastLoggedIn = DateTime.UtcNow;

            FillInBlanks(user);

            UserDto userDto = Create(user); // This also applies the salt etc for secrets

            user = userDto.Entity;

            // A new user with both names and an email gets Success; otherwise RequiresProfile.
            return RequiresProfile(user) ? LoginResult.RequiresProfile : LoginResult.Success;
        }

        /// <summary>
        /// Same flow as the overload above, but takes one full name and splits it at its first
        /// space; unlike that overload it refuses to create a user when the registration link is
        /// turned off.
        /// </summary>
        public LoginResult AuthenticateOpenId(string ip, string openId, string email, string fullname, string displayName, out User user)
        {
            user = null;

            var requiresProfile = false;

            user = MyBusiness.GetOpenIdUser(openId);

            if (user != null)
            {
                user.IpLastLogin = ip;
                user.LastLoggedIn = DateTime.UtcNow;

                if (!user.Active)
                {
                    return LoginResult.UserNotFound;
                }
                else if (user.Deleted)
                {
                    return LoginResult.UserNotFound;
                }

                // E.g. "Mary Ann Smith" gives Firstname "Mary" and Surname "Ann Smith"; "Mary"
                // gives Firstname "Mary" and leaves Surname as it was. This runs only when
                // Firstname is empty, and then overwrites any existing surname.
                if (fullname.HasValue() && user.Firstname.IsEmpty())
                {
                    var idx = fullname.IndexOf(' ');

                    if (idx == -1)
                    {
                        user.Firstname = fullname;
                    }
                    else
                    {
                        user.Firstname = fullname.Substring(0, idx);
                        user.Surname = fullname.Substring(idx + 1);
                    }
                }

                requiresProfile = RequiresProfile(user);

                FillInBlanks(user);

                UserDto dto = Update(user);

                user = dto.Entity;

                if (!requiresProfile)
                {
                    return LoginResult.Success;
                }
                else
                {
                    return LoginResult.RequiresProfileMatched;
                }
            }

            if (email.HasValue())
            {
                user = MyBusiness.GetByEmail(email, true);

                if (user != null)
                {
                    user.OpenId = openId;// If there was no open id set, link the user up

                    if (fullname.HasValue() && user.Firstname.IsEmpty())
                    {
                        var idx = fullname.IndexOf(' ');

                        if (idx == -1)
                        {
                            user.Firstname = fullname;
                        }
                        else
                        {
                            user.Firstname = fullname.Substring(0, idx);
                            user.Surname = fullname.Substring(idx + 1);
                        }
                    }

                    user.IpLastLogin = ip;
                    user.LastLoggedIn = DateTime.UtcNow;

                    UserDto dto = Update(user);

                    user = dto.Entity;

                    return LoginResult.RequiresProfileMatched;
                }
            }

            if (MyBusiness.EmailExists(email))
            {
                // email exists but its in-active, cannot register, thus let them know to contact admin
                return LoginResult.UserInactive;
            }

            // Without the registration link shown, unknown identities are turned away instead of
            // being created.
            if (!GeminiApp.Config.ShowUserRegistrationLink)
            {
                return LoginResult.UserNotFound;
            }

            // Create a new user here and skip all the rest
            user = new User();
            user.OpenId = openId;
            user.Password = null;

            if (fullname.HasValue())
            {
                var idx = fullname.IndexOf(' ');

                if (idx == -1)
                {
                    user.Firstname = fullname;
                }
                else
                {
                    user.Firstname = fullname.Substring(0, idx);
                    user.Surname = fullname.Substring(idx + 1);
                }
            }

            user.Username = email;
            user.Email = email;
            user.IpRegisterLogin = ip;
            user.IpLastLogin = user.IpRegisterLogin;
            user.LastLoggedIn = DateTime.UtcNow;

            FillInBlanks(user);

            var created = Create(user); // This also applies the salt etc for secrets

            user = created.Entity;

            // If its a new user if we know about atleast the email offer to register, otherwise no register body
            return LoginResult.RequiresProfile;
        }

        /// <summary>
        /// Starts a password reset: stores the hash of a random password in PasswordReset, leaving
        /// Password untouched, and emails a link carrying an encrypted token with the user id and
        /// that password. Returns false for unknown emails, otherwise whatever the mail send
        /// returns.
        /// </summary>
        public bool ResetPassword(string email)
        {
            User user = MyBusiness.GetByEmail(email, true);

            if (user == null || user.IsNew)
            {
                return false;
            }

            string password = SecretsHelper.GeneratePassword();

            user.PasswordReset = BytesHelper.GetHashedBytes(password);

            // The hash is saved before ApplySecrets, which may save the user again when it has to
            // add a salt or API key.
            MyBusiness.Update(user);

            // The token below encrypts the password with the user's salt, so a salt must exist
            // before it is built.
            ApplySecrets(user);

            UserDto dto = Convert(user);

            // The inner value is "{id}_{password encrypted with the salt}", which is then
            // encrypted with the shared key and URL-encoded into the link.
            string security = SecretsHelper.Encrypt(string.Format("{0}_{1}", user.Id, SecretsHelper.Encrypt(password, dto.GetSettings().Salt)), SecretsHelper.EncryptionKey);

            string resetPasswordUrl = string.Format("{0}account/password/reset?z={1}", HttpHelper.GetWebsiteUrl(), HttpUtility.UrlEncode(security));

            var content = UserContext.Config.ResetPasswordMessage;

            // Stays true until a template supplies the body; while true the plain fallback body
            // below is used.
            var contentNotEmpty = true;

            var subject = UserContext.Config.ResetPasswordSubject;

            var emailBody = string.Empty;

            List<AlertTemplate> templates = GeminiApp.Container.Resolve<IAlertTemplates>().FindWhere(t => t.AlertType == AlertTemplateType.ResetPassword).ToList();

            // The permission context is switched to the recipient so the project list reflects
            // what they can view, then reset straight after.
            UserContext.PermissionsManager.SetUserContext(dto);

            List<ProjectDto> projects = new ProjectManager(this).GetActive().Where(p => UserContext.PermissionsManager.CanViewProject(p.Entity)).ToList();

            UserContext.PermissionsManager.ResetUserContext();

            if (templates != null)
            {
                AlertsTemplateHelper ath = new AlertsTemplateHelper(templates, HttpHelper.GetWebsiteUrl(), null);

                AlertTypePasswordResetModel model = new AlertTypePasswordResetModel();

                model.ResetUrl = resetPasswordUrl;
                model.TheRecipient = dto;
                model.GeminiUrl = HttpHelper.GetWebsiteUrl();

                AlertTemplate template = null;

                LanguageDto userLanguage = new LanguageManager(this).Get(dto.Entity.Language);

                foreach (ProjectDto project in projects)
                {
                    // Stops at the first template that has associated projects; without a break,
                    // template holds the last project's result, which may be null.
                    template = ath.FindTemplateForProject(AlertTemplateType.ResetPassword, project.Entity.Id, userLanguage.Entity.Id);

                    if (template != null && template.GetAssociatedProjects().Count > 0)
                    {
                        break;
                    }
                }

                // A template is only used when it has content; its subject replaces the configured
                // one only when non-blank.
                if (template != null && !string.IsNullOrWhiteSpace(template.Content))
                {
                    emailBody = ath.GenerateHtml(template, model, false);
                    contentNotEmpty = false;

                    if (!string.IsNullOrWhiteSpace(template.Options.Subject))
                    {
                        subject = template.Options.Subject;
                    }
                }
            }

            if (contentNotEmpty)
            {
                StringBuilder sbBody = new StringBuilder();

                // Without a configured subject a fixed one is used.
                if (string.IsNullOrEmpty(subject))
                {
                    subject = "Gemini Reset password";
                }

                sbBody.Append(string.IsNullOrEmpty(content) ? "Please click the link below to change your password." : content);

                sbBody.Append("<br/><br/>");
                sbBody.Append(resetPasswordUrl);

                emailBody = sbBody.ToString();
            }

            LogManager log = new LogManager(this);
            log.LogInformation("Password Reset", "Password reset requested for " + email + " - " + user.Fullname);

            string err;
            // Any error text from the send is discarded; only the success flag is returned.
            return EmailHelper.Send(UserContext.Config, subject, emailBody, email, user.Fullname, true, out err, null);
        }

        /// <summary>
        /// Lists the interaction groups reachable from all of a user's groups as list items,
        /// reading the user from the data context rather than the cache. Ids are deduplicated and
        /// ids with no matching cached group are skipped.
        /// </summary>
        public List<ListItem> GetInteractionGroups(int userId)
        {
            var dto = Convert(GeminiContext.Users.Get(userId));

            List<int> membership = new List<int>();

            foreach (var pgm in dto.ProjectGroups)
            {
                membership.AddRange(pgm.InteractionGroups);
            }

            List<ListItem> items = new List<ListItem>(membership.Count);

            var projectGroups = Cache.ProjectGroups.GetAll();

            foreach (int g in membership.Distinct())
            {
                ListItem item = new ListItem
                {
                    ItemId = g.ToString(),
                    IsHeaderOnly = false,
                    IsOptionGroup = false,
                    IsSelected = false
                };

                var projectGroup = projectGroups.Find(f => f.Id == g);

                if (projectGroup != null)
                {
                    // Label and text both carry the group name.
                    item.ItemLabel = item.ItemText = projectGroups.Find(pg => pg.Id == g).Name;
                    items.Add(item);
                }
            }

            return items;
        }

        /// <summary>
        /// Single-project form of the list overload below.
        /// </summary>
        public List<IssueResourceDto> GetProjectResources(int projectId, bool addNone = false)
        {
            return GetProjectResources(new List<int> { projectId }, addNone);
        }

        /// <summary>
        /// Turns the culture's short date pattern into another notation with case-sensitive
        /// replacements; e.g. "dd/MM/yyyy" becomes "d/MM/Y", since uppercase MM is left alone.
        /// </summary>
        public string GetDateFormat(UserDto user)
        {
            return user.CultureInfo.DateTimeFormat.ShortDatePattern.Replace("dd", "d").Replace("mm", "m").Replace("yyyy", "Y").Replace("yy", "Y");
        }

        /// <summary>
        /// Parses the text with the user's culture, so day and month order follow that culture;
        /// text that doesn't parse gives null.
        /// </summary>
        public DateTime? GetDate(UserDto user, string date)
        {
            DateTime parsedDate;

            if (DateTime.TryParse(date, user.CultureInfo, DateTimeStyles.None, out parsedDate))
            {
                return parsedDate;
            }

            return null;
        }

        /// <summary>
        /// A lighter conversion used for resource lists: name, admin flag and language defaults
        /// only, without the group and organization work of ConvertInternal.
        /// </summary>
        public UserDto ConvertResource(User entity)
        {
            if (entity == null)
                return null;

            UserDto userDto = SetDefaultLanguageAndCulture(new UserDto(entity));

            userDto.Fullname = NameFormatter.Fullname(entity);
            userDto.IsGlobalAdmin = entity.GetProjectGroups().Find(g => g.ProjectGroupId == Constants.GlobalGroupAdministrators) != null;

            return userDto;
        }

        /// <summary>
        /// Lists the users who can be assigned work in the given projects: active cached users with
        /// membership, global or for one of these projects, in any group given the resource role by
        /// the projects' permission sets. Each user appears once, the list is sorted, and users
        /// with negative ids are removed.
        /// </summary>
        public List<IssueResourceDto> GetProjectResources(List<int> projectIds, bool addNone = false)
        {
            List<ProjectDto> projects = new ProjectManager(this).Get(projectIds);

            List<PermissionSetDto> permissions = new PermissionSetManager(this)
                .GetAll().FindAll(m => projects.Find(p => p.Entity.PermissionId == m.Entity.Id) != null);

            Dictionary<int, IssueResourceDto> usersDictionary = new Dictionary<int, IssueResourceDto>();

            // Needs a cache: the candidate users come from the cached user list.
            var users = Cache.Users.GetAll();

            if (permissions.Count == 0)
            {
                //There are no permissions sets configured for project .. add the default set
                permissions = new List<PermissionSetDto>();
                permissions.Add(UserContext.PermissionsManager.GetDefault());
            }

            foreach (PermissionSetDto permissionSet in permissions)
            {
                var roles = permissionSet.Entity.GetRoles().FindAll(r => r.Role == GroupMembershipRoles.ResourceMemebership);

                foreach (var role in roles)
                {
                    var permissionUsers = users.FindAll(u => u.Active && u.ProjectGroups.Where(p => p.ProjectGroupId == role.MemberId && (!p.ProjectId.HasValue || projectIds.Contains(p.ProjectId.Value))).Any());

                    // A user matching several roles would make Dictionary.Add throw on the
                    // duplicate key, so users already collected are dropped first.
                    permissionUsers.RemoveAll(r => usersDictionary.ContainsKey(r.Id));
                    permissionUsers.ForEach(r => usersDictionary.Add(r.Id, new IssueResourceDto(ConvertResource(r))));
                }
            }

            List<IssueResourceDto> listofAllResources = usersDictionary.Values.ToList();

            listofAllResources.Sort();

            if (addNone)
            {
                // The "None" entry keeps the Id its new User starts with; ToListItem turns an Id
                // of 0 into an empty ItemId.
                UserDto none = new UserDto(new User { Firstname = GetResource(ResourceKeys.None) });

                none.Fullname = none.Entity.Firstname;

                listofAllResources.Insert(0, new IssueResourceDto(none));
            }

            // Removes the internal users with negative ids, such as -1 and -2 handled in
            // ConvertInternal.
            listofAllResources.RemoveAll(r => r.Entity.Id < 0);

            return listofAllResources;
        }

        /// <summary>
        /// One list item per resource; id 0 maps to an empty ItemId, and an item is selected when
        /// its id is in selected.
        /// </summary>
        public List<ListItem> ToListItem(List<IssueResourceDto> list, List<int> selected)
        {
            List<ListItem> data = new List<ListItem>(list.Count);

            list.ForEach(r =>
            {
                data.Add(new ListItem
                {
                    ItemId = r.Entity.Id == 0 ? string.Empty : r.Entity.Id.ToString(),
                    ItemText = r.User.Fullname,
                    ItemLabel = r.User.Fullname,
                    IsSelected = selected.Contains(r.Entity.Id)
                });
            });

            return data;
        }

        /// <summary>
        /// Same mapping as above, for plain user view objects.
        /// </summary>
        public List<ListItem> ToListItem(List<UserDto> list, List<int> selected)
        {
            List<ListItem> data = new List<ListItem>(list.Count);

            list.ForEach(r =>
            {
                data.Add(new ListItem
                {
                    ItemId = r.Entity.Id == 0 ? string.Empty : r.Entity.Id.ToString(),
                    ItemText = r.Fullname,
                    ItemLabel = r.Fullname,
                    IsSelected = selected.Contains(r.Entity.Id)
                });
            });

            return data;
        }

        /// <summary>
        /// Loads the stored entity from the data context, replaces its Settings JSON and saves
        /// through Update, which also updates the cached copy's settings.
        /// </summary>
        public void UpdateSettings(int userId, UserSettings settings)
        {
            string serialized = settings.ToJson();

            User user = GeminiContext.Users.Get(userId);
            user.Settings = serialized;
            Update(user);
        }

        /// <summary>
        /// Records the issue in the current user's recent actions; e.g. project code "ABC", issue
        /// 42 titled "Crash" is labelled "ABC-42 Crash".
        /// </summary>
        public void AddIssueAction(IssueDto dto)
        {
            UserSettings.Action action = new UserSettings.Action
            {
                EntityId = dto.Id,
                Label = string.Format("{0}-{1} {2}", dto.ProjectCode, dto.Id, dto.Title),
                Url = NavigationHelper.GetIssuePageUrl(
                                  dto.Project.Id,
                                  dto.EscapedProjectCode,
                                  dto.Id,
                                  UserContext.Card.Id,
                                  string.Empty,
                                  dto.AsOf
                )
            };

            AddAction(UserContext.User.Entity.Id, action);
        }

        /// <summary>
        /// Keeps a most-recent-first list of up to 20 actions per user; an action with the same
        /// EntityId is moved to the front rather than duplicated, e.g. a 21st new action pushes the
        /// oldest out.
        /// </summary>
        public void AddAction(int userId, UserSettings.Action action)
        {
            var user = Get(userId);

            // Add to user recent actions
            var userSettings = user.GetSettings();

            // Remove the old one, we won't dupe the data
            var existingAction = userSettings.Actions.FirstOrDefault(a => a.EntityId == action.EntityId);

            if (existingAction != null)
            {
                userSettings.Actions.Remove(existingAction);
            }

            userSettings.Actions.Insert(0, action);
            userSettings.Actions = userSettings.Actions.Take(20).ToList();

            // The persisted value comes from UpdateSettings, which reloads the entity and writes
            // the same settings object.
            user.Entity.Settings = userSettings.ToJson();

            UpdateSettings(user.Entity.Id, userSettings);
        }

        /// <summary>
        /// Adds pins at the top of the list while keeping their given order. Reverse changes the
        /// caller's list.
        /// </summary>
        public void AddPins(int userId, List<UserSettings.Action> actions)
        {
            var user = Get(userId);

            var settings = user.GetSettings();

            // Reverse the order so we can add the items to the top of the recent list
            actions.Reverse();

            // E.g. [A, B, C] reversed is [C, B, A]; inserting each at index 0 leaves A, B, C at
            // the top.
            actions.ForEach(a =>
            {
                settings.Pinned.Insert(0, a);
            });

            user.Entity.Settings = settings.ToJson();

            // When editing one's own pins, the current context user is updated so this request
            // sees them.
            if (userId == UserContext.User.Entity.Id)
            {
                UserContext.User.Entity.Settings = user.Entity.Settings;
            }

            UpdateSettings(user.Entity.Id, settings);
        }

        /// <summary>
        /// Removes every pin whose EntityId is in the given list.
        /// </summary>
        public void RemovePins(int userId, List<int> entityId)
        {
            var user = Get(userId);

            var settings = user.GetSettings();

            entityId.ForEach(e =>
            {
                settings.Pinned.RemoveAll(p => p.EntityId == e);
            });

            user.Entity.Settings = settings.ToJson();

            if (userId == UserContext.User.Entity.Id)
            {
                UserContext.User.Entity.Settings = user.Entity.Settings;
            }

            UpdateSettings(user.Entity.Id, settings);
        }

        /// <summary>
        /// A user is deletable only when they reported no issues, wrote no comments and logged no
        /// time; watches and group memberships don't count.
        /// </summary>
        public bool CanDelete(int userId)
        {
            UserStats stats = new UserStats(userId, GeminiContext, this);

            return (stats.Reported + stats.Commented + stats.Time) == 0;
        }

        /// <summary>
        /// Gets the total number of active and non-deleted users in the system
        /// </summary>
        public int GetActiveUserCount(bool includeHelpdesk = true)
        {
            var activeUsers = MyBusiness.GetActive();

            if (includeHelpdesk)
            {
                // E.g. 10 active users give 9, the one subtracted being user -2.
                return activeUsers.Count - 1;
            }

            // With helpdesk excluded, e.g. 10 active users of whom 3 are in the helpdesk group
            // give 6.
            activeUsers.RemoveAll(u => u.GetProjectGroups().Find(g => g.ProjectGroupId == UserContext.Config.HelpDeskModeGroup) != null);

            return activeUsers.Count - 1; // don't count -2
        }

        /// <summary>
        /// Gets all the active and non-deleted users in the system
        /// </summary>
        public List<UserDto> GetActiveUsers(bool useCache = false, int maxResult = 0)
        {
            // The cache path filters on Active only.
            var users = useCache ? Cache.Users.FindAll(u => u.Active) : MyBusiness.GetActive();

            if (maxResult > 0 && users.Count > maxResult)
            {
                // only take the max set to avoid spamming the UI
                users.Sort((x, y) => x.Fullname.CompareTo(y.Fullname));
                // The cut happens before user -2 is removed below, so the result can hold one
                // fewer than maxResult.
                users = users.Take(maxResult).ToList();
            }

            List<UserDto> dtos = Convert(users);

            dtos.RemoveAll(u => u.Entity.Id == -2);

            dtos.Sort((x, y) => x.Fullname.CompareTo(y.Fullname));

            return dtos;
        }

        /// <summary>
        /// Returns a deferred query over cached users whose full name contains the term, ignoring
        /// case, excluding user -2; it runs each time it is enumerated.
        /// </summary>
        public IEnumerable<User> GetUsers(string term)
        {
            var usersQ = from u in Cache.Users.GetAll()
                         where u.Fullname.Contains(term, StringComparison.OrdinalIgnoreCase) && u.Id != -2
                         select u;

            return usersQ;
        }

        /// <summary>
        /// Find if this user is within the help desk user group
        /// </summary>
        public bool IsHelpdeskUser(UserDto user)
        {
            // A helpdesk group of 0 means none is set, so nobody counts as a helpdesk user.
            return UserContext.Config.HelpDeskModeGroup != 0 && user.ProjectGroups.Find(p => p.Id == UserContext.Config.HelpDeskModeGroup) != null;
        }

        /// <summary>
        /// Verify the password edit form input
        /// </summary>

        public UserDto CheckUpdatePassword(string currentPassword, string newPassword, string confirmNewPassword, UserDto user, out string errorMessage, bool checkCurrentPassword = true)
        {
            errorMessage = string.Empty;

            // && binds tighter than ||, so this reads (checkCurrentPassword && currentPassword
            // empty) || new empty || confirm empty.
            if (checkCurrentPassword && currentPassword.IsEmpty() || newPassword.IsEmpty() || confirmNewPassword.IsEmpty())
            {
                errorMessage = "Missing password information";
            }
            else
            {
                if (newPassword.HasValue() && confirmNewPassword.HasValue())
                {
                    if (newPassword.Equals(confirmNewPassword))
                    {
                        // With checkCurrentPassword false, the current password isn't required.
                        if (!checkCurrentPassword || BytesHelper.BytesAreSame(user.Entity.Password, BytesHelper.GetHashedBytes(currentPassword)))
                        {
                            if (!GeminiApp.Config.EnforcePasswordPolicy || (GeminiApp.Config.EnforcePasswordPolicy && IsPasswordFormatValid(newPassword)))
                            {
                                PreviousPasswords prevPasswords = user.Entity.GetPreviousPasswords();

                                // The history stores hashes as JSON strings, so the new hash is
                                // serialized the same way for the comparison.
                                string pwdNew = BytesHelper.GetHashedBytes(newPassword).ToJson();
                                bool newAndOldMatch = (BytesHelper.BytesAreSame(user.Entity.Password, BytesHelper.GetHashedBytes(newPassword)) || (GeminiApp.Config.PreventPasswordReuse && prevPasswords.Passwords.Contains(pwdNew)));

                                if (newAndOldMatch)
                                {
                                    errorMessage = "Password must be new and not previously used";
                                }

                                if (!GeminiApp.Config.PreventPasswordReuse || (GeminiApp.Config.PreventPasswordReuse && !prevPasswords.Passwords.Contains(pwdNew)))
                                {
                                    user.Entity.Password = BytesHelper.GetHashedBytes(newPassword);

                                    var settings = user.GetSettings();
                                    settings.PasswordChangedOn = DateTime.Today;
                                    user.Entity.Settings = settings.ToJson();
                                }

                                // The history grows by the new hash only when reuse prevention is
                                // on.
                                if(GeminiApp.Config.PreventPasswordReuse && !prevPasswords.Passwords.Contains(pwdNew))
                                {
                                    prevPasswords.Passwords.Add(pwdNew);
                                    user.Entity.PreviousPasswords = prevPasswords.ToJson();
                                }
                            }
                            else
                            {
                                // On a policy failure the error is the HTML list of rules the new
                                // password fails.
                                errorMessage = GetGeminiPasswordPolicy(newPassword);
                            }
                        }
                        else
                        {
                            errorMessage = "Current Password is incorrect";
                        }
                    }
                    else
                    {
                        errorMessage = "Password doesn't match";
                    }
                }
            }

            return user;
        }

        /// <summary>
        /// Checks a one-time code against the user's MFA secret with the Google.Authenticator
        /// library; spaces are removed first, so "123 456" is tested as "123456".
        /// </summary>
        public bool CheckOnetimePasswordCode(string MFASecret, string oneTimePassCode, out string errorMessage)
        {
            errorMessage = string.Empty;

            var tfa = new TwoFactorAuthenticator();

            var isMatch = tfa.ValidateTwoFactorPIN(MFASecret, oneTimePassCode.Replace(" ", ""), false);

            if (!isMatch)
            {
                errorMessage = "Two Factor Authentication Failed - Please Retry";
                return false;
            }

            return true;
        }

        public User GetOpenIdUser(string openId)
        {
            return MyBusiness.GetOpenIdUser(openId);
        }

        /// <summary>
        /// Moves data from one user onto another: the data layer merges notifications,
        /// organizations and workspaces, then this method moves card subscriptions and report
        /// recipients, copies missing group memberships and can disable the merged user.
        /// </summary>
        public void Merge(int id, int mergedUserId, bool mergeGroups, bool mergeOrganizations, bool mergeWorkspaces, bool mergeNotifications, bool mergeReports, bool disableMergedUser)
        {
            //Orgs and workspaces
            GeminiContext.Users.Merge(id, mergedUserId, mergeNotifications, mergeOrganizations, mergeWorkspaces, disableMergedUser);
            Cache.NavigationCards.Invalidate();

            NavigationCardsManager cardsManager = new NavigationCardsManager(this);
            List<NavigationCard> cards = cardsManager.GetAll();

            if (mergeNotifications)
            {
                foreach (NavigationCard card in cards.FindAll(w => w.CardData.Subscription.Users.Contains(mergedUserId)))
                {
                    card.CardData.Subscription.Users.Remove(mergedUserId);
                    // The target id is added only if not present, so a card listing both users
                    // ends up with the target once.
                    if (!card.CardData.Subscription.Users.Contains(id))
                    {
                        card.CardData.Subscription.Users.Add(id);
                    }
                    cardsManager.Update(card, false, false);
                }
            }

            if (mergeReports)
            {
                foreach (NavigationCard card in cards.FindAll(w => w.CardData.Reports.EmailUsers.Contains(mergedUserId)))
                {
                    card.CardData.Reports.EmailUsers.Remove(mergedUserId);
                    if (!card.CardData.Reports.EmailUsers.Contains(id))
                    {
                        card.CardData.Reports.EmailUsers.Add(id);
                    }
                    cardsManager.Update(card, false, false);
                }
            }

            if (mergeGroups)
            {
                ProjectGroupManager groupManager = new ProjectGroupManager(this);
                UserDto mergedDto = Get(mergedUserId);
                UserDto destDto = Get(id);

                foreach (ProjectGroup group in mergedDto.ProjectGroups)
                {
                    List<ProjectGroupMembership> members = group.Members.FindAll(m => m.UserId == mergedUserId);

                    foreach (ProjectGroupMembership member in members)
                    {
                        bool memberExists = false;
                        // E.g. merged user in group 5 for project 7: if the target is already in
                        // group 5 for project 7 nothing is added; if only for project 8, a project
                        // 7 membership is created.
                        List<ProjectGroup> destGroups = destDto.ProjectGroups.FindAll(p => p.Id == member.ProjectGroupId);

                        foreach (ProjectGroup destGroup in destGroups)
                        {
                            List<ProjectGroupMembership> destMembers = destGroup.Members.FindAll(e => e.UserId == id);

                            foreach (ProjectGroupMembership dest in destMembers)
                            {
                                // Null project ids match each other, so a global membership is
                                // only matched by a global one.
                                if (dest.ProjectId == member.ProjectId)
                                {
                                    memberExists = true;
                                    break;
                                }
                            }

                            //Break out early
                            if (memberExists)
                            break;
                        }

                        if (!memberExists)
                        {
                            groupManager.CreateMembership(new ProjectGroupMembership() { ProjectId = member.ProjectId, ProjectGroupId = member.ProjectGroupId, UserId = id });
                        }
                    }
                }
            }

            if (disableMergedUser)
            {
                // The merged user is reloaded after the earlier steps and saved through Update, so
                // its sensitive fields are refilled.
                UserDto dtoMerged = Get(mergedUserId);
                dtoMerged.Entity.Active = false;
                Update(dtoMerged.Entity);
                Cache.Users.Invalidate();
            }

            // Cards were changed after the first invalidation, so they are invalidated again.
            if (mergeNotifications || mergeReports)
            {
                Cache.NavigationCards.Invalidate();
            }
        }

        /// <summary>
        /// Removes a deleted entity from every user's recent actions and pins. Changed users are
        /// saved without the cache, then the user cache is invalidated once and the other web nodes
        /// are told.
        /// </summary>
        public void RemovePinsAndRecentFromDeleted(int entityId)
        {
            var users = GetAll();

            if (users != null)
            {
                var refresh = false;

                // Users with ids of 0 or below are skipped.
                users.Where(u => u.Entity.Id > 0).Each(u =>
                {
                    if (!string.IsNullOrEmpty(u.Entity.Settings))
                    {
                        var userSettings = u.Entity.Settings.FromJson<UserSettings>();

                        if (userSettings != null)
                        {
                            // Missing lists are replaced with empty ones so RemoveAll can run.
                            userSettings.Actions = userSettings.Actions ?? new List<UserSettings.Action>();
                            userSettings.Pinned = userSettings.Pinned ?? new List<UserSettings.Action>();

                            var recentFound = userSettings.Actions.RemoveAll(a => a.EntityId == entityId);
                            var pinsFound = userSettings.Pinned.RemoveAll(a => a.EntityId == entityId);

                            // Update it on the user, but skip the cache since we're in a batch process
                            if (recentFound > 0 || pinsFound > 0)
                            {
                                u.Entity.Settings = userSettings.ToJson();
                                refresh = true;
                                UpdateWithoutCache(u.Entity);
                            }
                        }
                    }
                });

                if (refresh)
                {
                    Cache.Users.Invalidate();

                    // Posts a "cache" entry carrying the users cache key to every other web node,
                    // tagged with this node's GUID.
                    GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData
                    {
                        NodeGuid = GeminiApp.GUID,
                        Key = "cache",
                        Value = Cache.Users.CacheKey
                    });
                }
            }
        }

        /// <summary>
        /// Fills an empty Language or Culture on the entity itself with "en-US"; null users or
        /// entities pass through.
        /// </summary>
        private UserDto SetDefaultLanguageAndCulture(UserDto user)
        {
            if (user == null || user.Entity == null)
            {
                return user;
            }

            if (user.Entity.Language.IsEmpty())
            {
                user.Entity.Language = "en-US";
            }

            if (user.Entity.Culture.IsEmpty())
            {
                user.Entity.Culture = "en-US";
            }

            return user;
        }

        /// <summary>
        /// Counts a user's activity; CanDelete reads Reported, Commented and Time.
        /// </summary>
        public class UserStats
        {
            public UserStats(int userId, IGeminiContext context, BaseManager baseManager)
            {
                IssueManager manager = new IssueManager(baseManager);
                var reportedList = manager.Convert(context.Issues.FindWhere(i => i.ReportedBy == userId));
                Reported = reportedList.Count;
                Commented = context.IssueComments.FindWhere(c => c.UserId == userId).Count;

                // Time entries are counted on the issues the user reported; only when none are
                // found there are all time entries by the user counted instead.
                int times = reportedList.SelectMany(i => i.TimeEntries.Where(te => te.Entity.UserId == userId)).Count();
                Time = times == 0 ? context.Issues.FindTimeWhere(t => t.UserId == userId).Count() : times;

                int watchers = reportedList.SelectMany(i => i.Watchers.Where(w => w.Entity.UserId == userId)).Count();
                // Watches follow the same rule: watchers on reported issues, falling back to all
                // of the user's watch rows when that gives 0.
                Watches = watchers == 0 ? context.IssueWatchers.FindWhere(c => c.UserId == userId).Count() : watchers;

                // Counts every project group with at least one membership row for the user.
                ProjectGroups = context.ProjectGroups.GetAll().Count(g => g.Members.Any(m => m.UserId == userId));
            }

            public int Reported { get; set; }
            public int Commented { get; set; }
            public int Time { get; set; }
            public int Watches { get; set; }
            public int GlobalGroups { get; set; }
            public int ProjectGroups { get; set; }
        }
    }
}
