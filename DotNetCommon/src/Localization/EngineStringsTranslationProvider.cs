using JalraLia.NET.Common.Localization;
using EngineLib;

namespace DotNetCommon.Localization
{
    /// <summary>
    /// Gives the texts of the engine's language manager to the translation manager.
    /// </summary>
    public class EngineStringsTranslationProvider : ITranslationProvider
    {
        private readonly ILanguageManager _languageManager;

        public EngineStringsTranslationProvider(ILanguageManager languageManager)
        {
            _languageManager = languageManager;
        }

        public string Translate(int id)
        {
            return _languageManager.GetString(id);
        }
    }
}
