using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Meta;

namespace Solvalix.Gemini.Contracts.Business
{
    /// <summary>
    /// Screens (field layouts) of the item types.
    /// </summary>
    public interface IScreens : IBusiness<Screen, UserContext>
    {
    }
}
