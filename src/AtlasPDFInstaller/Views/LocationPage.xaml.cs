/*
 * Links the location screen's controls to its view model by hand instead of through data binding.
 * The checkboxes start from the view model's values and write every check or uncheck back. Changes
 * to the install path, the free-space text and the warning visibility are copied into their
 * controls, and those three values are also copied once when the page loads. The buttons forward
 * to the view model's commands.
 */
using System.Windows;
using System.Windows.Controls;
using AtlasPDFInstaller.ViewModels;

namespace AtlasPDFInstaller.Views;

public partial class LocationPage : Page
{
    public LocationViewModel ViewModel { get; } = new();

    public LocationPage()
    {
        InitializeComponent();
        // The initial checked states are set before the handlers are attached, so these
        // assignments do not write back into the view model.
        DesktopShortcutCheckBox.IsChecked = ViewModel.CreateDesktopShortcut;
        StartMenuShortcutCheckBox.IsChecked = ViewModel.CreateStartMenuShortcut;
        DefaultReaderCheckBox.IsChecked = ViewModel.SetAsDefaultReader;

        DesktopShortcutCheckBox.Checked += (_, _) => ViewModel.CreateDesktopShortcut = true;
        DesktopShortcutCheckBox.Unchecked += (_, _) => ViewModel.CreateDesktopShortcut = false;
        StartMenuShortcutCheckBox.Checked += (_, _) => ViewModel.CreateStartMenuShortcut = true;
        StartMenuShortcutCheckBox.Unchecked += (_, _) => ViewModel.CreateStartMenuShortcut = false;
        DefaultReaderCheckBox.Checked += (_, _) => ViewModel.SetAsDefaultReader = true;
        DefaultReaderCheckBox.Unchecked += (_, _) => ViewModel.SetAsDefaultReader = false;

        // Only these three property names update the UI. Changes to any other property are ignored
        // here.
        ViewModel.PropertyChanged += (_, args) =>
        {
            switch (args.PropertyName)
            {
                case nameof(LocationViewModel.InstallPath):
                    InstallPathText.Text = ViewModel.InstallPath;
                    break;
                case nameof(LocationViewModel.FreeDiskSpaceText):
                    FreeDiskText.Text = ViewModel.FreeDiskSpaceText;
                    break;
                case nameof(LocationViewModel.InsufficientSpaceVisibility):
                    InsufficientSpaceWarning.Visibility = ViewModel.InsufficientSpaceVisibility;
                    break;
            }
        };
        // PropertyChanged only reports later changes, so the current values are pushed to the
        // controls once on load.
        Loaded += (_, _) =>
        {
            InstallPathText.Text = ViewModel.InstallPath;
            FreeDiskText.Text = ViewModel.FreeDiskSpaceText;
            InsufficientSpaceWarning.Visibility = ViewModel.InsufficientSpaceVisibility;
        };
    }

    private void ChangePathButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.ChangePathCommand.Execute(null);
        // The path text is refreshed directly after the command runs, whether or not the command
        // raised a change notification.
        InstallPathText.Text = ViewModel.InstallPath;
    }

    private void BackButton_Click(object sender, RoutedEventArgs e) => ViewModel.BackCommand.Execute(null);
    private void NextButton_Click(object sender, RoutedEventArgs e)
    {
        // Next runs only when its CanExecute check passes. Back is forwarded without any check.
        if (ViewModel.NextCommand.CanExecute(null))
            ViewModel.NextCommand.Execute(null);
    }
}
