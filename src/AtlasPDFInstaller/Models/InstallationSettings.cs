/*
 * Holds the choices the installer acts on, with defaults applied before the user changes anything.
 */
using System.IO;

namespace AtlasPDFInstaller.Models;

public class InstallationSettings
{
    /// <summary>
    /// Defaults to an Atlas PDF Reader folder under the user's local application data folder.
    /// </summary>
    public string InstallPath { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Atlas PDF Reader");
    public string? SourceDir { get; set; }
    public bool HasAccount { get; set; }
    public bool CreateDesktopShortcut { get; set; } = true;
    public bool CreateStartMenuShortcut { get; set; } = true;
    public bool SetAsDefaultReader { get; set; }
    public bool LaunchAfterInstall { get; set; } = true;
    public bool OpenProPage { get; set; }
}
