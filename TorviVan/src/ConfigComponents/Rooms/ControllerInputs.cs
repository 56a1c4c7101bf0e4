/*
 * Holds the controller-input elements as ControllerInput children built at construction, each
 * given this node's Children as its sibling list for duplicate-id checks.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using TorviVan.Exceptions;

namespace TorviVan.ConfigComponents.Rooms
{
    public class ControllerInputs : ModelBase
    {
        public List<ControllerInput> Items
        {
            get
            {
                // Filters Children by type into a new list on every read, so adding to or removing
                // from the returned list does not change the children.
                return Children.Where(x => x is ControllerInput).Cast<ControllerInput>().ToList();
            }
        }

        public ControllerInputs(XElement controllerInputsNode)
            : base(null)
        {
            _node = controllerInputsNode;

            var controllerInputs =
                new ObservableCollection<ControllerInput>(_node.Elements("controller-input").Select(t => new ControllerInput(t, Children)));
            Add(controllerInputs);
        }

        public override bool IsValid
        {
            get { return true; }
        }

        public void AddNode(XElement node)
        {
            _node.Add(node);
        }
    }
}
