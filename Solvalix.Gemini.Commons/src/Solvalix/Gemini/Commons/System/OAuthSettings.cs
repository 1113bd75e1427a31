/*
 * Defines combinable template area flags and an interface for OAuth client settings, including
 * scopes, tenant and a byte-array token store.
 */
using System;

namespace Solvalix.Gemini.Commons.System
{
    [Flags]
    public enum ETemplateAssociatedAreas
    {
        /// <summary>
        /// Zero, so HasFlag(All) is true for every value, and OR-ing All with other areas adds
        /// nothing.
        /// </summary>
        All = 0,
        Description = 1,
        Comment = 2,
        Breeze = 4,
        Idea = 8,
        Issue = 16
    }

    public interface IOAuthSettings
    {
        string ClientId { get; set; }
        string ClientSecret { get; set; }
        string DiscoveryUrl { get; set; }
        string OAuthProvider { get; set; }
        string Password { get; set; }
        string Scopes { get; set; }
        string TenantId { get; set; }
        byte[] TokenStore { get; set; }
    }
}
