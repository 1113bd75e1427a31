/*
 * Holds what an inline edit render needs: a view name, its model, extra string pairs, and whether
 * permission was denied.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Models;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class InlineEditRender
    {
        public InlineEditRender()
        {
            
            // Extra starts as an empty list, so callers can add pairs without a null check.
            Extra = new List<Pair<string, string>>();
            
        }        
        public string View { get; set; }
        public BaseModel Model { get; set; }
        public List<Pair<string, string>> Extra { get; set; }

        public bool PermissionDenied { get; set; }
    }
}
