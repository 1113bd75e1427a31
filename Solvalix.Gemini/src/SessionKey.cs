/*
 * Twelve keys as enum members, numbered from 0 for ItemsFilter up to 11 for ADFSLogoutEvent;
 * reordering the members changes those numbers.
 */
using System.Web;

namespace Solvalix.Gemini
{
    public enum SessionKey
    {
        ItemsFilter,
        ConfigureTab,
        ConfigureSubTab,
        ConfigureTemplate,
        FirstLogin,
        ImportColumns,
        DisplayColumns,
        LastAppNavCard,
        LoginAttempts,
        ErrorCode,
        SkipADFSAuth,
        ADFSLogoutEvent
    }
}
