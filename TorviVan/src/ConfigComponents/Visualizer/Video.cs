/*
 * Models the Video element with three boolean options. Each option is held in a field, written
 * into a matching child element when set, and announced through PropertyChanged. Loading parses
 * all three child elements as booleans, while the parameterless constructor builds a fresh element
 * and fills it through the setters.
 */
using System.ComponentModel;
using System.Xml.Linq;

namespace TorviVan.ConfigComponents.Visualizer
{
    /// <summary>
    /// Video settings in VisualizerConfiguration.xml
    /// </summary>
    public class Video : ModelBase, INotifyPropertyChanged
    {
        #region Fields

        bool _keepVLCSettings;

        bool _gdiMode;

        bool _overlay;

        #endregion

        #region Properties

        /// <summary>
        /// Use only VLC settings.
        /// </summary>
        public bool KeepVLCSettings
        {
            get { return _keepVLCSettings; }
            set
            {
                _keepVLCSettings = value;
                // Updates the child element when it exists and creates it otherwise, as the other
                // two setters do. Both paths leave lowercase true or false, since LINQ to XML
                // writes bool content that way.
                if (_node.Element("KeepVLCSettings") != null)
                    _node.Element("KeepVLCSettings").Value = value.ToString().ToLower();
                else
                    _node.Add(new XElement("KeepVLCSettings", value));
                OnPropertyChanged("KeepVLCSettings");
            }
        }

        /// <summary>
        /// Use GDI Video Mode. Disabling HPI for video.
        /// </summary>
        public bool GDIMode
        {
            get { return _gdiMode; }
            set
            {
                _gdiMode = value;
                if (_node.Element("GDIMode") != null)
                    _node.Element("GDIMode").Value = value.ToString().ToLower();
                else
                    _node.Add(new XElement("GDIMode", value));
                OnPropertyChanged("GDIMode");
            }
        }

        /// <summary>
        /// Use Overlay Video Mode
        /// </summary>
        public bool Overlay
        {
            get { return _overlay; }
            set
            {
                _overlay = value;
                if (_node.Element("Overlay") != null) 
                    _node.Element("Overlay").Value = value.ToString().ToLower();
                else 
                    _node.Add(new XElement("Overlay", value));
                OnPropertyChanged("Overlay");
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Video Settings
        /// </summary>
        public Video(XElement node)
            :base(null)
        {
            _node = node;
            // Fields are set directly here, so loading neither rewrites the XML nor raises
            // PropertyChanged. A missing element throws on Value, and any text other than true or
            // false, in any letter case, makes bool.Parse throw FormatException.
            _keepVLCSettings = bool.Parse(_node.Element("KeepVLCSettings").Value);
            _overlay = bool.Parse(_node.Element("Overlay").Value);
            _gdiMode = bool.Parse(_node.Element("GDIMode").Value);
        }

        /// <summary>
        /// Creates new Video
        /// </summary>
        public Video()
            :base(null)
        {
            // The new element has no children, so each setter below takes its create path, adding
            // KeepVLCSettings, GDIMode and Overlay in that order.
            _node = new XElement("Video");
            KeepVLCSettings = false;
            GDIMode = false;
            Overlay = true;
        }

        #endregion

        #region INotifyPropertyChanged Members

        void OnPropertyChanged(string propertyName)
        {
            // Copying the event to a local means that a handler removed after the null check
            // cannot leave the call with null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
