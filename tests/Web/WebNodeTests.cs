using System;
using Solvalix.Foundation.Data;
using Solvalix.Gemini;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Data.Users;
using Solvalix.Gemini.Extensibility.Events;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Managers;
using Unity;
using Xunit;

namespace Gemini.Tests.Web
{
    /// <summary>
    /// Badges and cache sync between web nodes on gemini_test: an item event (ExtensibilityPoints.OnIssueUpdated, the
    /// handler of AfterIssueDtoUpdatedEvent) queues CheckBadges for this node, another node queues a cache row for it
    /// (IWebNodes.AddDataOnAllNodesButMe), and one pass of WebNodeWorker, run as TimerJobManager runs it every 5 s,
    /// marks the workspace badge, clears the named cache and tells the other node that the workspaces changed.
    /// </summary>
    public class WebNodeTests : ManagerTests
    {
        [Fact]
        public void An_item_event_marks_the_workspace_badge_and_a_cache_row_from_another_node_clears_that_cache()
        {
            // Application_Start gives each node a new id; BaseController registers it on the first request.
            var node = Guid.NewGuid().ToString();
            var other = Guid.NewGuid().ToString();
            typeof(GeminiApp).GetProperty("GUID").SetValue(null, node);
            var nodes = GeminiApp.Container.Resolve<IWebNodes>();
            nodes.Create(node);
            nodes.Create(other);

            var admin = new UserRepository().Get(1);
            var system = new UserRepository().Get(-2);
            var issues = Manager<IssueManager>(admin);
            var code = "WN" + new Random().Next(1000, 9999);
            var project = Manager<ProjectManager>(admin).Create(new Project { Code = code, Name = "Nodes " + code, TemplateId = 1, LeadId = 1 });
            var byOther = issues.Create(new Issue { ProjectId = project.Entity.Id, Title = "Changed by someone else" }, false);
            var byOwner = issues.Create(new Issue { ProjectId = project.Entity.Id, Title = "Changed by the owner" }, false);
            // The administrator's workspace of the project, badges on (the default).
            var workspace = Manager<NavigationCardsManager>(admin).Create(new NavigationCard { UserId = admin.Id, Title = "Workspace " + code, CardType = ProjectTemplatePageType.List, Filter = new IssuesFilter { Projects = project.Entity.Id.ToString() } });
            try
            {
                // The item events, as the dispatcher raises them after an update (e-mail alerts are off on gemini_test).
                ExtensibilityPoints.OnIssueUpdated(new IssueDtoEventArgs(null, system, byOther) { Previous = byOther });
                ExtensibilityPoints.OnIssueUpdated(new IssueDtoEventArgs(null, admin, byOwner) { Previous = byOwner });

                // The other node renamed the project and says so; this node still holds the old name.
                var cache = GeminiApp.Cache();
                Assert.Equal("Nodes " + code, cache.Projects.Get(project.Entity.Id).Name);
                new SessionManager().GetSession().CreateSQLQuery("update gemini_projects set projectname = :name where projectid = :id")
                    .SetString("name", "Renamed " + code).SetInt32("id", project.Entity.Id).ExecuteUpdate();
                nodes.AddDataOnAllNodesButMe(new WebNodeData { NodeGuid = other, Key = "cache", Value = cache.Projects.CacheKey });
                Assert.Equal(3, nodes.GetWebNodeData(node).Count);

                Assert.True(new WebNodeWorker().Run(Manager<IssueManager>(system)));
                new SessionManager().CloseSession();

                var badges = _context.NavigationCards.Get(workspace.Id).CardData.Badges;
                Assert.Contains(byOther.Entity.Id, badges);
                Assert.DoesNotContain(byOwner.Entity.Id, badges);
                Assert.Equal("Renamed " + code, GeminiApp.Cache().Projects.Get(project.Entity.Id).Name);
                Assert.Empty(nodes.GetWebNodeData(node));
                Assert.Contains(nodes.GetWebNodeData(other), d => d.Key == "cache" && d.Value == cache.NavigationCards.CacheKey);
            }
            finally
            {
                var left = nodes.GetWebNodeData(other);
                left.AddRange(nodes.GetWebNodeData(node));
                if (left.Count > 0) nodes.DeleteWebNodeData(left.ConvertAll(d => d.Id));
                nodes.Delete(node);
                nodes.Delete(other);
                _context.NavigationCards.Delete(workspace.Id);
                Manager<ProjectManager>(admin).Delete(project.Entity.Id);
            }
        }
    }
}
