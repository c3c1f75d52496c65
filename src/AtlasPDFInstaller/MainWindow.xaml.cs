/*
 * Hosts the installer's pages in a frame and keeps a static reference to the most recently created
 * window. Navigate maps a page type to an installation step by its type name, reports that step to
 * the shared view model, and shows a new page instance. The sidebar follows step changes and the
 * title follows language changes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using AtlasPDFInstaller.ViewModels;
using AtlasPDFInstaller.Views;

namespace AtlasPDFInstaller;

public partial class MainWindow : Window
{
    public static MainWindow? Current { get; private set; }

    public MainWindow()
    {
        InitializeComponent();
        Current = this;
        Title = LocalizationManager.Instance["Window_Title"];
        // The handler ignores the property name, so any change notification from the localization
        // manager, including a language switch, reloads the title.
        LocalizationManager.Instance.PropertyChanged += (_, _) =>
            Title = LocalizationManager.Instance["Window_Title"];
        MainViewModel.Instance.CurrentStepChanged += step =>
            SidebarControl.UpdateStep(step);
        Navigate(typeof(WelcomePage));
    }

    public void Navigate(Type pageType, object? param = null)
    {
        // Unknown page types fall back to Welcome here and in the page switch below, so the
        // reported step and the shown page stay consistent.
        var step = pageType.Name switch
        {
            nameof(WelcomePage) => InstallationStep.Welcome,
            nameof(LocationPage) => InstallationStep.Location,
            nameof(InstallingPage) => InstallationStep.Installing,
            nameof(FinishedPage) => InstallationStep.Finished,
            _ => InstallationStep.Welcome
        };
        MainViewModel.Instance.GoToStep(step);

        System.Windows.Controls.Page page = pageType.Name switch
        {
            nameof(WelcomePage) => new WelcomePage(),
            nameof(LocationPage) => new LocationPage(),
            nameof(InstallingPage) => new InstallingPage(),
            nameof(FinishedPage) => new FinishedPage(),
            _ => new WelcomePage()
        };
        ContentFrame.Navigate(page);
    }

    private void TitleBarGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ClickCount == 1)
            DragMove();
    }

    private void MinimizeButton_Click(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState.Minimized;
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Application.Current.Shutdown();
    }
}
