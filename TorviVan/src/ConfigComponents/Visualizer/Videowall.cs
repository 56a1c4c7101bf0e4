/*
 * Edits the videowall settings block of an XML document, using the same pattern as the
 * screen-capture model: each setter checks, stores and writes a value into _node, then raises
 * PropertyChanged. Four text settings carry validity flags that feed IsValid and the error
 * indexer, while the four boolean settings are written as lowercase text. The node constructor
 * parses existing children and wraps every "Inputs" child in an Inputs object. The parameterless
 * constructor builds a fresh element with defaults and one new Inputs whose node it appends
 * itself. Both constructors hand the resulting inputs to Add.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using TorviVan.Validation;

namespace TorviVan.ConfigComponents.Visualizer
{
    public class Videowall : ModelBase, INotifyPropertyChanged, IDataErrorInfo
    {
        private bool _enabled;
        private bool _previewEnabled;
        private bool _previewWidthValid;
        private string _previewWidth;
        private bool _previewHeightValid;
        private string _previewHeight;
        private bool _previewTimeoutValid;
        private string _previewTimeout;
        private bool _inputsPathValid;
        private string _inputsPath;
        private bool _nordeviaDMADirect;
        private bool _nordeviaDMADirectPreview;


        /// <summary>
        /// The four boolean settings take no part here; only the preview size, the preview timeout
        /// and the inputs path can make the model invalid.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                return _previewWidthValid && _previewHeightValid && _previewTimeoutValid && _inputsPathValid;
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set 
            { 
                _enabled = value;
                // Both branches end with lowercase "true"/"false" text, because an XElement built
                // from a bool is also written lowercase, which matches what bool.Parse in the node
                // constructor reads.
                if (_node.Element("Enabled") != null)
                    _node.Element("Enabled").Value = value.ToString().ToLower();
                else
                    _node.Add(new XElement("Enabled", value));
                OnPropertyChanged("Enabled"); 
            }
        }
        public bool PreviewEnabled
        {
            get { return _previewEnabled; }
            set
            {
                _previewEnabled = value;
                if (_node.Element("PreviewEnabled") != null)
                    _node.Element("PreviewEnabled").Value = value.ToString().ToLower();
                else
                    _node.Add(new XElement("PreviewEnabled", value));
                OnPropertyChanged("PreviewEnabled");
            }
        }
        public string PreviewWidth
        {
            get { return _previewWidth; }
            set
            {
                // Here the XML is updated before the backing field, but both happen before
                // PropertyChanged fires, so listeners see the two in step.
                _previewWidthValid = ValidationMethods.PositiveNumberValidation(value);
                
                if (_node.Element("PreviewWidth") != null)
                    _node.Element("PreviewWidth").Value = value;
                else
                    _node.Add(new XElement("PreviewWidth", value));

                _previewWidth = value;
                OnPropertyChanged("PreviewWidth");
            }
        }
        public string PreviewHeight
        {
            get { return _previewHeight; }
            set
            {
                _previewHeightValid = ValidationMethods.PositiveNumberValidation(value);
                
                if (_node.Element("PreviewHeight") != null)
                    _node.Element("PreviewHeight").Value = value;
                else
                    _node.Add(new XElement("PreviewHeight", value));
                _previewHeight = value;
                OnPropertyChanged("PreviewHeight");
            }
        }
        public string PreviewTimeOut
        {
            get { return _previewTimeout; }
            set
            {
                _previewTimeoutValid = ValidationMethods.PositiveNumberValidation(value);
                _previewTimeout = value;
                if (_node.Element("PreviewTimeOut") != null)
                    _node.Element("PreviewTimeOut").Value = value;
                else
                    _node.Add(new XElement("PreviewTimeOut", value));
                OnPropertyChanged("PreviewTimeOut");
            }
        }
        public string InputsPath
        {
            get { return _inputsPath; }
            set
            {
                // The path check decides only the flag; a failing path is still stored and
                // written, and the indexer then reports DIRECTORY_TOOLTIP.
                _inputsPathValid = ValidationMethods.PathValidation(value);
                _inputsPath = value;
                if (_node.Element("InputsPath") != null)
                    _node.Element("InputsPath").Value = value;
                else
                    _node.Add(new XElement("InputsPath", value));
                OnPropertyChanged("InputsPath");
            }
        }
        public bool NordeviaDMADirect
        {
            get { return _nordeviaDMADirect; }
            set
            {
                _nordeviaDMADirect = value;
                if (_node.Element("NordeviaDMADirect") != null)
                    _node.Element("NordeviaDMADirect").Value = value.ToString().ToLower();
                else
                    _node.Add(new XElement("NordeviaDMADirect", value));
                OnPropertyChanged("NordeviaDMADirect");
            }
        }
        public bool NordeviaDMADirectPreview
        {
            get { return _nordeviaDMADirectPreview; }
            set
            {
                _nordeviaDMADirectPreview = value;
                if (_node.Element("NordeviaDMADirectPreview") != null)
                    _node.Element("NordeviaDMADirectPreview").Value = value.ToString().ToLower();
                else
                    _node.Add(new XElement("NordeviaDMADirectPreview", value));
                OnPropertyChanged("NordeviaDMADirectPreview");
            }
        }

        public Videowall(XElement node)
            : base(null)
        {
            // Must be assigned before the setters below, since each setter writes into this
            // element.
            _node = node;

            // A missing child element makes Element return null and Value throw, and non-boolean
            // text makes bool.Parse throw, so all eight children must be present and well formed.
            this.Enabled = bool.Parse(_node.Element("Enabled").Value);
            this.PreviewEnabled = bool.Parse(_node.Element("PreviewEnabled").Value);
            this.PreviewWidth = _node.Element("PreviewWidth").Value;
            this.PreviewHeight = _node.Element("PreviewHeight").Value;
            this.PreviewTimeOut = _node.Element("PreviewTimeOut").Value;
            this.InputsPath = _node.Element("InputsPath").Value;
            this.NordeviaDMADirect = bool.Parse(_node.Element("NordeviaDMADirect").Value);
            this.NordeviaDMADirectPreview = bool.Parse(_node.Element("NordeviaDMADirectPreview").Value);

            // Each "Inputs" child, including the case of none, is wrapped around its existing
            // element, so nothing is appended to _node here. The ObservableCollection constructor
            // enumerates the lazy Select at once.
            var inputs = new ObservableCollection<Inputs>(_node.Elements("Inputs").Select(t => new Inputs(t)));
            Add(inputs);
        }

        public Videowall()
            : base(null)
        {
            _node = new XElement("Videowall");

            Enabled = true;
            PreviewEnabled = true;
            PreviewWidth = "500";
            PreviewHeight = "500";
            PreviewTimeOut = "500";
            InputsPath = @"C:/vidd2/matrox/inputs";
            // The DMA flags get their elements too, which the constructor that takes a node parses.
            NordeviaDMADirect = false;
            NordeviaDMADirectPreview = false;

            // A fresh Inputs carries its own node, which must be appended so the XML includes it;
            // unlike the node constructor, this path passes Add the single object rather than a
            // collection.
            var inputs = new Inputs();

            this._node.Add(inputs.Node);

            Add(inputs);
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
        /// Returns null both for a valid field and for any column it does not check, unlike the
        /// screen-capture indexer, which returns string.Empty for unknown names.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string error = null;

                if (columnName == "PreviewWidth")
                    if (!_previewWidthValid)
                        error = Tooltips.POSITIVE_NUMBER_TOOLTIP;

                if (columnName == "PreviewHeight")
                    if (!_previewHeightValid)
                        error = Tooltips.POSITIVE_NUMBER_TOOLTIP;

                if (columnName == "PreviewTimeOut")
                    if (!_previewTimeoutValid)
                        error = Tooltips.POSITIVE_NUMBER_TOOLTIP;

                if (columnName == "InputsPath")
                    if (!_inputsPathValid)
                        error = Tooltips.DIRECTORY_TOOLTIP;

                return error;
            }
        }

        #endregion
    }
}
