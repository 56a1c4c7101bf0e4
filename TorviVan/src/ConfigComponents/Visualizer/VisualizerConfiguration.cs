/*
 * Models the visualizer configuration element. The string ids and the server address are validated
 * as they are set, the boolean options are parsed on load, and every setter writes its value into
 * a same-named child element and raises PropertyChanged. Validity is kept as per-field flags that
 * the setters refresh, and both IsValid and the IDataErrorInfo indexer read those flags instead of
 * re-running checks. Plugins and ScreenCapture elements become child models: loading wraps the
 * existing ones, while the parameterless constructor builds one of each.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using TorviVan.Validation;

namespace TorviVan.ConfigComponents.Visualizer
{
    /// <summary>
    /// Represents configration file "VisualizerConfiguration.xml"
    /// </summary>
    public class VisualizerConfiguration : ModelBase, INotifyPropertyChanged, IDataErrorInfo
    {
        #region Fields

        /// <summary>
        /// The validity flags are assigned only inside the matching setters, so each one reflects
        /// the last value assigned through its property.
        /// </summary>
        private bool _roomIDValid;

        private string _roomID;

        private bool _displayIDValid;

        private string _displayID;
        
        private bool _cloneIDValid;

        private string _cloneID;
        
        private bool _cloneMode;

        private bool _showMouse;

        private bool _hideTaskbar;

        private bool _showBackgroundForm;

        private bool _serverValid;

        private string _server;

        private bool _drawingEnable;

        #endregion

        public override bool IsValid
        {
            // Combines the RoomID, DisplayID and Server flags, while the CloneID flag is read only
            // by the indexer.
            get { return _roomIDValid && _displayIDValid && _serverValid; }
        }

        #region Properties

        /// <summary>
        /// Room identifier
        /// </summary>
        public string RoomID
        {
            get { return _roomID; }
            set
            {
                // Validity is decided but not enforced, so an invalid id is still stored and
                // written to the XML, and only the flag records the failure.
                _roomIDValid = ValidationMethods.RoomIDValidation(value);
                _roomID = value;
                // Updates RoomID when it is present and otherwise appends it, so a node lacking
                // the element gains it after its existing children.
                if (_node.Element("RoomID") != null)
                    _node.Element("RoomID").Value = value;
                else
                    _node.Add(new XElement("RoomID", value));
                OnPropertyChanged("RoomID");
            }
        }

        /// <summary>
        /// Display identifier
        /// </summary>
        public string DisplayID
        {
            get { return _displayID; }
            set
            {
                // DisplayID and CloneID use the positive-number check, which is the rule behind
                // the indexer's positive number messages.
                _displayIDValid = ValidationMethods.PositiveNumberValidation(value);
                _displayID = value;
                if (_node.Element("DisplayID") != null)
                    _node.Element("DisplayID").Value = value;
                else
                    _node.Add(new XElement("DisplayID", value));
                OnPropertyChanged("DisplayID");
            }
        }

        /// <summary>
        /// Clone identifier
        /// </summary>
        public string CloneID
        {
            get { return _cloneID; }
            set
            {
                _cloneIDValid = ValidationMethods.PositiveNumberValidation(value);
                _cloneID = value;
                if (_node.Element("CloneID") != null)
                    _node.Element("CloneID").Value = value;
                else
                    _node.Add(new XElement("CloneID", value));
                OnPropertyChanged("CloneID");
            }
        }

        /// <summary>
        /// Clone Image Mode
        /// </summary>
        public bool CloneMode
        {
            get { return _cloneMode; }
            set
            {
                _cloneMode = value;
                // An existing element gets the lowercase text of the bool, and a new element gets
                // the bool as content, which LINQ to XML also writes as true or false.
                if (_node.Element("CloneMode") != null)
                    _node.Element("CloneMode").Value = value.ToString().ToLower();
                else
                    _node.Add(new XElement("CloneMode", value));           
                OnPropertyChanged("CloneMode");
            }
        }

        /// <summary>
        /// Show Mouse
        /// </summary>
        public bool ShowMouse
        {
            get { return _showMouse; }
            set
            {
                _showMouse = value;
                if (_node.Element("ShowMouse") != null)
                    _node.Element("ShowMouse").Value = value.ToString().ToLower();
                else
                    _node.Add(new XElement("ShowMouse", value));
                OnPropertyChanged("ShowMouse");
            }
        }

        /// <summary>
        /// Hide Taskbar
        /// </summary>
        public bool HideTaskbar
        {
            get { return _hideTaskbar; }
            set
            {
                _hideTaskbar = value;
                if (_node.Element("HideTaskbar") != null)
                    _node.Element("HideTaskbar").Value = value.ToString().ToLower();
                else
                    _node.Add(new XElement("HideTaskbar", value));
                OnPropertyChanged("HideTaskbar");
            }
        }

        /// <summary>
        /// Show Background Form
        /// </summary>
        public bool ShowBackgroundForm
        {
            get { return _showBackgroundForm; }
            set
            {
                _showBackgroundForm = value;
                if (_node.Element("ShowBackgroundForm") != null)
                    _node.Element("ShowBackgroundForm").Value = value.ToString().ToLower();
                else
                    _node.Add(new XElement("ShowBackgroundForm", value));
                OnPropertyChanged("ShowBackgroundForm");
            }
        }

        /// <summary>
        /// Server
        /// </summary>
        public string Server
        {
            get { return _server; }
            set
            {
                _serverValid = ValidationMethods.ServerValidation(value);
                _server = value;
                if (_node.Element("Server") != null)
                    _node.Element("Server").Value = value;
                else
                    _node.Add(new XElement("Server", value));
                OnPropertyChanged("Server");
            }
        }

        /// <summary>
        /// Drawing enable
        /// </summary>
        public bool DrawingEnable
        {
            get { return _drawingEnable; }
            set
            {
                _drawingEnable = value;
                if (_node.Element("DrawingEnable") != null)
                    _node.Element("DrawingEnable").Value = value.ToString().ToLower();
                else
                    _node.Add(new XElement("DrawingEnable", value));
                OnPropertyChanged("DrawingEnable");
            }
        }

        #endregion

        #region Constructors
        public VisualizerConfiguration(XElement node)
            :base(null)
        {
            _node = node;

            // Loading assigns through the setters, so the validity flags are computed, each value
            // is written back unchanged, and PropertyChanged fires once per property. Every
            // element read here must exist, and the boolean ones must read true or false in any
            // case, or construction throws.
            RoomID = _node.Element("RoomID").Value;
            DisplayID = _node.Element("DisplayID").Value;
            CloneID = _node.Element("CloneID").Value;
            CloneMode = bool.Parse(_node.Element("CloneMode").Value);
            ShowMouse = bool.Parse(_node.Element("ShowMouse").Value);
            HideTaskbar = bool.Parse(_node.Element("HideTaskbar").Value);
            ShowBackgroundForm = bool.Parse(_node.Element("ShowBackgroundForm").Value);
            Server = _node.Element("Server").Value;
            DrawingEnable = bool.Parse(_node.Element("DrawingEnable").Value);

            // Every Plugins and ScreenCapture child element is wrapped, so zero, one or several of
            // each are accepted. Their elements already belong to this node and are not added
            // again.
            var plugins = new ObservableCollection<Plugins>(_node.Elements("Plugins").Select(t => new Plugins(t)));
            var captures = new ObservableCollection<ScreenCapture>(_node.Elements("ScreenCapture").Select(t => new ScreenCapture(t)));
            Add(plugins);
            Add(captures);
        }

        /// <summary>
        /// Creates new VisualizerConfiguration
        /// </summary>
        public VisualizerConfiguration()
            : base(null)
        {
            // Starting from an empty Configuration element makes each setter below append its
            // child, so these defaults fix both the values and the element order.
            _node = new XElement("Configuration");

            RoomID = "Room";
            DisplayID = "10";
            CloneID = "1";
            CloneMode = false;
            ShowMouse = true;
            HideTaskbar = false;
            ShowBackgroundForm = true;
            Server = "http://192.168.1.1:8080/torralix/";
            DrawingEnable = true;

            // The new Plugins and ScreenCapture each have their Node appended to this element and
            // are then added as children, keeping the XML and the child models in step.
            var plugins = new Plugins();
            _node.Add(plugins.Node);
            Add(plugins);

            var capture = new ScreenCapture();
            _node.Add(capture.Node);
            Add(capture);
        }

        #endregion

        #region INotifyPropertyChanged Members

        void OnPropertyChanged(string propertyName)
        {
            // The local copy guards against the last handler unsubscribing between the null check
            // and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region IDataErrorInfo Members

        public string Error { get; private set; }

        /// <summary>
        /// Compares the column against each checked name in turn. A checked column gets its message
        /// or null from its stored flag, and any other column, such as CloneMode, gets null,
        /// meaning no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;
                if (columnName == "RoomID")
                    result = _roomIDValid ? null : "This field must not be empty";
                if (columnName == "DisplayID")
                    result = _displayIDValid ? null : "Enter a positive number, e.g. 100";
                if (columnName == "Server")
                    result = _serverValid ? null : "Enter valid value, e.g. \"http:\\\\valid-url.com\\\"";
                if (columnName == "CloneID")
                    result = _cloneIDValid ? null : "Enter a positive number, e.g. 100";
                return result;
            }
        }

        #endregion

      
    }
}
