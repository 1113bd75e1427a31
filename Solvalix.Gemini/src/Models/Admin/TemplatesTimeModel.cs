/*
 * Lists a template's time types for the admin time page.
 */
namespace Solvalix.Gemini.Models.Admin
{
    using Commons.Meta;
    using System.Collections.Generic;

    public class TemplatesTimeModel : TemplatesBaseModel
    {
        public List<TimeType> Types { get; set; }
    }
}
