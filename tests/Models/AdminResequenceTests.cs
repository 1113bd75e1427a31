/*
 * Calls the builders' Resequence with a fake posted form and a three-item priority list, then
 * reads the order back by Sequence. PostedRequest and PostedContext only carry the form into a
 * BaseController's ControllerContext, which is where Resequence reads it. The save callback
 * records each item it receives, so the tests can check which items were saved and with which
 * numbers.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Models.Admin;
using Xunit;

namespace Gemini.Tests.Models
{
    /// <summary>
    /// The admin lists reorder (priorities, severities, statuses, ...) through the builders' shared
    /// Resequence, which reads the moved id and its new place from the posted form.
    /// </summary>
    public class AdminResequenceTests
    {
        /// <summary>
        /// Returns the given form. Any other member falls to HttpRequestBase, whose members throw
        /// NotImplementedException.
        /// </summary>
        private class PostedRequest : HttpRequestBase
        {
            private readonly NameValueCollection _form;

            public PostedRequest(NameValueCollection form) { _form = form; }

            public override NameValueCollection Form { get { return _form; } }
        }

        private class PostedContext : HttpContextBase
        {
            private readonly HttpRequestBase _request;

            public PostedContext(HttpRequestBase request) { _request = request; }

            public override HttpRequestBase Request { get { return _request; } }
        }

        /// <summary>
        /// Priorities 1, 2 and 3 start with Sequence 10, 20 and 30. Only id and newIndex vary
        /// between tests, while afterid and oldIndex are fixed. The returned ids are ordered by the
        /// Sequence values that Resequence leaves on the items still in the list.
        /// </summary>
        private static List<int> Resequence(string id, string newIndex, List<IssuePriority> saved)
        {
            var controller = new BaseController();
            var form = new NameValueCollection { { "id", id }, { "afterid", "0" }, { "newIndex", newIndex }, { "oldIndex", "2" } };
            controller.ControllerContext = new ControllerContext(new PostedContext(new PostedRequest(form)), new RouteData(), controller);

            var list = Enumerable.Range(1, 3).Select(i => new IssuePriority { Id = i, Sequence = 10 * i }).ToList();
            new TemplatesPriorityModelBuilder { Controller = controller }
                .Resequence<IssuePriority, IssuePriority>(list, p => { saved.Add(p); return p; }, (p, sequence) => p.Sequence = sequence);

            return list.OrderBy(p => p.Sequence).Select(p => p.Id).ToList();
        }

        [Fact]
        public void Moving_the_last_priority_first_numbers_all_from_one_and_saves_each()
        {
            var saved = new List<IssuePriority>();

            // Moving id 3 to place 0 gives the order 3, 1, 2. All three items are saved in that
            // order, renumbered 1, 2 and 3 in place of the steps of 10.
            Assert.Equal(new List<int> { 3, 1, 2 }, Resequence("3", "0", saved));
            Assert.Equal(new List<int> { 1, 2, 3 }, saved.Select(p => p.Sequence).ToList());
        }

        [Fact]
        public void A_negative_place_leaves_the_moved_one_out_of_the_numbering_and_the_saves()
        {
            var saved = new List<IssuePriority>();

            // With newIndex -1 the result holds only ids 1 and 2. The moved item is taken out of
            // the list and not put back, and only the other two items are saved.
            Assert.Equal(new List<int> { 1, 2 }, Resequence("3", "-1", saved));
            Assert.Equal(new List<int> { 1, 2 }, saved.Select(p => p.Id).ToList());
        }
    }
}
