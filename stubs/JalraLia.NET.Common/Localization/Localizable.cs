// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): a bindable translated text that follows language changes.
using System;
using System.ComponentModel;
using System.Windows;

namespace JalraLia.NET.Common.Localization
{
    public class Localizable : INotifyPropertyChanged
    {
        private int _translationId;
        private string _formatString;
        private bool _isUpperCase;

        public event PropertyChangedEventHandler PropertyChanged;

        public Localizable()
        {
            WeakEventManager<TranslationManager, EventArgs>.AddHandler(TranslationManager.Instance, "LanguageChanged", OnLanguageChanged);
        }

        public Localizable(int translationId) : this()
        {
            _translationId = translationId;
        }

        public int TranslationId
        {
            get { return _translationId; }
            set { _translationId = value; OnValueChanged(); }
        }

        // Argument put into the text's {0}.
        public string FormatString
        {
            get { return _formatString; }
            set { _formatString = value; OnValueChanged(); }
        }

        public bool IsUpperCase
        {
            get { return _isUpperCase; }
            set { _isUpperCase = value; OnValueChanged(); }
        }

        public string Value
        {
            get
            {
                string text = DTLocalization.GetString(_translationId);
                if (_formatString != null)
                    text = string.Format(text, _formatString);
                return _isUpperCase ? text.ToUpper() : text;
            }
        }

        public string Text
        {
            get { return Value; }
        }

        public override string ToString()
        {
            return Value;
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            OnValueChanged();
        }

        private void OnValueChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Text"));
        }
    }
}
