/*
 * Holds the logo choice for admin screens: none, the product's own logo, or a custom one, as one
 * enum value.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Managers;
using Unity;

#pragma warning disable 1591

namespace Solvalix.Gemini.Models.Admin
{
    public class LogoModel
    {
        public enum LogoType
        {
            None,
            Gemini,
            Custom
        }

        public LogoType Type { get; set; }
    }
}
