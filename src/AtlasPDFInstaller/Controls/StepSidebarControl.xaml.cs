/*
 * Lists the shared view model's steps and selects the current one.
 */
using System.Windows.Controls;
using AtlasPDFInstaller.ViewModels;

namespace AtlasPDFInstaller.Controls;

public partial class StepSidebarControl : UserControl
{
    public StepSidebarControl()
    {
        InitializeComponent();
        StepsListBox.ItemsSource = MainViewModel.Instance.Steps;
    }

    /// <summary>
    /// Uses the enum's value as index: Installing selects item 2.
    /// </summary>
    public void UpdateStep(InstallationStep step) => StepsListBox.SelectedIndex = (int)step;
}
