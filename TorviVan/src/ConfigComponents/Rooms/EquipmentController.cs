using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using TorviVan.Validation;

namespace TorviVan.ConfigComponents.Rooms
{
    /// <summary>
    /// Equipment controller data model
    /// </summary>
    public class EquipmentController : ModelBase, IDataErrorInfo
    {
        public string Type { get; set; }
        public List<ModelBase> Parameters
        {
            get
            {
                // This is rebuilt from Children on each read. Changes to the returned list do not
                // affect the model.
                return Children.Where(x => x is Parameter).ToList();
            }
        }

        public string Error { get; private set; }

        /// <summary>
        /// _node is never assigned here, unlike in the other models. A missing "type" attribute
        /// throws.
        /// </summary>
        public EquipmentController(XElement equipmentControllerNode) : base(null)
        {
            Type = equipmentControllerNode.Attribute("type").Value;
            var parameters = new ObservableCollection<Parameter>(
                        equipmentControllerNode.Elements("parameter").Select(t => new Parameter(t)));
            // All parameters are added as children, so base.IsAllChildrenValid covers them.
            Add(parameters);
        }

        /// <summary>
        /// Type field validation check.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Type)) return false;
                else return true;
            }
        }

        /// <summary>
        /// Boolean indicating the state of the children validity (valid/invalid).
        /// </summary>
        public override bool IsAllChildrenValid
        {
            get
            {
                // The type check comes first. When it fails, the parameters are not checked.
                if (IsValid)
                    return base.IsAllChildrenValid;
                else return false;
            }
        }

        public static XElement CreateEquipmentControllerNode()
        {
            // A new node defaults to a crestron controller on the loopback address, port 9998, so
            // it appears filled in when first added.
            return
                new XElement("equipment-controller", new XAttribute("type", "crestron"),
                    new XElement("parameter", new XAttribute("name", "ip-address"), "127.0.0.1"),
                    new XElement("parameter", new XAttribute("name", "port"), "9998"));
        }

        /// <summary>
        /// Gets the error message for the property with the given name.
        /// </summary>
        /// <param name="columnName">Name of the property whose error message
        /// is to be retrieved.</param>
        public string this[string columnName]
        {
            get
            {
                string error = null;

                if (columnName == "Type")
                {
                    if (string.IsNullOrWhiteSpace(Type)) error = "This field must not be empty";
                }

                return error;
            }
        }
    }
}
