/*
 * Shows the final installer page and copies view-model values into its controls once the page has
 * loaded. The launch and Pro-page checkboxes then write their state back to the view model. With
 * an account, the Pro checkbox is hidden and a reminder is shown. Finish runs the view model's
 * finish command.
 */
using System.Windows;
using AtlasPDFInstaller.ViewModels;

namespace AtlasPDFInstaller.Views;

public partial class FinishedPage : System.Windows.Controls.Page
{
    public FinishedViewModel ViewModel { get; } = new();

    public FinishedPage()
    {
        InitializeComponent();
        Loaded += OnPageLoaded;
    }

    private void OnPageLoaded(object? sender, RoutedEventArgs e)
    {
        DescriptionText.Text = ViewModel.FinishedDescription;

        // IsChecked is set before the handlers are attached, so this initial assignment does not
        // write back to the view model.
        LaunchCheckBox.IsChecked = ViewModel.LaunchAfterInstall;
        LaunchCheckBox.Checked += (_, _) => ViewModel.LaunchAfterInstall = true;
        LaunchCheckBox.Unchecked += (_, _) => ViewModel.LaunchAfterInstall = false;

        if (ViewModel.HasAccount)
        {
            ProPageCheckBox.Visibility = Visibility.Collapsed;
            AccountReminderBorder.Visibility = Visibility.Visible;
        }
        else
        {
            ProPageCheckBox.IsChecked = ViewModel.OpenProPage;
            ProPageCheckBox.Checked += (_, _) => ViewModel.OpenProPage = true;
            ProPageCheckBox.Unchecked += (_, _) => ViewModel.OpenProPage = false;
        }
    }

    private void FinishButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.FinishCommand.Execute(null);
    }
}
