/*
 * Edits a screen-capture settings block held as an XML element, keeping each setting's value, its
 * validity flag and the matching child element in step. Each setter checks the new value, stores
 * it, writes it into _node (adding the child if it is absent), and then raises PropertyChanged.
 * The IDataErrorInfo indexer turns a false flag into a tooltip, and IsValid combines the flags.
 * The node constructor loads existing children through the same setters, while the parameterless
 * one builds a fresh element with defaults.
 */
using System.ComponentModel;
using System.Xml.Linq;
using TorviVan.Validation;

namespace TorviVan.ConfigComponents.Visualizer
{
    /// <summary>
    /// Logic for editing Screen Capture model.
    /// </summary>
    public class ScreenCapture : ModelBase, INotifyPropertyChanged, IDataErrorInfo
    {
        private bool _widthValid;
        private string _width;
        private bool _heightValid;
        private string _height;
        private bool _aspect;
        private bool _qualityValid;
        private string _quality;
        private bool _fpsTimeoutValid;
        private string _fpsTimeout;

        /// <summary>
        /// True only when all four checked text fields passed; Aspect has no flag because a bool
        /// value cannot fail a check.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                return _widthValid && _heightValid && _qualityValid && _fpsTimeoutValid;
            }
        }

        public string Width
        {
            get { return _width; }
            set
            {
                // A failing value is still stored and written to the XML; only the flag records
                // the failure, so callers must consult IsValid before relying on the document.
                _widthValid = ValidationMethods.PositiveNumberValidation(value);
                _width = value;
                if (_node.Element("Width") != null)
                    _node.Element("Width").Value = value;
                else
                    _node.Add(new XElement("Width", value));
                OnPropertyChanged("Width");
            }
        }

        public string Height
        {
            get { return _height; }
            set
            {
                _heightValid = ValidationMethods.PositiveNumberValidation(value);
                _height = value;
                if (_node.Element("Height") != null)
                    _node.Element("Height").Value = value;
                else
                    _node.Add(new XElement("Height", value));
                OnPropertyChanged("Height");
            }
        }

        public bool Aspect
        {
            get { return _aspect; }
            set
            {
                _aspect = value;
                // Existing elements get lowercase "true"/"false", and a new XElement built from a
                // bool is also written lowercase, so bool.Parse in the node constructor reads it
                // back either way.
                if (_node.Element("Aspect") != null)
                    _node.Element("Aspect").Value = value.ToString().ToLower();
                else
                    _node.Add(new XElement("Aspect", value));
                OnPropertyChanged("Aspect");
            }
        }

        public string Quality
        {
            get { return _quality; }
            set
            {
                // Quality uses the one-to-100 check rather than the positive-number check, and its
                // failure maps to ONE_TO_100_TOOLTIP in the indexer.
                _qualityValid = ValidationMethods.OneTo100Validation(value);
                _quality = value;
                if (_node.Element("Quality") != null)
                    _node.Element("Quality").Value = value;
                else
                    _node.Add(new XElement("Quality", value));
                OnPropertyChanged("Quality");
            }
        }

        public string FPSTimeOut
        {
            get { return _fpsTimeout; }
            set
            {
                _fpsTimeoutValid = ValidationMethods.PositiveNumberValidation(value);
                _fpsTimeout = value;
                if (_node.Element("FPSTimeOut") != null)
                    _node.Element("FPSTimeOut").Value = value;
                else
                    _node.Add(new XElement("FPSTimeOut", value));
                OnPropertyChanged("FPSTimeOut");
            }
        }


        /// <summary>
        /// For creating view from xml element.
        /// </summary>
        /// <param name="node"></param>
        public ScreenCapture(XElement node)
            : base(null)
        {
            // _node must be assigned before any setter runs, because every setter reads and writes
            // child elements of it.
            _node = node;

            // If a child is missing, Element returns null and reading Value throws, so the node
            // must already contain all five children.
            Width = _node.Element("Width").Value;
            Height = _node.Element("Height").Value;
            // bool.Parse accepts "true" or "false" in any letter case; any other text throws
            // FormatException.
            Aspect = bool.Parse(_node.Element("Aspect").Value);
            Quality = _node.Element("Quality").Value;
            FPSTimeOut = _node.Element("FPSTimeOut").Value;
        }

        /// <summary>
        /// For creating view from scratch.
        /// </summary>
        public ScreenCapture()
            : base(null)
        {
            // The setters run against this empty element, so each adds its own child, in the order
            // Width, Height, Aspect, Quality, FPSTimeOut.
            _node = new XElement("ScreenCapture");
            Width = "900";
            Height = "600";
            Aspect = true;
            Quality = "80";
            FPSTimeOut = "500";
        }

        #region INotifyPropertyChanged and IDataErrorInfo

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        string _error = null;

        public string Error
        {
            get { return _error; }
            private set { _error = value; }
        }

        /// <summary>
        /// Returns null when a checked field is valid and its tooltip when it is not; for any other
        /// column name, Aspect included, it returns string.Empty. For example, if Quality failed
        /// its check, "Quality" yields ONE_TO_100_TOOLTIP.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = string.Empty;

                if (columnName == "Width")
                    result = _widthValid ? null : Tooltips.POSITIVE_NUMBER_TOOLTIP;

                if (columnName == "Height")
                    result = _heightValid ? null : Tooltips.POSITIVE_NUMBER_TOOLTIP;

                if (columnName == "Quality")
                    result = _qualityValid ? null : Tooltips.ONE_TO_100_TOOLTIP;

                if (columnName == "FPSTimeOut")
                    result = _fpsTimeoutValid ? null : Tooltips.POSITIVE_NUMBER_TOOLTIP;

                return result;
            }
        }

        #endregion

    }
}
