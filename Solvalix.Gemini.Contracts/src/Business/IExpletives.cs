using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Business
{
   /// <summary>
   /// IExpletives Business Layer Definition
   /// </summary>
    public interface IExpletives
    {
        /// <summary>
        /// Get expletives from the blacklist
        /// </summary>
        /// <returns>A list of expletives</returns>
        List<string> Get();
    }
}
