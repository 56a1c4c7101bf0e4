/*
 * Wraps an Input XML element that has an integer id and a name. Each property set writes back to
 * its attribute and raises PropertyChanged. On every set, the name is checked with
 * RoomIDValidation, and that cached result drives both IsValid and the name column's error text.
 */
using System.ComponentModel;
using TorviVan.Validation;
using System.Xml.Linq;

namespace TorviVan.ConfigComponents.Visualizer
{
    public class Input : ModelBase, IDataErrorInfo, INotifyPropertyChanged
    {
        bool _nameValid = false;
        private int _id;
        public override bool IsValid => _nameValid;
        public int id { get { return _id; } set { _id = value; _node.Attribute("id").Value = value.ToString(); OnPropertyChanged("id"); } }
        string _name;
        /// <summary>
        /// Validity is computed here at set time, not when IsValid or the indexer is read.
        /// </summary>
        public string name { get { return _name; } set { _nameValid = ValidationMethods.RoomIDValidation(value); _name = value; _node.Attribute("name").Value = value; OnPropertyChanged("name"); } }
        public Input(XElement node) : base(null)
        {
            _node = node;
            // int.Parse throws on a missing or non-integer id. Going through the setters rewrites
            // both attributes and computes _nameValid before anything reads it.
            id = int.Parse(_node.Attribute("id").Value);
            name = _node.Attribute("name").Value;
        }
        public string Error { get { return null; } }

        public string this[string columnName]
        {
            get
            {
                string error = null;
                if (columnName == "name")
                    error = _nameValid ? null : "This field must not be empty";
                return error;
            }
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
