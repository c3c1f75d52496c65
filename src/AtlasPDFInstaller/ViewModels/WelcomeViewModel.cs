/*
 * Handles the two welcome-page choices. Each one records in the shared settings whether the user
 * has an account, then asks the current main window to show the location page, doing nothing if no
 * window is set.
 */
using CommunityToolkit.Mvvm.Input;
using AtlasPDFInstaller.Views;

namespace AtlasPDFInstaller.ViewModels
{
    public class WelcomeViewModel : BaseViewModel
    {
        public IRelayCommand ContinueFreeCommand { get; }
        public IRelayCommand HasAccountCommand { get; }

        public WelcomeViewModel()
        {
            ContinueFreeCommand = new RelayCommand(NavigateToLocation);
            HasAccountCommand = new RelayCommand(NavigateToLocationWithAccount);
        }

        private void NavigateToLocation()
        {
            MainViewModel.Instance.Settings.HasAccount = false;
            MainWindow.Current?.Navigate(typeof(LocationPage));
        }

        private void NavigateToLocationWithAccount()
        {
            MainViewModel.Instance.Settings.HasAccount = true;
            MainWindow.Current?.Navigate(typeof(LocationPage));
        }
    }
}
