/*
 * Runs the installation and keeps its visible progress up to date. StartInstallAsync must be given
 * the UI dispatcher, and every change to progress, status or component state goes through it. The
 * installer service reports a percent and a status through a Progress callback. When the service
 * finishes, the four component rows are stepped through on a timer, the view is marked completed,
 * and after a short pause the window navigates to the finished page. If anything throws, only a
 * failure status is shown, and the view neither completes nor navigates.
 */
using System.Collections.ObjectModel;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using AtlasPDFInstaller.Services;
using AtlasPDFInstaller.Views;

namespace AtlasPDFInstaller.ViewModels;

/// <summary>
/// Display state of one component row. Pending is the default value, so new rows start as pending.
/// </summary>
public enum ComponentState
{
    Pending,
    Active,
    Done
}

public partial class ComponentItem : ObservableObject
{
    public string Name { get; init; } = string.Empty;
    [ObservableProperty] private ComponentState _state;
}

public partial class InstallingViewModel : BaseViewModel
{
    private readonly IInstallerService _installerService;
    private System.Windows.Threading.Dispatcher? _dispatcher;

    [ObservableProperty] private double _progress;
    [ObservableProperty] private bool _isCompleted;
    [ObservableProperty] private string _statusText = string.Empty;

    public ObservableCollection<ComponentItem> Components { get; } = new();

    public InstallingViewModel(IInstallerService installerService)
    {
        _installerService = installerService;
        var loc = LocalizationManager.Instance;

        _statusText = loc["Installing_Preparing"];

        // The first three names are fixed. The fourth is looked up once here, so a later language
        // change does not update it.
        Components.Add(new ComponentItem { Name = "Core Engine" });
        Components.Add(new ComponentItem { Name = "PDF Rendering" });
        Components.Add(new ComponentItem { Name = "OCR Module" });
        Components.Add(new ComponentItem { Name = loc["Installing_FileAssoc"] });
    }

    public async Task StartInstallAsync(System.Windows.Threading.Dispatcher dispatcher)
    {
        _dispatcher = dispatcher;
        var settings = MainViewModel.Instance.Settings;

        // The Progress callback may run off the UI thread, so each report is applied through the
        // dispatcher before the bound properties change.
        var progressReporter = new Progress<(double percent, string status)>(report =>
        {
            _dispatcher.Invoke(() =>
            {
                Progress = report.percent;
                StatusText = report.status;
            });
        });

        try
        {
            // This works only because _dispatcher was assigned above. Until then SetComponentState
            // does nothing.
            SetComponentState(0, ComponentState.Active);
            // Passing CancellationToken.None means the install cannot be cancelled from here.
            await _installerService.InstallAsync(settings, progressReporter, CancellationToken.None);

            await AnimateComponentsAsync();
        }
        catch (Exception ex)
        {
            var loc = LocalizationManager.Instance;
            _dispatcher.Invoke(() => StatusText = loc["Installing_Failed"] + ex.Message);
            return;
        }

        _dispatcher.Invoke(() =>
        {
            Progress = 100;
            StatusText = LocalizationManager.Instance["Installing_Completed"];
            IsCompleted = true;
        });

        // This pause keeps the completed state visible briefly before switching to the finished
        // page.
        await Task.Delay(800);
        _dispatcher.Invoke(() => MainWindow.Current?.Navigate(typeof(FinishedPage)));
    }

    /// <summary>
    /// Marks each row active in turn and the previous one done, spending 400 ms per row. With four
    /// rows the progress goes 23.75, 47.5, 71.25 and then 95, so it restarts from the first row's
    /// value whatever the service last reported. The final 100 is set by the caller.
    /// </summary>
    private async Task AnimateComponentsAsync()
    {
        for (int i = 0; i < Components.Count; i++)
        {
            int index = i;
            _dispatcher.Invoke(() =>
            {
                if (index > 0) Components[index - 1].State = ComponentState.Done;
                Components[index].State = ComponentState.Active;
                Progress = ((index + 1.0) / Components.Count) * 95.0;
                StatusText = string.Format(LocalizationManager.Instance["Installing_ComponentStep"], Components[index].Name);
            });
            await Task.Delay(400);
        }
        // The loop only marks a row done when the next one starts, so the last row is closed here.
        _dispatcher.Invoke(() => Components[^1].State = ComponentState.Done);
    }

    /// <summary>
    /// An index outside the collection is ignored, and nothing happens before a dispatcher has been
    /// supplied.
    /// </summary>
    private void SetComponentState(int index, ComponentState state)
    {
        _dispatcher?.Invoke(() =>
        {
            if (index >= 0 && index < Components.Count)
                Components[index].State = state;
        });
    }
}
