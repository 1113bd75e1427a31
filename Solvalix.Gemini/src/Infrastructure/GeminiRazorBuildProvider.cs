using Solvalix.Gemini.Infrastructure.Apps;
using System.Web.Razor;
using System.Web.WebPages.Razor;
using System.Web.Compilation;

namespace Solvalix.Gemini.Infrastructure
{
    /// <summary>
    /// Custom razor build provider to handle dynamic app deployment. Load all the apps dll into memory when launching the site
    /// </summary>
    public class GeminiRazorBuildProvider : RazorBuildProvider
    {
        public override void GenerateCode(AssemblyBuilder assemblyBuilder)
        {
            // Wire in apps compiled
            if (GeminiApp.AppsInit)
            {
                var assemblies = AppManager.Instance.GetViewAssemblies();

                foreach (var assembly in assemblies)
                {
                    assemblyBuilder.AddAssemblyReference(assembly);
                }
            }

            base.GenerateCode(assemblyBuilder);
        }
    }
}
