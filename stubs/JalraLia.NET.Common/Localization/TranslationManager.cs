// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): holds the program's translation provider and tells listeners when it changes.
using System;

namespace JalraLia.NET.Common.Localization
{
    // Source of the texts; a program installs one through TranslationManager.InitLocalization.
    public interface ITranslationProvider
    {
        string Translate(int id);
    }

    public class TranslationManager
    {
        private static readonly TranslationManager instance = new TranslationManager();
        private ITranslationProvider _provider;

        public static TranslationManager Instance
        {
            get { return instance; }
        }

        public event EventHandler LanguageChanged;

        public static void InitLocalization(ITranslationProvider provider)
        {
            instance._provider = provider;
            instance.LanguageChanged?.Invoke(instance, EventArgs.Empty);
        }

        public string Translate(int id)
        {
            return _provider != null ? _provider.Translate(id) : "#" + id;
        }
    }
}
