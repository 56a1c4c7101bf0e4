/*
 * Applies incoming source changes to the open PowerPoint form. After the base handling, a
 * non-empty PlayBack steps the show one slide, and otherwise a known CurrentSlide jumps to that
 * slide. Nothing is applied while the form reports an error.
 */
using Plugins.ProcessCommunication;
using Interfaces;
using Plugins.UI;

namespace PowerPointPlugin.ProcessCommunication
{
    using System.ServiceModel;

    using global::PowerPointPlugin.Common;
    using global::PowerPointPlugin.SourceCreation;

    /// <summary>
    /// A single service instance handles every call, one call at a time, so slide moves never run
    /// concurrently through this controller.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    public class PowerPointProcessCommunicationController : PluginProcessCommunicateController
    {
        protected override ISourceCreator CreateSourceCreator()
        {
            return new PowerPointSourceCreator();
        }

        protected override void SourceChange(ISourceMeta sourceMeta)
        {
            base.SourceChange(sourceMeta);
            var powerPointSourceMeta = (PowerPointSourceMeta)sourceMeta;
            var powerPointForm = (IPowerPointForm)form;
            if (!((BasePluginForm)powerPointForm).WasError())
            {
                // PlayBack takes priority. When it is non-empty, CurrentSlide is ignored even if
                // set, and values other than "prev" and "next" do nothing.
                if (powerPointSourceMeta.PlayBack != null && !powerPointSourceMeta.PlayBack.Equals(string.Empty))
                {
                    if (powerPointSourceMeta.PlayBack.Equals("prev"))
                        powerPointForm.PrevSlide();
                    else if (powerPointSourceMeta.PlayBack.Equals("next"))
                        powerPointForm.NextSlide();
                }
                else
                {
                    if (powerPointSourceMeta.CurrentSlide != null)
                    {
                        // Goes through the form's setter, which clamps the value to the slide
                        // range. For example, 15 on a 10-slide deck goes to slide 10.
                        powerPointForm.CurrentSlide = powerPointSourceMeta.CurrentSlide.Value;
                    }
                }
            }
        }
    }
}
