/*
 * Backs the install-location step of the wizard. It copies the shared installation settings into
 * observable properties and writes every later change back. It also checks free space on the
 * chosen drive. Changing the path, whether by binding or by the folder picker, runs
 * OnInstallPathChanged, which refreshes the three space-derived properties and re-queries the Next
 * command, whose CanExecute is HasEnoughSpace. Back and Next only ask the current main window to
 * show another page.
 */
using System;
using System.IO;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AtlasPDFInstaller.Models;
using AtlasPDFInstaller.Views;

namespace AtlasPDFInstaller.ViewModels
{
    public partial class LocationViewModel : BaseViewModel
    {
        /// <summary>
        /// This is the settings object that MainViewModel.Instance holds. Reading Instance here
        /// creates that singleton if nothing has yet, so the wizard pages share one set of choices.
        /// </summary>
        private readonly InstallationSettings _settings = MainViewModel.Instance.Settings;

        [ObservableProperty]
        private string _installPath;

        [ObservableProperty]
        private bool _createDesktopShortcut;

        [ObservableProperty]
        private bool _createStartMenuShortcut;

        [ObservableProperty]
        private bool _setAsDefaultReader;

        // Approximate required space (~55 MB)
        private const long RequiredBytes = 55L * 1024 * 1024;

        /// <summary>
        /// Each of these getters queries the drive again, so the values follow the current path and
        /// disk state instead of a cached number.
        /// </summary>
        public string FreeDiskSpaceText => FormatFreeSpace(GetFreeDiskSpace(InstallPath));
        public bool HasEnoughSpace => GetFreeDiskSpace(InstallPath) >= RequiredBytes;
        public Visibility InsufficientSpaceVisibility =>
            HasEnoughSpace ? Visibility.Collapsed : Visibility.Visible;

        public IRelayCommand ChangePathCommand { get; }
        public IRelayCommand BackCommand { get; }
        public IRelayCommand NextCommand { get; }

        public LocationViewModel()
        {
            // Backing fields are set directly, so the OnXChanged hooks do not run here and nothing
            // is written back to the settings during construction.
            _installPath = _settings.InstallPath;
            _createDesktopShortcut = _settings.CreateDesktopShortcut;
            _createStartMenuShortcut = _settings.CreateStartMenuShortcut;
            _setAsDefaultReader = _settings.SetAsDefaultReader;

            ChangePathCommand = new RelayCommand(PickFolder);
            BackCommand = new RelayCommand(GoBack);
            NextCommand = new RelayCommand(GoToInstalling, () => HasEnoughSpace);
        }

        private void PickFolder()
        {
            var dialog = new Microsoft.Win32.OpenFolderDialog
            {
                Title = "Kies installatiemap",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
            };
            // ShowDialog returns a nullable bool, and cancelling leaves the path unchanged.
            // Picking C:\Tools becomes C:\Tools\Atlas PDF Reader.
            if (dialog.ShowDialog() == true)
                InstallPath = Path.Combine(dialog.FolderName, "Atlas PDF Reader");
        }

        private void GoBack() =>
            MainWindow.Current?.Navigate(typeof(WelcomePage));

        private void GoToInstalling() =>
            MainWindow.Current?.Navigate(typeof(InstallingPage));

        // ---- Disk space helpers ----

        private static long GetFreeDiskSpace(string path)
        {
            try
            {
                var root = Path.GetPathRoot(path);
                // A relative path gives an empty root and null gives null. Both count as unlimited
                // space, like any error below, so Next stays enabled.
                if (string.IsNullOrEmpty(root)) return long.MaxValue;
                return new DriveInfo(root).AvailableFreeSpace;
            }
            catch
            {
                return long.MaxValue; // can't determine → don't block
            }
        }

        private static string FormatFreeSpace(long bytes)
        {
            if (bytes == long.MaxValue) return "onbekend";
            const long gb = 1024L * 1024 * 1024;
            const long mb = 1024L * 1024;
            // For example, 2684354560 bytes is at least 1 GB and shows as 2.5 GB, while 524288000
            // bytes shows as 500 MB.
            return bytes >= gb
                ? $"{bytes / (double)gb:F1} GB beschikbaar"
                : $"{bytes / (double)mb:F0} MB beschikbaar";
        }

        // ---- Sync InstallPath → InstallationSettings and re-evaluate on path change ----

        partial void OnInstallPathChanged(string value)
        {
            _settings.InstallPath = value;
            OnPropertyChanged(nameof(FreeDiskSpaceText));
            OnPropertyChanged(nameof(HasEnoughSpace));
            OnPropertyChanged(nameof(InsufficientSpaceVisibility));
            // RelayCommand does not watch properties, so without this call the Next button would
            // keep its old enabled state after a path change.
            NextCommand.NotifyCanExecuteChanged();
        }

        partial void OnCreateDesktopShortcutChanged(bool value) => _settings.CreateDesktopShortcut = value;
        partial void OnCreateStartMenuShortcutChanged(bool value) => _settings.CreateStartMenuShortcut = value;
        partial void OnSetAsDefaultReaderChanged(bool value) => _settings.SetAsDefaultReader = value;
    }
}
