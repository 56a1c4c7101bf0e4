/*
 * A view model that only passes its model through to ViewModelBase.
 */
using TorviVan.ConfigComponents;

namespace ServerGUI.ViewModel
{
    public class MainMenuViewModel : ViewModelBase
    {
        public MainMenuViewModel(ModelBase model)
            : base(model)
        {
        }
    }
}
