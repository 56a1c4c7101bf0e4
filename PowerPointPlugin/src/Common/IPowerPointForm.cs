/*
 * Slide navigation that the process controller drives on the plugin form.
 */
namespace PowerPointPlugin.Common
{
    interface IPowerPointForm
    {
        void PrevSlide();

        void NextSlide();

        int CurrentSlide { get; set; }
    }
}
