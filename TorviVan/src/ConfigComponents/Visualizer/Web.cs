/*
 * Represents the Web section of the configuration, wrapping a given element or creating an empty
 * Web element, and forwards cache checks and cleaning to WebCacheCleaner.
 */
using System.ComponentModel;
using System.Xml.Linq;
using TorviVan.Tools;

namespace TorviVan.ConfigComponents.Visualizer
{
    public class Web : ModelBase, INotifyPropertyChanged
    {
        public Web(XElement node) : base(null)
        {
            _node = node;
        }

        public Web() : base(null)
        {
            _node = new XElement("Web");
        }

        /// <summary>
        /// Both cache methods call static WebCacheCleaner methods and use no instance state.
        /// </summary>
        public bool CanCleanCache()
        {
            return WebCacheCleaner.CanCleanCache();
        }
        public void CleanCache()
        {
            WebCacheCleaner.CleanCache();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
