/*
 * Declares an empty class with no members.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using System.Web.Security;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public class UserHelper
    {
    }
}
