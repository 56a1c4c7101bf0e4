// Stand-in for WPF's PresentationFramework under Mono, which has no WPF: only the controls the GIS
// map control builds (an element tree that is kept, not laid out or drawn). WPF is not rebuilt.
using System.Collections.Generic;

namespace System.Windows.Controls
{
	public class Control : UIElement
	{
	}

	public class ContentControl : Control
	{
		public object Content { get; set; }
	}

	public class UserControl : ContentControl
	{
	}

	public class UIElementCollection
	{
		private readonly List<UIElement> _elements = new List<UIElement>();

		public int Add(UIElement element)
		{
			_elements.Add(element);
			return _elements.Count - 1;
		}
	}

	public class Panel : UIElement
	{
		private readonly UIElementCollection _children = new UIElementCollection();

		public UIElementCollection Children
		{
			get { return _children; }
		}
	}

	public class Grid : Panel
	{
	}
}
