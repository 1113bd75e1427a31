using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ionic.Zip;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Gemini;
using Solvalix.Gemini.Commons.Entity.ProjectTemplates;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Infrastructure;
using Unity;
using Xunit;

namespace Gemini.Tests.Web
{
    /// <summary>
    /// Start-up provisioning on gemini_test: a process template package, exported as the Templates tab exports one
    /// (ProjectTemplateExporter.SaveTemplate, here under a key of its own as the tab's duplicate does) and put in the
    /// templates folder, is installed by ProjectTemplateImporter.LoadTemplates as Application_Start calls it.
    /// </summary>
    public class TemplateStartupTests : IDisposable
    {
        // The folders as the importer names them under the application's base directory, and files in them as the
        // templates tab's duplicate writes its package (Path.Combine); the site runs with MONO_IOMAP, which reads the
        // backslashes as separators, the tests take the names as they are.
        private static readonly string Templates = AppDomain.CurrentDomain.BaseDirectory + "app_data\\templates\\";
        private static readonly string Images = AppDomain.CurrentDomain.BaseDirectory + "\\assets\\images\\meta\\";

        public TemplateStartupTests()
        {
            GeminiApp.RefreshConfig(Site.Container.Resolve<IConfiguration>().Get());
        }

        public void Dispose()
        {
            new SessionManager().CloseSession();
        }

        [Fact]
        public void An_exported_template_package_in_the_templates_folder_is_installed_at_start()
        {
            var key = "start" + new Random().Next(1000, 9999);
            var context = GeminiApp.GeminiContext();
            var basic = context.ProjectTemplates.Get(1);

            Directory.CreateDirectory(Templates);
            new ProjectTemplateExporter(context).SaveTemplate(basic.Id, key, "Start " + key).Save(Path.Combine(Templates, key + ".zip"));
            try
            {
                Assert.Null(context.ProjectTemplates.GetAll().Find(t => t.TemplateKey == key));

                // Application_Start: new ProjectTemplateImporter(GeminiContext()).LoadTemplates().
                new ProjectTemplateImporter(GeminiApp.GeminiContext()).LoadTemplates();
                new SessionManager().CloseSession();

                var installed = GeminiApp.GeminiContext().ProjectTemplates.GetAll().Find(t => t.TemplateKey == key);
                Assert.NotNull(installed);
                Assert.Equal("Start " + key, installed.Name);
                Assert.True(File.Exists(Path.Combine(Templates, key, "template.manifest")));
                var meta = GeminiApp.GeminiContext().Meta;
                Assert.Equal(meta.TypeGet().FindAll(t => t.TemplateId == basic.Id).ConvertAll(t => t.Label), meta.TypeGet().FindAll(t => t.TemplateId == installed.Id).ConvertAll(t => t.Label));
                Assert.Equal(meta.StatusGet().FindAll(s => s.TemplateId == basic.Id).Count, meta.StatusGet().FindAll(s => s.TemplateId == installed.Id).Count);

                // A package whose folder is there already is not loaded again.
                new ProjectTemplateImporter(GeminiApp.GeminiContext()).LoadTemplates();
                new SessionManager().CloseSession();
                Assert.Single(GeminiApp.GeminiContext().ProjectTemplates.GetAll().FindAll(t => t.TemplateKey == key));
            }
            finally
            {
                var installed = GeminiApp.GeminiContext().ProjectTemplates.GetAll().Find(t => t.TemplateKey == key);
                if (installed != null) GeminiApp.GeminiContext().ProjectTemplates.Delete(installed.Id);
                File.Delete(Path.Combine(Templates, key + ".zip"));
                if (Directory.Exists(Path.Combine(Templates, key))) Directory.Delete(Path.Combine(Templates, key), true);
                if (Directory.Exists(Path.Combine(Images, key))) Directory.Delete(Path.Combine(Images, key), true);
            }
        }

        [Fact]
        public void A_package_loaded_again_over_its_installed_template_keeps_the_new_colour_of_a_type_sharing_a_screen()
        {
            var key = "again" + new Random().Next(1000, 9999);
            var context = GeminiApp.GeminiContext();
            var template = new ProjectTemplateExporter(context).GetTemplate(context.ProjectTemplates.Get(1).Id).ToJson().FromJson<Template>();
            template.TemplateKey = key;
            template.Name = "Again " + key;

            // A second process that uses the first one's screen.
            var shared = template.Process[0].ToJson().FromJson<Process>();
            shared.Label = "Shared";
            shared.Color = "#aaaaaa";
            shared.TheScreen.UseFromProcessRef = template.Process[0].Label;
            template.Process.Add(shared);

            Directory.CreateDirectory(Templates);
            try
            {
                Package(template);
                new ProjectTemplateImporter(GeminiApp.GeminiContext()).LoadTemplates();
                new SessionManager().CloseSession();

                // The same key again with the shared type in a new colour: an update of the installed template.
                Directory.Delete(Path.Combine(Templates, key), true);
                shared.Color = "#123456";
                Package(template);
                new ProjectTemplateImporter(GeminiApp.GeminiContext()).LoadTemplates();
                new SessionManager().CloseSession();

                var installed = GeminiApp.GeminiContext().ProjectTemplates.GetAll().Find(t => t.TemplateKey == key);
                var types = GeminiApp.GeminiContext().Meta.TypeGet().FindAll(t => t.TemplateId == installed.Id);
                var type = types.Find(t => t.Label == "Shared");
                Assert.Equal("#123456", type.Color);
                Assert.Equal(types.Find(t => t.Label == template.Process[0].Label).Id, type.Screen.ReferenceId);
            }
            finally
            {
                var installed = GeminiApp.GeminiContext().ProjectTemplates.GetAll().Find(t => t.TemplateKey == key);
                if (installed != null) GeminiApp.GeminiContext().ProjectTemplates.Delete(installed.Id);
                File.Delete(Path.Combine(Templates, key + ".zip"));
                if (Directory.Exists(Path.Combine(Templates, key))) Directory.Delete(Path.Combine(Templates, key), true);
                if (Directory.Exists(Path.Combine(Images, key))) Directory.Delete(Path.Combine(Images, key), true);
            }
        }

        /// <summary>The template's package (its manifest only) in the templates folder, as the exporter writes one.</summary>
        private static void Package(Template template)
        {
            using (var zip = new ZipFile())
            {
                zip.AddEntry("template.manifest", template.ToJson(), Encoding.UTF8);
                zip.Save(Path.Combine(Templates, template.TemplateKey + ".zip"));
            }
        }
    }
}
