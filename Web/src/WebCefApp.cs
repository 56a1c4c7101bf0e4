/*
 * CEF application that appends the enable-system-flash switch before CEF processes its command
 * line.
 */
using Xilium.CefGlue;

namespace Web
{
	internal sealed class WebCefApp : CefApp
    {
		protected override void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine)
		{
			commandLine.AppendSwitch("enable-system-flash");
		}
	}
}
