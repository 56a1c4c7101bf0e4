/*
 * Supplies the CEF application object, whose command-line hook leaves the switches unchanged.
 */
using Xilium.CefGlue;

namespace Text
{
    sealed class TextCefApp : CefApp
    {
        protected override void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine)
        {
        }
    }
}
