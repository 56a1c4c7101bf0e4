/*
 * Builds the language view by wrapping the given language info in a view model, which becomes the
 * data context once loaded.
 */
using ServerGUI.ViewModel;
using TorviVan.Language;

namespace ServerGUI.View
{

    public partial class Language
    {

        public Language(LanguageInfo languageInfo)
        {
            InitializeComponent();
            var viewModel = new LanguageViewModel(languageInfo);
            Loaded += (s, e) => { DataContext = viewModel; };
        }

    }
}
