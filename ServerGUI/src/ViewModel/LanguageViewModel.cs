/*
 * A view model that only exposes the LanguageInfo it was built with, read-only from outside.
 */
using TorviVan.Language;

namespace ServerGUI.ViewModel
{
    public class LanguageViewModel : ViewModelBase
    {
        public LanguageInfo LanguageInfo { get; private set; }

        public LanguageViewModel(LanguageInfo languageInfo)
        {
            LanguageInfo = languageInfo;
        }
    }
}
