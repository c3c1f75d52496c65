/*
 * Drives the installer's last screen from the shared installation settings held by the main view
 * model. The text and the visibility of the two user panels depend on whether the user has an
 * account. When Finish runs, it can open the Windows "Open with" chooser for PDFs, start the
 * installed program and open a pricing page in the browser, and then it shuts the application
 * down. The two checkbox properties write each change straight back into the shared settings, so
 * other screens see the same choices.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AtlasPDFInstaller.Models;

namespace AtlasPDFInstaller.ViewModels;

public partial class FinishedViewModel : BaseViewModel
{
    /// <summary>
    /// Read once when the view model is created, so MainViewModel.Instance and its Settings must
    /// already exist by then.
    /// </summary>
    private readonly InstallationSettings _settings = MainViewModel.Instance.Settings;

    public bool HasAccount => _settings.HasAccount;
    public Visibility NewUserVisibility => HasAccount ? Visibility.Collapsed : Visibility.Visible;
    public Visibility ExistingUserVisibility => HasAccount ? Visibility.Visible : Visibility.Collapsed;

    [ObservableProperty] private bool _launchAfterInstall = true;
    [ObservableProperty] private bool _openProPage;

    public string FinishedDescription => HasAccount
        ? LocalizationManager.Instance["Finished_DescExisting"]
        : LocalizationManager.Instance["Finished_DescNew"];

    public IRelayCommand FinishCommand { get; }

    public FinishedViewModel()
    {
        // Assigning the backing fields directly seeds the checkboxes from the settings without
        // running the change hooks, which would only write the same values back.
        _launchAfterInstall = _settings.LaunchAfterInstall;
        _openProPage = _settings.OpenProPage;
        FinishCommand = new RelayCommand(Finish);
    }

    private void Finish()
    {
        // The steps run in a fixed order: chooser, launch, pricing page, then shutdown. Each
        // helper swallows its own exceptions, so one failing step does not stop the others or the
        // shutdown.
        if (_settings.SetAsDefaultReader) TryOpenDefaultApps();
        if (LaunchAfterInstall) TryLaunchApp();
        if (OpenProPage) TryOpenProPage();

        Application.Current.Shutdown();
    }

    partial void OnLaunchAfterInstallChanged(bool value) => _settings.LaunchAfterInstall = value;
    partial void OnOpenProPageChanged(bool value) => _settings.OpenProPage = value;

    private void TryLaunchApp()
    {
        try
        {
            // The program is started only if its executable exists under the chosen install
            // folder. Shell execution lets Windows start it as a normal user launch.
            var exePath = Path.Combine(_settings.InstallPath, "Atlas PDF Reader.exe");
            if (File.Exists(exePath))
                Process.Start(new ProcessStartInfo(exePath) { UseShellExecute = true });
        }
        catch { }
    }

    private static void TryOpenDefaultApps()
    {
        try
        {
            // The tiny PDF placeholder gives the OpenAs_RunDLL dialog a real .pdf file to offer
            // handlers for. The same temp path is overwritten on every run.
            var tempPdf = Path.Combine(Path.GetTempPath(), "atlas_open_with.pdf");
            File.WriteAllBytes(tempPdf, System.Text.Encoding.ASCII.GetBytes("%PDF-1.4\n%%EOF"));
            Process.Start(new ProcessStartInfo
            {
                FileName = "rundll32.exe",
                Arguments = $"shell32.dll,OpenAs_RunDLL \"{tempPdf}\"",
                UseShellExecute = false
            });
        }
        catch { }
    }

    private static void TryOpenProPage()
    {
        try { Process.Start(new ProcessStartInfo("https://www.readerapp.example/pricing") { UseShellExecute = true }); }
        catch { }
    }
}
