using System.Collections.Generic;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Dto.System;
using Solvalix.Gemini.Commons.Entity.System;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Caching;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class TranslationManager
    {
        private static readonly object _sync = new object();

        readonly GeminiContext _geminiContext;
        readonly IGeminiContext _context;

        static TranslationManager _translationManager;
        readonly Dictionary<int, Dictionary<string, TranslationContent>> _store = new Dictionary<int, Dictionary<string, TranslationContent>>();
        readonly Dictionary<string, int> _languageStore = new Dictionary<string, int>();

        private TranslationManager(GeminiContext geminiContext)
        {
            _geminiContext = geminiContext;

            var list = _geminiContext.Languages.GetAll();

            list.ForEach(l =>
                             {
                                 // Keys are lower-cased "language-culture", e.g. "en-US" is stored
                                 // as "en-us"; Add throws if two rows reduce to the same key.
                                 _languageStore.Add(l.LanguageCode.ToLower() + "-" + l.CultureCode.ToLower(), l.Id);
                             });

            // An empty table is only logged, so every later GetContent call returns its default
            // value.
            if (_languageStore.Count == 0) {
                GeminiApp.LogManager().LogInformation("Language Translation","There are no languages registered in the database.");
            }
        }

        /// <summary>
        /// Get the translation manager singleton
        /// </summary>
        /// <value>The instance.</value>
        public static TranslationManager Instance
        {
            get {
                // Double-checked lock: the quick check skips locking once the instance exists, and
                // the check inside the lock stops two threads from each building one.
                if (_translationManager != null)
                    return _translationManager;

                lock (_sync) {
                    if (_translationManager == null)
                        _translationManager = new TranslationManager(GeminiApp.GeminiContext());
                }

                return _translationManager;
            }
        }

        private void LoadLanguage(int languageId)
        {
            // The caller holds the lock, and the store is checked again inside it, so each
            // language is loaded once even when several requests miss together.
            if (!_store.ContainsKey(languageId))
            {
                lock (_sync)
                {
                    if (!_store.ContainsKey(languageId))
                    {
                        // we need to load the language
                        var records = _geminiContext.TranslationContents.FindWhere(l => l.LanguageId == languageId);

                        var languageTranslation = new Dictionary<string, TranslationContent>(records.Count);

                        records.ForEach(tc =>
                        {
                            // Add throws on a duplicate key within a language, and the whole
                            // language then fails to load.
                            languageTranslation.Add(tc.Key, tc);
                        });

                        // The dictionary is added only after it is fully filled, so a reader never
                        // sees a language half loaded.
                        _store.Add(languageId, languageTranslation);
                    }
                }
            }
        } 

        /// <summary>
        /// Invalidates the translations for the language so that we can reload
        /// the language for future use.
        /// </summary>
        /// <param name="language">The language.</param>
        public void Invalidate(LanguageDto language)
        {
            Invalidate(language.Entity.Id);
        }

        /// <summary>
        /// Invalidates the translations for the language so that we can reload
        /// the language for future use.
        /// </summary>
        /// <param name="languageId">The language.</param>
        public void Invalidate(int languageId)
        {
            // Removes under the lock; the next GetContent call for this language reloads it from
            // the database.
            lock (_sync) {
                if (_store.ContainsKey(languageId)) {
                    _store.Remove(languageId);
                }
            }
        }

        /// <summary>
        /// Get a specific translation for the required language
        /// </summary>
        /// <param name="key">The translation key</param>
        /// <param name="defaultValue">The default value</param>
        /// <param name="language">The language to retrieve</param>
        /// <returns>The translated text otherwise the default value.</returns>
        public string GetContent(string key, string defaultValue = null, string language = null)
        {
            // Default to US English if not found
            if (language.IsEmpty())
                language = "en-US";

            // Lookup is case-insensitive because the stored keys are lower-cased; an unknown code
            // is logged and the caller's default is returned.
            if (!_languageStore.ContainsKey(language.ToLower())) {
                GeminiApp.LogException(new System.Exception("Unknown language '" + language + "' was requested, using default language value"),notifyAdmin: false);
                return defaultValue;
            }

            var languageId = _languageStore[language.ToLower()];

            Dictionary<string, TranslationContent> languageTranslation;
            lock (_sync) {
                if (!_store.ContainsKey(languageId)) {
                    LoadLanguage(languageId);
                }

                languageTranslation = _store[languageId];
            }

            // A key missing from a loaded language also gives the default, which may be null.
            if (!languageTranslation.ContainsKey(key))
                return defaultValue;

            return languageTranslation[key].Content;
        }
    }
}
