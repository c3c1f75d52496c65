/*
 * When the page loads, this code-behind creates the installing view model, starts the install
 * without awaiting it, and turns progress and status changes into an animated fill bar, a percent
 * label and a status line.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using AtlasPDFInstaller.Services;
using AtlasPDFInstaller.ViewModels;

namespace AtlasPDFInstaller.Views;

public partial class InstallingPage : Page
{
    private InstallingViewModel? _viewModel;
    private double _barMaxWidth;

    public InstallingPage()
    {
        InitializeComponent();
        Loaded += OnPageLoaded;
    }

    private void ProgressTrack_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        _barMaxWidth = ProgressTrack.ActualWidth;
    }

    private void OnPageLoaded(object sender, RoutedEventArgs e)
    {
        var installerService = new InstallerService();
        _viewModel = new InstallingViewModel(installerService);
        ComponentsItemsControl.ItemsSource = _viewModel.Components;
        _viewModel.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName == nameof(InstallingViewModel.Progress))
                UpdateProgressBar(_viewModel.Progress);
            else if (args.PropertyName == nameof(InstallingViewModel.StatusText))
                StatusTextBlock.Text = _viewModel.StatusText;
        };
        // Failures inside StartInstallAsync are caught there and shown as status text, so the
        // discarded task does not hide install errors.
        _ = _viewModel.StartInstallAsync(Dispatcher);
    }

    private void UpdateProgressBar(double percent)
    {
        // If the track has not been measured yet, its current width is used. If that is still
        // zero, 380 is used as the bar width.
        if (_barMaxWidth <= 0) _barMaxWidth = ProgressTrack.ActualWidth;
        if (_barMaxWidth <= 0) _barMaxWidth = 380;

        // For example, with a width of 380 and 47.5 percent, the target width is 180.5. The result
        // is clamped between 0 and the full width.
        var targetWidth = Math.Max(0, Math.Min(_barMaxWidth * percent / 100.0, _barMaxWidth));
        
        var animation = new DoubleAnimation
        {
            To = targetWidth,
            Duration = TimeSpan.FromMilliseconds(350),
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };
        // BeginAnimation replaces any running width animation and continues from the bar's current
        // width.
        ProgressFill.BeginAnimation(FrameworkElement.WidthProperty, animation);
        // The cast truncates the percent, so 47.5 is shown as "47%".
        ProgressPercentText.Text = $"{(int)percent}%";
    }
}
