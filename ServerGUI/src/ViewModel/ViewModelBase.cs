using System.ComponentModel;
using TorviVan.ConfigComponents;

namespace ServerGUI.ViewModel
{
    /// <summary>
    /// Base of the view models: holds the config node the view edits and raises PropertyChanged.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public ModelBase Model { get; private set; }

        public ViewModelBase()
        {
        }

        public ViewModelBase(ModelBase model)
        {
            Model = model;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
