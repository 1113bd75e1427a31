using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Business
{
    /// <summary>
    /// Alert (notification) templates.
    /// </summary>
    public interface IAlertTemplates : IBusiness<AlertTemplate, UserContext>
    {
    }
}
