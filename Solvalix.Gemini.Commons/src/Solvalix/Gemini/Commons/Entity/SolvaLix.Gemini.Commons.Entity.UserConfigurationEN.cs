/*
 * Carries a default language code and a URL as two strings, both null until set.
 */
using System.Xml.Serialization;
using System.Web.Script.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
    public class UserConfigurationEN
	{
        public string DefaultLanguageCode { get; set; }
        public string GeminiUrl { get; set; }
	}
}
