// Stand-in for WPF's WindowsFormsIntegration under Mono, which has no WPF: the WinForms control that
// hosts a WPF element keeps it and shows nothing. WPF is not rebuilt.
namespace System.Windows.Forms.Integration
{
	public class ElementHost : Control
	{
		public UIElement Child { get; set; }
	}
}
