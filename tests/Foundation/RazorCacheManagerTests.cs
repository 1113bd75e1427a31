/*
 * Renders Razor templates with a plain model through the shared RazorCacheManager instance. Each
 * template is cached under its key.
 */
using Solvalix.Foundation.Web.Mvc.Razor;
using Xunit;

namespace Gemini.Tests.Foundation
{
    public class MailModel
    {
        public string Title { get; set; }

        public string LinkViewItem { get; set; }
    }

    public class RazorCacheManagerTests
    {
        [Fact]
        public void Mail_template_renders_model_values_raw()
        {
            var model = new MailModel { Title = "Bug & fix", LinkViewItem = "<a href='http://x/1'>View</a>" };

            // The final true renders raw, as for mail, so the ampersand and the anchor markup pass
            // through unencoded.
            var mail = RazorCacheManager.Instance.Generate(null, "Test.Created", "New @(Model.Title): @(Model.LinkViewItem)", model, null, true);

            Assert.Equal("New Bug & fix: <a href='http://x/1'>View</a>", mail);
        }

        [Fact]
        public void Web_output_is_encoded_and_a_changed_text_is_compiled_again()
        {
            var model = new MailModel { Title = "<b>x</b>" };

            // Without that flag the output is HTML-encoded.
            Assert.Equal("&lt;b&gt;x&lt;/b&gt;", RazorCacheManager.Instance.Generate(null, "Test.Web", "@Model.Title", model));
            // Same key with a different template: the new text is rendered rather than the one
            // compiled first, and Html.Raw skips encoding.
            Assert.Equal("[<b>x</b>]", RazorCacheManager.Instance.Generate(null, "Test.Web", "@model Gemini.Tests.Foundation.MailModel\n[@Html.Raw(Model.Title)]", model));
        }
    }
}
