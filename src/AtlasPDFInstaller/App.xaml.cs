/*
 * Chooses one of two startup modes. If any argument is --uninstall or /S (case-insensitive), it
 * blocks until the uninstall finishes and then shuts down without a window. Otherwise it stores an
 * optional --from-nsis value as the settings source directory and shows the main window.
 */
using System;
using System.Linq;
using System.Windows;

namespace AtlasPDFInstaller;

public partial class App : Application
{
    private void App_Startup(object sender, StartupEventArgs e)
    {
        var args = e.Args;

        if (args.Any(arg =>
                string.Equals(arg, "--uninstall", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(arg, "/S", StringComparison.OrdinalIgnoreCase)))
        {
            string? installDir = null;
            // The loop stops before the last argument so args[i + 1] always exists; a trailing
            // --install-path with no value leaves installDir null.
            for (var i = 0; i < args.Length - 1; i++)
            {
                if (string.Equals(args[i], "--install-path", StringComparison.OrdinalIgnoreCase))
                {
                    installDir = args[i + 1];
                    break;
                }
            }
            Task.Run(() => Services.InstallerService.UninstallAsync(installDir)).GetAwaiter().GetResult();
            Shutdown();
            return;
        }

        for (var i = 0; i < args.Length - 1; i++)
        {
            if (string.Equals(args[i], "--from-nsis", StringComparison.OrdinalIgnoreCase))
            {
                ViewModels.MainViewModel.Instance.Settings.SourceDir = args[i + 1];
                break;
            }
        }

        var window = new MainWindow();
        window.Show();
    }
}
