// Stand-in for WPF's PresentationCore under Mono, which has no WPF: only the types GIS.exe and its
// map control name, so that their types load (MEF scans them in the Visualizer). WPF is not rebuilt.
using System;

namespace System.Windows
{
	public class UIElement
	{
	}

	public class RoutedEventArgs : EventArgs
	{
	}
}
