using System;
using System.Collections.Generic;
using System.IO;
using Solvalix.Foundation.Data;
using Solvalix.Gemini;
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
    }
}
