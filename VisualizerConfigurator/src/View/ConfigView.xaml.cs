/*
 * Code-behind that forwards button clicks and list selection to the VisualizerViewModel in its
 * DataContext. The view model is cached each time DataContext changes, so the handlers need the
 * window to have assigned it first.
 */
using System.Windows;
using System.Windows.Controls;
using VisualizerConfigurator.ViewModel;
using TorviVan.ConfigComponents.Visualizer;
using VisualizerConfigurator.View;

namespace VisualizerConfigurator.View
{
    public partial class ConfigView : UserControl
    {
        private VisualizerViewModel _viewModel;

        public ConfigView()
        {
            InitializeComponent();
            // The explicit cast throws if DataContext is set to any other type.
            DataContextChanged += (s, e) => { _viewModel = (VisualizerViewModel) DataContext; };
        }

        private void AddInput_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.AddInput();
        }

        private void DeleteInput_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.DeleteCurrentInput();
        }

        private void CleanCache_Click(object sender, RoutedEventArgs e)
        {
            // Cleaning is attempted only while CanCleanCache reports true.
            if (_viewModel.Web.CanCleanCache())
            {
                _viewModel.Web.CleanCache();

                new CustomMessageBox("Web plugin cache is empty", MessageBoxButton.OK).ShowDialog();
            }
            else
                new CustomMessageBox("Visualizer must be turned off", MessageBoxButton.OK).ShowDialog();
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first newly selected item becomes current, and a change that adds nothing
            // leaves CurrentInput unchanged.
            if (e.AddedItems.Count > 0) _viewModel.CurrentInput = (Input) e.AddedItems[0];
        }
    }
}
