using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Business
{
    /// <summary>
    /// Installed project templates.
    /// </summary>
    public interface IProjectTemplates : IBusiness<InstalledProjectTemplate, UserContext>
    {
    }
}
