/*
 * Manages the Input entries under an Inputs XML element. Three lists are kept in step: the
 * element's children, a private observable list and the ModelBase children. AddInput creates an
 * entry with the smallest free id and a matching name. DeleteCurrentInput removes the entry that a
 * caller first selected through CurrentInput.
 */
using System.Collections.ObjectModel;
using System.Xml.Linq;
using System.Linq;

namespace TorviVan.ConfigComponents.Visualizer
{
    public class Inputs : ModelBase
    {
        ObservableCollection<Input> _inputs;
        Input _currentInput;

        public Inputs(XElement node) : base(null) 
        {
            _node = node;
            var inputs = new ObservableCollection<Input>(_node.Elements("Input").Select(t => new Input(t)));
            _inputs = inputs;
            Add(inputs);
        }

        public Inputs() : base(null)
        {
            _node = new XElement("Inputs");
            _inputs = new ObservableCollection<Input>();

        }

        public void AddInput() 
        {
            // Finds the smallest unused id starting at 1, trying at most Count+1 values so one is
            // always free. With ids 1, 2, 4 it returns 3, and with ids 1, 2, 3 it returns 4.
            int newId = 1;
            for (int i = 1; i < _inputs.Count + 1; i++)
            {
                if (!_inputs.Any(input => input.id == newId))
                {
                    break;
                }
                newId++;
            }
            var inputNode = new XElement("Input");
            inputNode.SetAttributeValue("id", newId);
            inputNode.SetAttributeValue("name", "Input" + newId);
            // The element is attached and filled before the Input is built, because the Input
            // constructor reads its attributes.
            _node.Add(inputNode);
            Input newInput = new Input(inputNode);
            _inputs.Add(newInput);
            Add(newInput);
        }

        public void DeleteCurrentInput()
        {
            if (CurrentInput != null)
            {
                // Remove also takes the input's XML element out of _node.
                _inputs.Remove(CurrentInput);
                Remove(CurrentInput);
                // Clearing the selection makes a repeated call do nothing.
                CurrentInput = null;
            }
        }

        public Input CurrentInput
        {
            get { return _currentInput; }
            set { _currentInput = value; }
        }

    }
}
