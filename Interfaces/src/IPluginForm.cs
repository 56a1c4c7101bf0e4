/*
 * Contract for a plugin window that is initialized from source metadata and closed through
 * CloseApp.
 */
using System.Threading;

namespace Interfaces
{
    public interface IPluginForm
    {
        ManualResetEvent shownEvent { get; set; }
        string ID { get; set; }
        void Init(ISourceMeta sourceMeta);
        void CloseApp();
    }
}
