/*
 * Business contract for components that adds a per-project read, GetForProject, to the generic
 * IBusiness operations.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Business
{
   /// <summary>
   /// IComponents Business Layer Definition
   /// </summary>
    public interface IComponents : IBusiness<Component, UserContext>
    {
        List<Component> GetForProject(int projectId);
    }
}
