/*
 * Runs the installer service end to end against the real file system and the current user's
 * registry hive. Each test gets its own temporary root, builds a small fake source tree in it, and
 * installs from there. It then checks the copied files, the registry entries and the reported
 * progress, or uninstalls and checks what is left. Dispose deletes the temporary root with
 * everything installed into it.
 */
using AtlasPDFInstaller.Models;
using AtlasPDFInstaller.Services;
using Microsoft.Win32;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AtlasPDFInstaller.Tests;

public sealed class InstallerServiceTests : IDisposable
{
    private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\AtlasPDFReader";
    private const string ProgIdKey = @"SOFTWARE\Classes\AtlasPDFReader.pdf";

    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets a fresh directory.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("atlas-").FullName;
    /// <summary>
    /// Every progress percentage reported during an install, in order. The first test checks only
    /// the last one.
    /// </summary>
    private readonly List<double> _percents = [];
    private string InstallPath => Path.Combine(_root, "Atlas PDF Reader");

    public void Dispose() => Directory.Delete(_root, recursive: true);

    /// <summary>
    /// Builds the smallest tree an install should copy: the main executable and resources/app.asar.
    /// The short marker contents are read back after copying.
    /// </summary>
    private string MakeSource()
    {
        var source = Path.Combine(_root, "source");
        Directory.CreateDirectory(Path.Combine(source, "resources"));
        File.WriteAllText(Path.Combine(source, "resources", "app.asar"), "app");
        File.WriteAllText(Path.Combine(source, "Atlas PDF Reader.exe"), "exe");
        return source;
    }

    private Task InstallAsync(string source, string installPath)
    {
        IInstallerService service = new InstallerService();
        var settings = new InstallationSettings { InstallPath = installPath, SourceDir = source, SetAsDefaultReader = true };
        return service.InstallAsync(settings, new PercentRecorder(_percents));
    }

    /// <summary>
    /// Keeps only the percentage and drops the status text.
    /// </summary>
    private sealed class PercentRecorder(List<double> percents) : IProgress<(double Percent, string Status)>
    {
        public void Report((double Percent, string Status) value) => percents.Add(value.Percent);
    }

    [Fact]
    public async Task Install_CopiesTheAppAndWritesTheUninstallEntryAndPdfOpenCommand()
    {
        await InstallAsync(MakeSource(), InstallPath);

        var exe = Path.Combine(InstallPath, "Atlas PDF Reader.exe");
        var uninstallExe = Path.Combine(InstallPath, "Uninstall.exe");
        Assert.Equal("exe", File.ReadAllText(exe));
        Assert.Equal("app", File.ReadAllText(Path.Combine(InstallPath, "resources", "app.asar")));
        Assert.True(File.Exists(uninstallExe));
        Assert.Equal(100, _percents[^1]);

        using var entry = Registry.CurrentUser.OpenSubKey(UninstallKey)!;
        Assert.Equal(InstallPath, entry.GetValue("InstallLocation"));
        // Both paths are quoted so the spaces in the install folder name survive as single
        // arguments.
        Assert.Equal($"\"{uninstallExe}\" --uninstall --install-path \"{InstallPath}\"", entry.GetValue("UninstallString"));
        using var open = Registry.CurrentUser.OpenSubKey(ProgIdKey + @"\shell\open\command")!;
        // The open command sits in the key's default (unnamed) value, with %1 standing for the
        // opened file.
        Assert.Equal($"\"{exe}\" \"%1\"", open.GetValue(string.Empty));
    }

    [Fact]
    public async Task Uninstall_WithInstallPath_RemovesTheInstalledFiles()
    {
        await InstallAsync(MakeSource(), InstallPath);

        await InstallerService.UninstallAsync(InstallPath);

        Assert.Empty(Directory.EnumerateFileSystemEntries(InstallPath));
    }

    [Fact]
    public async Task Uninstall_WithoutPath_FindsTheInstallThroughItsUninstallEntry()
    {
        await InstallAsync(MakeSource(), InstallPath);

        // With no path given, the location must come from the uninstall entry written at install.
        // Afterwards that entry and the file association key must both be gone.
        await InstallerService.UninstallAsync();

        Assert.Empty(Directory.EnumerateFileSystemEntries(InstallPath));
        Assert.Null(Registry.CurrentUser.OpenSubKey(UninstallKey));
        Assert.Null(Registry.CurrentUser.OpenSubKey(ProgIdKey));
    }

    [Fact]
    public async Task PathsThatAreNotAnAtlasInstall_AreRefusedOrLeftAlone()
    {
        var source = MakeSource();
        await InstallAsync(source, InstallPath);
        // From here on the source lacks its main executable, which the checks below rely on.
        File.Delete(Path.Combine(source, "Atlas PDF Reader.exe"));

        // With the same incomplete source, a fresh folder is rejected with
        // InvalidOperationException. Installing over the existing install fails with
        // FileNotFoundException, and the already-installed executable stays in place.
        await Assert.ThrowsAsync<InvalidOperationException>(() => InstallAsync(source, Path.Combine(_root, "Other")));
        await Assert.ThrowsAsync<FileNotFoundException>(() => InstallAsync(source, InstallPath));
        Assert.True(File.Exists(Path.Combine(InstallPath, "Atlas PDF Reader.exe")));

        // The source folder is not an install, so uninstalling it must leave its files untouched.
        await InstallerService.UninstallAsync(source);
        Assert.True(File.Exists(Path.Combine(source, "resources", "app.asar")));
    }
}
