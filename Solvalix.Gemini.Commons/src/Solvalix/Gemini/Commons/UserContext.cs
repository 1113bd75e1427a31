/*
 * Bundles the state used while serving one user: the user, current project, item and navigation
 * card, the configuration, permissions, resource lookup and base URLs. The constructor fills each
 * object member with an empty instance. Copy makes a new context that shares those objects and
 * optionally swaps the user. GetResource and ContainerUrl choose between the project and the card
 * to build their results.
 */
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Commons.Entity.Security;

namespace Solvalix.Gemini.Commons
{
    public class UserContext
    {
        public UserDto User { get; set; }

        public ProjectDto Project { get; set; }

        public IssueDto Issue { get; set; }

        public IResourceManager ResourceManager { get; set; }

        public GeminiConfiguration Config { get; set; }

        public string Url { get; set; }

        public string AssetsUrl { get; set; }

        public PermissionsManager PermissionsManager { get; set; }

        public bool IsAuthenticated { get; set; }

        public bool IsInConfiguration { get; set; }

        public NavigationCard Card { get; set; }

        public UserContext()
        {
            User = new UserDto();

            Project = new ProjectDto();

            Issue = new IssueDto();

            Card = new NavigationCard();

            Config = new GeminiConfiguration();

            // The permissions manager is built from the fresh empty user with empty lists and a
            // zero value. IsInConfiguration is still false at this point, because no property
            // initializer sets it before this line.
            PermissionsManager = new PermissionsManager(User, new global::System.Collections.Generic.List<IssueTypeDto>(),
                new global::System.Collections.Generic.List<PermissionSetDto>(),
                new global::System.Collections.Generic.List<Organization>(), 0, IsInConfiguration, false);

            Url = string.Empty;

            IsAuthenticated = false;
        }

        /// <summary>
        /// The copy is shallow: Project, Issue, Card, Config and ResourceManager are shared with
        /// this context. IsInConfiguration and AssetsUrl are not carried over and keep their
        /// defaults. The user argument goes to PermissionsManager.Copy as given, even when it is
        /// null.
        /// </summary>
        public UserContext Copy(UserDto user = null)
        {
            return new UserContext
            {
                User = user == null ? User : user,
                Project = this.Project,
                Issue = this.Issue,
                Card = this.Card,
                Config = this.Config,
                PermissionsManager = PermissionsManager.Copy(user),
                Url = Url,
                IsAuthenticated = IsAuthenticated,
                ResourceManager = ResourceManager
            };
        }

        /// <summary>
        /// Uses the project's template key when the project is an existing one, otherwise the
        /// card's taxonomy, and in both cases the user's language. ResourceManager is not assigned
        /// by the constructor, so it must be set before this is called.
        /// </summary>
        public string GetResource(string key, Resourcing options = Resourcing.None)
        {
            if(Project != null && Project.Entity.IsExisting)
                return ResourceManager.GetResource(Project.Template.TemplateKey,User.Entity.Language, key, options);

            return ResourceManager.GetResource(Card.CardData.Taxonomy, User.Entity.Language, key, options);
        }

        /// <summary>
        /// Indludes hostname
        /// </summary>
        public string ContainerUrl
        {
            // No separator is added after Url, so Url must already end with one. With Card.Id
            // non-zero and Card.UrlId "abc", the result is Url + "workspace/abc/". With Card.Id 0
            // and project Id 7, it is Url + "project/7/".
            get
            {
                if (Card.Id != 0)
                    return Url + "workspace/" + Card.UrlId + '/';

                return Url + "project/" + Project.Entity.Id + '/';
            }
        }
    }
}
