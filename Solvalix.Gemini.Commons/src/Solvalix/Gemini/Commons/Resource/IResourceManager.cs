/*
 * Declares lookup of localized strings by key, in the current culture or an explicit language
 * code, with settable culture names and language-file path.
 */
namespace SolvaLix.Gemini.Commons.Resource
{
    public interface IResourceManager
    {
        string CurrentCultureName { get; set; }
        string DefaultCultureName { get; set; }
        string LanguageFilePath { get; set; }
        string Colon { get; set; }

        string GetString(string strKey);
        string GetString(string strKey, string languageCode);
        string GetResourceFile(string languageCode);
    }
}
