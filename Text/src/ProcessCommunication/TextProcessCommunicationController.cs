using Interfaces;
using Plugins.ProcessCommunication;
using System;
using System.Linq;
using System.ServiceModel;
using NLog;
using System.Windows.Forms;

namespace Text.ProcessCommunication
{
    /// <summary>
    /// A single instance with single concurrency means host calls are handled one at a time against
    /// the same form.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    public class TextProcessCommunicationController : PluginProcessCommunicateController
    {
        protected override ISourceCreator CreateSourceCreator()
        {
            return new Text.SourceCreation.TextSourceCreator();
        }

        /// <summary>
        /// A change that carries the text rebuilds the page from it; the cast fails with an
        /// exception if the meta is not a TextSourceMeta.
        /// </summary>
        protected override void SourceChange(Interfaces.ISourceMeta sourceMeta)
        {
            base.SourceChange(sourceMeta);
            var textSource = (TextSourceMeta)sourceMeta;
            UI.TextForm textForm = (UI.TextForm)this.form;
            if (textSource.TextString != null) textForm.SetText(textSource);
        }

    }
}
