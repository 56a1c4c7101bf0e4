/*
 * Wraps a "room" XML element as a model node. The constructor reads the room's id and name and
 * builds a child model for each equipment-controller, matrix-input and display element. The Add
 * and Create methods each build a new element, wrap it in a model, add that model to Children and
 * append the element to the room's XML, so the model and the document stay in step.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace TorviVan.ConfigComponents.Rooms
{
	public class Room : ModelBase
	{
		public Room(XElement roomNode) : base(null)
		{
			_node = roomNode;
			// Both attributes must exist; a missing one makes Attribute return null and the .Value
			// access throw.
			Id = _node.Attribute("id").Value;
			Name = _node.Attribute("name").Value;
			var equipmentController = new ObservableCollection<EquipmentController>(_node.Elements("equipment-controller").Select(t => new EquipmentController(t)));
			// Each MatrixInput and Display gets the room's children of its own kind; Where is
			// deferred, so that sequence is read when enumerated, not here.
			var matrixInput = new ObservableCollection<MatrixInput>(_node.Elements("matrix-input").Select(t => new MatrixInput(t, Children.Where(x => x is MatrixInput))));
                        var displays = new ObservableCollection<Display>(_node.Elements("display").Select(t => new Display(t, Children.Where(x => x is Display).Cast<Display>())));
			Add(equipmentController);
			Add(matrixInput);
			Add(displays);
			InternalId = Id;
		}

		public Display AddNewDisplay()
		{
			var node = CreateDisplayNode();
			// The new display receives the existing displays before it is itself added to
			// Children.
			var display = new Display(node, Children.Where(x => x is Display).Cast<Display>());
			Add(display);
			// Appending after Add means the new display is written out with the room's XML.
			_node.Add(node);
			return display;
		}

		public static XElement CreateDisplayNode()
		{
			// The XElement(XElement) constructor copies the inner element, so each call returns a
			// new detached display element with an empty id and default parameters.
			return new XElement(new XElement("display",
				new XAttribute("id", string.Empty),
				new XAttribute("type", "active-display"),
				new XElement("parameter", new XAttribute("name", "title"), "<display name>"),
					new XElement("parameter", new XAttribute("name", "size"), "4200x2100"),
					new XElement("parameter", new XAttribute("name", "designer-size"), "800x400"),
					new XElement("parameter", new XAttribute("name", "designer-position"), "10x10"),
					new XElement("parameter", new XAttribute("name", "ajvnc-server-port"), "8086"),
					new XElement("parameter", new XAttribute("name", "cubes"), "3x2"),
					new XElement("parameter", new XAttribute("name", "cube-acpect"), "4:3"),
					new XElement("parameter", new XAttribute("name", "grid-spacing"), "1"),
					new XElement("parameter", new XAttribute("name", "draw-points-max-count"), "5"),
					new XElement("parameter", new XAttribute("name", "auto-repo"), "true"),
					new XElement("controller-inputs")
				));
		}

		public void RemoveDisplay(Display display)
		{
			Remove(display);
		}

		public MatrixInput CreateMatrixInput()
		{
			// A new matrix input starts with empty id, name and matrixid attributes.
			var node = new XElement("matrix-input", new XAttribute("id", string.Empty),
				new XAttribute("name", string.Empty),
				new XAttribute("matrixid", string.Empty)
				);
			var matrixInput = new MatrixInput(node, Children.Where(x => x is MatrixInput));
			Add(matrixInput);
			_node.Add(node);
			return matrixInput;
		}

		public void RemoveMatrixInput(MatrixInput matrixInput)
		{
			Remove(matrixInput);
		}

		public override bool IsValid
		{
			get { return true; }
		}
	}
}
