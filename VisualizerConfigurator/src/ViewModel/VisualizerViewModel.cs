/*
 * Wraps a loaded VisualizerConfiguration for data binding. The constructor finds the
 * ScreenCapture, Video, Web, Videowall and Inputs sections once and exposes them as properties.
 * Adding or deleting an input goes through the Inputs section and raises PropertyChanged for
 * Inputs, so bound lists read the sorted sequence again. CurrentInput is stored on the Inputs
 * section, which DeleteCurrentInput acts on, so the view sets it when the selection changes,
 * before any delete.
 */
using System.ComponentModel;
using System.Linq;

using TorviVan.ConfigComponents.Visualizer;

namespace VisualizerConfigurator.ViewModel
{
    public class VisualizerViewModel : INotifyPropertyChanged
    {
        private VisualizerConfiguration _configuration;
        private ScreenCapture _screenCapture;
        private Video _video;
        private Videowall _videowall;
        private Inputs _inputs;
        private Web _web;

        public VisualizerViewModel(VisualizerConfiguration configuration)
        {
            _configuration = configuration;

            // First throws when no ScreenCapture child exists, so a configuration without one
            // fails during construction.
            _screenCapture = (ScreenCapture)_configuration.Children.First(c => c is ScreenCapture);

            var plugins = _configuration.Children.First(c => c is Plugins);
            if (plugins != null)
            {
                // Video may be null when the plugin section lacks it; its getter then returns null.
                // Without a Web section an unattached Web still cleans the cache.
                _video = (Video) plugins.Children.FirstOrDefault(c => c is Video);
                _web = (Web) plugins.Children.FirstOrDefault(c => c is Web) ?? new Web();
                _videowall = (Videowall) plugins.Children.FirstOrDefault(c => c is Videowall);
                // Inputs are looked up under the Videowall section, not directly under Plugins.
                _inputs = (Inputs) _videowall.Children.FirstOrDefault(c => c is Inputs);
            }
        }

        public VisualizerConfiguration Configuration
        {
            get { return _configuration; }
        }

        public ScreenCapture ScreenCapture
        {
            get { return _screenCapture; }
        }

        public Video Video
        {
            get { return _video; }
        }

        public Videowall Videowall
        {
            get { return _videowall; }
        }

        public System.Collections.Generic.IEnumerable<Input> Inputs
        {
            // This is evaluated on every read and orders the Input children by id, so ids 3, 1, 2
            // are listed as 1, 2, 3.
            get { return _inputs.Children.OfType<Input>().OrderBy(input => input.id); }
        }

        public Web Web
        {
            get { return _web; }
        }

        public void AddInput()
        {
            _inputs.AddInput();
            OnPropertyChanged("Inputs");
        }

        public void DeleteCurrentInput()
        {
            _inputs.DeleteCurrentInput();
            OnPropertyChanged("Inputs");
        }

        public Input CurrentInput
        {
            get { return _inputs.CurrentInput; }
            // This passes straight through to the Inputs section and raises no change
            // notification.
            set { _inputs.CurrentInput = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
