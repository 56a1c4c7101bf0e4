/*
 * Registers both view models with the MvvmLight SimpleIoc container and exposes them for binding.
 * SimpleIoc returns one cached instance per type, so views share the same MainViewModel and
 * LayoutGridViewModel.
 */
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;

namespace ConfigurationWizard.ViewModel
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<LayoutGridViewModel>();
        }

        public MainViewModel Main
        {
            get { return ServiceLocator.Current.GetInstance<MainViewModel>(); }
        }

        public LayoutGridViewModel LayoutGrid
        {
            get { return ServiceLocator.Current.GetInstance<LayoutGridViewModel>(); }
        }

        public static void Cleanup()
        {

        }
    }
}
