/*
 * Code-behind for the welcome screen. Two buttons forward to commands on a view model the page
 * creates itself, and two buttons switch the shared localization language to Dutch or English.
 */
using System.Windows;
using System.Windows.Controls;
using AtlasPDFInstaller.ViewModels;

namespace AtlasPDFInstaller.Views;

public partial class WelcomePage : Page
{
    private readonly WelcomeViewModel _viewModel = new();

    public WelcomePage()
    {
        InitializeComponent();
    }

    private void ContinueFreeButton_Click(object sender, RoutedEventArgs e) => _viewModel.ContinueFreeCommand.Execute(null);

    private void HasAccountButton_Click(object sender, RoutedEventArgs e) => _viewModel.HasAccountCommand.Execute(null);

    private void LangNlButton_Click(object sender, RoutedEventArgs e)
    {
        LocalizationManager.Instance.Language = "nl";
    }

    private void LangEnButton_Click(object sender, RoutedEventArgs e)
    {
        LocalizationManager.Instance.Language = "en";
    }
}
