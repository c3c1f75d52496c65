/*
 * Installs the application for the current user and removes it again, working only with per-user
 * folders and the HKEY_CURRENT_USER registry hive, so it needs no elevation. InstallAsync
 * validates the paths, stops running copies, clears the target folder and copies the files. It
 * then copies the running installer in as Uninstall.exe and, depending on the settings, adds
 * shortcuts and the PDF association, then writes the uninstall entry. UninstallAsync finds the
 * folder through the InstallLocation value that WriteUninstallEntry stored and undoes those steps.
 * The shared constants tie the two paths together, so a key or name changed in one place must
 * match in the other.
 */
using System.Diagnostics;
using System.IO;
using AtlasPDFInstaller.Models;
using Microsoft.Win32;

namespace AtlasPDFInstaller.Services;

/// <summary>
/// Installs Atlas PDF Reader per user (HKCU registration, no admin required).
/// Application files are copied into the install folder as-is.
/// </summary>
public sealed class InstallerService : IInstallerService
{
    /// <summary>
    /// Used as a process name to stop, as the folder name IsSafeInstallPath requires, as the Start
    /// Menu folder name and as the value name under RegisteredApplications.
    /// </summary>
    private const string AppName = "Atlas PDF Reader";
    /// <summary>
    /// Must exist in the source folder before anything is deleted. It is also the one Atlas value
    /// the OpenWithList cleanup keeps.
    /// </summary>
    private const string AppExecutable = "Atlas PDF Reader.exe";
    private const string AppVersion = "0.1.1";
    /// <summary>
    /// Written by WriteUninstallEntry and read back by ReadInstalledPath, so uninstalling without
    /// an explicit path depends on this exact key.
    /// </summary>
    private const string UninstallRegKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\AtlasPDFReader";
    /// <summary>
    /// Only ever deleted, in RemoveRegistryEntries; nothing in this class writes it.
    /// </summary>
    private const string ElectronBuilderUninstallRegKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\6fa57da2-ea26-5d18-ad10-9940c32cf40e";
    /// <summary>
    /// ProgID created under SOFTWARE\Classes and referenced by OpenWithProgids and the Capabilities
    /// FileAssociations value.
    /// </summary>
    private const string PdfProgId = "AtlasPDFReader.pdf";

    /// <summary>
    /// Shell notification used after the association and icon-cache changes; 0x08000000 is
    /// SHCNE_ASSOCCHANGED, and flags 0 with null items is the usual form for that event.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("shell32.dll")]
    private static extern void SHChangeNotify(int wEventId, int uFlags, IntPtr dwItem1, IntPtr dwItem2);

    /// <summary>
    /// Mutates the settings object: InstallPath and SourceDir are written back in normalized form.
    /// Each phase reports a fixed percentage, and cancellation is observed at the checks, delays,
    /// copy loop and Task.Run calls.
    /// </summary>
    public async Task InstallAsync(
        InstallationSettings settings,
        IProgress<(double Percent, string Status)> progress,
        CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        // Normalizing first means every later comparison sees the same form, e.g. "C:\Apps\Atlas
        // PDF Reader\" becomes "C:\Apps\Atlas PDF Reader".
        settings.InstallPath = NormalizeDirectoryPath(settings.InstallPath);
        if (!string.IsNullOrWhiteSpace(settings.SourceDir))
        {
            settings.SourceDir = NormalizeDirectoryPath(settings.SourceDir);
        }

        // Validation runs before any process is killed or any folder touched, so a rejected path
        // leaves the machine unchanged.
        ValidateInstallPath(settings.InstallPath);
        // Passes the installer's own path so it is not killed; other processes named like the app,
        // installer or Uninstall are terminated so their files can be replaced.
        StopAtlasProcesses(Process.GetCurrentProcess().MainModule?.FileName);

        // Without an explicit source, the files are expected next to the running installer.
        var sourceDir = !string.IsNullOrWhiteSpace(settings.SourceDir)
            ? settings.SourceDir
            : AppDomain.CurrentDomain.BaseDirectory;
        sourceDir = NormalizeDirectoryPath(sourceDir);
        // Throws when the source is not fully qualified or equals the install path
        // (case-insensitive).
        ValidateSourcePath(sourceDir, settings.InstallPath);

        // Empty when the main module path is unavailable; then no copied file is skipped and
        // InstallUninstaller does nothing.
        var selfExe = Process.GetCurrentProcess().MainModule?.FileName ?? string.Empty;
        var sourceMain = Path.Combine(sourceDir, AppExecutable);

        // Checked before the legacy cleanup and the deletion of the old install, so a missing
        // package never removes an existing installation.
        if (!File.Exists(sourceMain))
        {
            throw new FileNotFoundException(
                $"Applicatiebestanden niet gevonden. Zorg dat '{AppExecutable}' naast de installer staat, " +
                "of gebruik het volledige installatiepakket.",
                sourceMain);
        }

        // Both the source and target folders are passed as skips so the legacy cleanup cannot
        // delete the folder being copied from or into.
        RemoveLegacyInstallations(sourceDir, settings.InstallPath);

        // ---- Phase 1: clean previous install (5 %) ----
        if (Directory.Exists(settings.InstallPath))
        {
            progress.Report((3, "Vorige installatie verwijderen…"));
            await Task.Run(() =>
            {
                // Attributes are reset before each delete so read-only files can be removed; files
                // that still fail (e.g. locked) are left in place.
                foreach (var file in Directory.GetFiles(settings.InstallPath, "*", SearchOption.AllDirectories))
                {
                    try { File.SetAttributes(file, FileAttributes.Normal); File.Delete(file); }
                    catch { /* ignore locked files */ }
                }
                // If leftover files make the recursive delete fail, the folder stays and
                // CreateDirectory below simply reuses it.
                try { Directory.Delete(settings.InstallPath, true); }
                catch { /* directory may still have subfolders — will be recreated */ }
            }, ct);
            // Each delay is passed the token, so cancelling during a pause throws instead of
            // continuing.
            await Task.Delay(150, ct);
        }

        progress.Report((5, "Installatiemap aanmaken…"));
        Directory.CreateDirectory(settings.InstallPath);
        await Task.Delay(200, ct);

        // ---- Phase 2: copy all files (10 % – 70 %) ----
        progress.Report((10, "Bestanden kopiëren…"));

        // Compares full paths without a trailing separator, ignoring case. When they match,
        // copying is skipped and progress jumps to 65.
        if (string.Equals(
                Path.GetFullPath(sourceDir).TrimEnd(Path.DirectorySeparatorChar),
                Path.GetFullPath(settings.InstallPath).TrimEnd(Path.DirectorySeparatorChar),
                StringComparison.OrdinalIgnoreCase))
        {
            progress.Report((65, "Bestanden al op de juiste locatie."));
            await Task.Delay(300, ct);
        }
        else
        {
            // The installer's own executable is passed as the skip file so it is not copied under
            // its own name; it is copied separately as Uninstall.exe.
            await CopyDirectoryAsync(sourceDir, settings.InstallPath, selfExe, progress, ct);
        }

        ct.ThrowIfCancellationRequested();
        progress.Report((70, "Bestanden gekopieerd."));

        // The copied installer is what the registry UninstallString later launches with
        // --uninstall.
        InstallUninstaller(settings.InstallPath, selfExe);
        await Task.Delay(200, ct);

        // Target for both shortcuts, the association commands and the uninstall DisplayIcon.
        var exePath = Path.Combine(settings.InstallPath, AppExecutable);

        // ---- Phase 3: desktop shortcut (75 %) ----
        if (settings.CreateDesktopShortcut)
        {
            progress.Report((75, "Bureaubladsnelkoppeling aanmaken…"));
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            var link = Path.Combine(desktop, "Atlas PDF Reader.lnk");
            // CreateShortcut swallows its own failures, so a missing COM shell only means no
            // shortcut.
            CreateShortcut(link, exePath, settings.InstallPath, "Open Atlas PDF Reader");
            await Task.Delay(150, ct);
        }

        // ---- Phase 4: Start Menu shortcut (80 %) ----
        if (settings.CreateStartMenuShortcut)
        {
            progress.Report((80, "Startmenusnelkoppeling aanmaken…"));
            var smDir = GetStartMenuDirectory();
            // Created first because the shortcut is saved straight into this per-app Programs
            // subfolder.
            Directory.CreateDirectory(smDir);
            var link = Path.Combine(smDir, "Atlas PDF Reader.lnk");
            CreateShortcut(link, exePath, settings.InstallPath, "Open Atlas PDF Reader");
            await Task.Delay(150, ct);
        }

        // ---- Phase 5: default PDF app (87 %) ----
        if (settings.SetAsDefaultReader)
        {
            progress.Report((87, "Bestandsassociaties registreren…"));
            // Best-effort: any registry error inside is caught, so installation continues without
            // the association.
            RegisterPdfAssociation(exePath);
            await Task.Delay(200, ct);
        }

        // ---- Phase 6: uninstall entry (94 %) ----
        progress.Report((94, "Verwijderingsinformatie opslaan…"));
        // Written regardless of the shortcut and association options, so every install can be
        // removed from the system's app list.
        WriteUninstallEntry(settings.InstallPath, exePath);
        await Task.Delay(150, ct);

        // ---- Phase 7: clear icon cache (100 %) ----
        await Task.Run(() =>
        {
            try
            {
                // Per-user Explorer cache folder under LocalApplicationData.
                var iconCacheDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Microsoft", "Windows", "Explorer");
                if (Directory.Exists(iconCacheDir))
                {
                    // Deleting the cached icon and thumbnail databases lets the new icon show;
                    // files in use just fail and are skipped.
                    foreach (var f in Directory.GetFiles(iconCacheDir, "iconcache_*.db"))
                        try { File.Delete(f); } catch { }
                    foreach (var f in Directory.GetFiles(iconCacheDir, "thumbcache_*.db"))
                        try { File.Delete(f); } catch { }
                }
                // Any failure in this phase is swallowed, so the install still reports 100
                // percent.
                SHChangeNotify(0x08000000, 0x0000, IntPtr.Zero, IntPtr.Zero);
            }
            catch { }
        }, ct);

        progress.Report((100, "Installatie voltooid!"));
    }

    /// <summary>Removes the per-user install (called by Uninstall.exe or from Programs in Settings).</summary>
    public static async Task UninstallAsync(string? installPath = null)
    {
        // The running executable is both exempt from killing and kept while files are deleted,
        // since a running image cannot be removed.
        var currentExe = Process.GetCurrentProcess().MainModule?.FileName ?? string.Empty;
        StopAtlasProcesses(currentExe);

        // Without an argument the stored InstallLocation is used as read. A supplied path is
        // normalized first.
        installPath = string.IsNullOrWhiteSpace(installPath)
            ? ReadInstalledPath()
            : NormalizeDirectoryPath(installPath);

        // With no usable or safe path, only registry entries and legacy folders are removed and no
        // folder from the argument or registry is deleted.
        if (string.IsNullOrWhiteSpace(installPath) || !IsSafeInstallPath(installPath))
        {
            RemoveRegistryEntries();
            RemoveLegacyInstallations();
            return;
        }

        await Task.Run(() =>
        {
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            DeleteShortcutIfExists(Path.Combine(desktop, "Atlas PDF Reader.lnk"));

            var startMenu = GetStartMenuDirectory();
            DeleteShortcutIfExists(Path.Combine(startMenu, "Atlas PDF Reader.lnk"));
            // Removes the Start Menu folder only if the shortcut deletion left it empty.
            TryDeleteDirectory(startMenu);

            RemoveRegistryEntries();
            // Files are deleted before the delayed folder cleanup is started, so only the running
            // executable and empty folders remain for it.
            DeleteInstallFilesExceptCurrent(installPath, currentExe);
            // The detached command outlives this process and removes the folder, including the
            // running Uninstall.exe, after a short wait.
            ScheduleDirectoryCleanup(installPath);
            // Called without skips, so both legacy folders are removed even if one of them was the
            // install folder.
            RemoveLegacyInstallations();
        });
    }

    /// <summary>
    /// Copies the running installer into the install folder as Uninstall.exe; it does nothing when
    /// its own path is unknown or missing.
    /// </summary>
    private static void InstallUninstaller(string installPath, string selfExe)
    {
        if (string.IsNullOrWhiteSpace(selfExe) || !File.Exists(selfExe))
        {
            return;
        }

        var dest = Path.Combine(installPath, "Uninstall.exe");
        // When the installer already runs as that Uninstall.exe, copying it onto itself is
        // skipped.
        if (string.Equals(selfExe, dest, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        File.Copy(selfExe, dest, overwrite: true);
    }

    /// <summary>
    /// Returns null when the key is missing, the value is not a string, or reading throws.
    /// </summary>
    private static string? ReadInstalledPath()
    {
        try
        {
            using var uninstall = Registry.CurrentUser.OpenSubKey(UninstallRegKey);
            return uninstall?.GetValue("InstallLocation") as string;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Each key is deleted independently and missing keys are ignored, so a partial earlier
    /// uninstall does not stop the rest.
    /// </summary>
    private static void RemoveRegistryEntries()
    {
        TryDeleteRegistryTree(Registry.CurrentUser, UninstallRegKey);
        TryDeleteRegistryTree(Registry.CurrentUser, ElectronBuilderUninstallRegKey);
        TryDeleteRegistryTree(Registry.CurrentUser, @"SOFTWARE\Classes\AtlasPDFReader.pdf");
        TryDeleteRegistryTree(Registry.CurrentUser, @"SOFTWARE\Classes\Applications\Atlas PDF Reader.exe");
        TryDeleteRegistryTree(Registry.CurrentUser, @"SOFTWARE\Atlas PDF Reader");
        try
        {
            // Removes the value RegisterPdfAssociation added, which points to the Capabilities key
            // deleted above.
            using var reg = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\RegisteredApplications", writable: true);
            reg?.DeleteValue(AppName, throwOnMissingValue: false);
        }
        catch { }
    }

    /// <summary>
    /// Finds processes by name for the app, the installer and the uninstaller, and kills each one
    /// except the one at exceptPath.
    /// </summary>
    private static void StopAtlasProcesses(string? exceptPath = null)
    {
        foreach (var process in new[] { AppName, "AtlasPDFInstaller", "Uninstall" }.SelectMany(Process.GetProcessesByName))
        {
            try
            {
                // If reading a process's path throws, the catch skips that process rather than
                // killing it blindly.
                var path = process.MainModule?.FileName ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(exceptPath) &&
                    string.Equals(path, exceptPath, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Kills the whole process tree and waits up to 3000 ms for exit so the files are
                // released before deletion.
                process.Kill(entireProcessTree: true);
                process.WaitForExit(3000);
            }
            catch { }
            finally
            {
                // Every Process object from GetProcessesByName is disposed, including the skipped
                // ones.
                try { process.Dispose(); }
                catch { }
            }
        }
    }

    /// <summary>
    /// Skip paths are normalized the same way as the legacy paths, so "X\" and "X" compare equal.
    /// </summary>
    private static void RemoveLegacyInstallations(params string[] skipPaths)
    {
        var normalizedSkips = skipPaths
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .Select(NormalizeDirectoryPath)
            .ToArray();

        foreach (var legacyPath in GetLegacyInstallPaths())
        {
            var normalizedPath = NormalizeDirectoryPath(legacyPath);
            if (normalizedSkips.Any(skip => string.Equals(skip, normalizedPath, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }

            TryDeleteDirectoryRecursive(normalizedPath);
        }
    }

    /// <summary>
    /// Two fixed folders under LocalApplicationData\Programs; the second has the app's name, so it
    /// can match the current install folder.
    /// </summary>
    private static IEnumerable<string> GetLegacyInstallPaths()
    {
        var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        yield return Path.Combine(localAppData, "Programs", "atlas-pdf");
        yield return Path.Combine(localAppData, "Programs", AppName);
    }

    /// <summary>
    /// Deletes files, then subfolders deepest first, then the root, ignoring every error, so
    /// anything locked is simply left behind.
    /// </summary>
    private static void TryDeleteDirectoryRecursive(string path)
    {
        try
        {
            if (!Directory.Exists(path)) return;

            foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                try { File.SetAttributes(file, FileAttributes.Normal); File.Delete(file); }
                catch { }
            }

            // A child's full path is always longer than its parent's, so sorting by length
            // descending empties "X\a\b" before "X\a".
            foreach (var directory in Directory.GetDirectories(path, "*", SearchOption.AllDirectories)
                                               .OrderByDescending(item => item.Length))
            {
                TryDeleteDirectory(directory);
            }

            // Non-recursive delete fails, and is ignored, if anything is still left inside.
            Directory.Delete(path, recursive: false);
        }
        catch { }
    }

    /// <summary>
    /// Removes every file except the running executable, then any subfolders that ended up empty,
    /// deepest first.
    /// </summary>
    private static void DeleteInstallFilesExceptCurrent(string installPath, string currentExe)
    {
        foreach (var file in Directory.GetFiles(installPath, "*", SearchOption.AllDirectories))
        {
            // The comparison is a plain string match, so it relies on both paths having the same
            // form.
            if (string.Equals(file, currentExe, StringComparison.OrdinalIgnoreCase)) continue;
            try { File.SetAttributes(file, FileAttributes.Normal); File.Delete(file); }
            catch { }
        }

        foreach (var dir in Directory.GetDirectories(installPath, "*", SearchOption.AllDirectories)
                                     .OrderByDescending(path => path.Length))
        {
            TryDeleteDirectory(dir);
        }
    }

    private static void ScheduleDirectoryCleanup(string installPath)
    {
        // The path is embedded in double quotes on the cmd command line, so a quote inside it
        // would break the argument; cleanup is skipped then.
        if (installPath.Contains('"'))
        {
            return;
        }

        try
        {
            // The hidden cmd waits about two seconds, then removes the folder tree quietly; if
            // starting it fails, the folder stays.
            Process.Start(new ProcessStartInfo("cmd.exe")
            {
                Arguments = $"/c timeout /t 2 /nobreak > nul & rmdir /s /q \"{installPath}\"",
                CreateNoWindow = true,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
            });
        }
        catch { }
    }

    private static void DeleteShortcutIfExists(string path)
    {
        try
        {
            if (File.Exists(path)) File.Delete(path);
        }
        catch { }
    }

    /// <summary>
    /// Deletes only a folder that exists and is empty; anything else, or any error, leaves it.
    /// </summary>
    private static void TryDeleteDirectory(string path)
    {
        try
        {
            if (Directory.Exists(path) && !Directory.EnumerateFileSystemEntries(path).Any())
            {
                Directory.Delete(path);
            }
        }
        catch { }
    }

    /// <summary>
    /// A missing subkey is tolerated, and other errors such as access denied are swallowed.
    /// </summary>
    private static void TryDeleteRegistryTree(RegistryKey root, string subKey)
    {
        try { root.DeleteSubKeyTree(subKey, throwOnMissingSubKey: false); }
        catch { }
    }

    /// <summary>
    /// Per-user Start Menu Programs subfolder named after the app, shared by install and uninstall.
    /// </summary>
    private static string GetStartMenuDirectory()
    {
        var startMenu = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
        return Path.Combine(startMenu, "Programs", AppName);
    }

    /// <summary>
    /// Expands environment variables, makes the path absolute and trims trailing separators of
    /// either kind, e.g. "%LOCALAPPDATA%\Programs\Atlas PDF Reader\" becomes a full path with no
    /// trailing backslash.
    /// </summary>
    private static string NormalizeDirectoryPath(string path)
    {
        return Path.GetFullPath(Environment.ExpandEnvironmentVariables(path))
                   .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }

    private static void ValidateInstallPath(string installPath)
    {
        if (!IsSafeInstallPath(installPath))
        {
            throw new InvalidOperationException("Kies een veilige installatiemap voor Atlas PDF Reader.");
        }
    }

    /// <summary>
    /// A path is accepted only if it is fully qualified, its last segment equals AppName, it is not
    /// a drive root and it is not one of the listed system or profile folders.
    /// </summary>
    private static bool IsSafeInstallPath(string installPath)
    {
        if (string.IsNullOrWhiteSpace(installPath) || !Path.IsPathFullyQualified(installPath))
        {
            return false;
        }

        var normalized = NormalizeDirectoryPath(installPath);
        // For example "D:\Tools\Atlas PDF Reader" passes this check, while "D:\Tools" fails.
        var folderName = Path.GetFileName(normalized);
        if (!folderName.Equals(AppName, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // The root is trimmed the same way as the path so "C:" and "C:\" compare equal.
        var root = Path.GetPathRoot(normalized)?.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                   ?? string.Empty;
        if (normalized.Equals(root, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Empty results from GetFolderPath are dropped before normalizing, so an unavailable
        // special folder blocks nothing.
        var blockedRoots = new[]
        {
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            Environment.GetFolderPath(Environment.SpecialFolder.Windows),
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
        }
        .Where(path => !string.IsNullOrWhiteSpace(path))
        .Select(NormalizeDirectoryPath);

        return blockedRoots.All(blocked => !normalized.Equals(blocked, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Both arguments are expected already normalized, since the equality check is a plain
    /// case-insensitive string match.
    /// </summary>
    private static void ValidateSourcePath(string sourceDir, string installPath)
    {
        if (!Path.IsPathFullyQualified(sourceDir))
        {
            throw new InvalidOperationException("Installatiebron is ongeldig.");
        }

        if (string.Equals(sourceDir, installPath, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Installatiebron en installatiemap mogen niet hetzelfde zijn.");
        }
    }

    // ---------------------------------------------------------------
    // File-level copy with fine-grained progress (10 % – 65 %)
    // ---------------------------------------------------------------
    private static async Task CopyDirectoryAsync(
        string sourceDir,
        string destDir,
        string skipFile,
        IProgress<(double Percent, string Status)> progress,
        CancellationToken ct)
    {
        // Ensures the destination exists even when the source has no files.
        Directory.CreateDirectory(destDir);

        // The file list is taken once up front, and its count is the divisor for progress.
        var allFiles = Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories);
        var total = allFiles.Length;
        var copied = 0;

        foreach (var srcFile in allFiles)
        {
            ct.ThrowIfCancellationRequested();

            // A skipped file still counts as copied, so the last report still reaches 65 percent.
            if (string.Equals(srcFile, skipFile, StringComparison.OrdinalIgnoreCase))
            {
                copied++;
                continue;
            }

            // Recreates each file's relative location under the destination, creating intermediate
            // folders as needed.
            var relativePath = Path.GetRelativePath(sourceDir, srcFile);
            var destFile = Path.Combine(destDir, relativePath);
            var destDirPath = Path.GetDirectoryName(destFile);
            if (destDirPath != null) Directory.CreateDirectory(destDirPath);

            // Both streams are scoped to one loop iteration and closed before the next file; the
            // destination is created or truncated.
            await using var srcStream = new FileStream(srcFile, FileMode.Open, FileAccess.Read,
                                                       FileShare.Read, 81920, useAsync: true);
            await using var destStream = new FileStream(destFile, FileMode.Create, FileAccess.Write,
                                                        FileShare.None, 81920, useAsync: true);
            await srcStream.CopyToAsync(destStream, ct);
            copied++;

            // Maps progress into 10 to 65 percent, e.g. with 20 files after 5 copied: 10 + 5/20 ×
            // 55 = 23.75. With no files the loop never runs, so there is no division by zero.
            var pct = 10.0 + copied / (double)total * 55.0;
            progress.Report((pct, $"Kopiëren: {Path.GetFileName(srcFile)}"));
        }
    }

    // ---------------------------------------------------------------
    // Shortcut creation via WScript.Shell COM
    // ---------------------------------------------------------------
    private static void CreateShortcut(
        string shortcutPath,
        string targetPath,
        string workingDirectory,
        string description)
    {
        // Creates the shortcut through the late-bound WScript.Shell COM object; if the ProgID or
        // instance is unavailable, or any call throws, it returns without a shortcut.
        try
        {
            var shellType = Type.GetTypeFromProgID("WScript.Shell");
            if (shellType is null) return;

            dynamic? shell = Activator.CreateInstance(shellType);
            if (shell is null) return;

            dynamic shortcut = shell.CreateShortcut(shortcutPath);
            shortcut.TargetPath = targetPath;
            shortcut.WorkingDirectory = workingDirectory;
            shortcut.Description = description;
            // Uses the first icon embedded in the target executable.
            shortcut.IconLocation = $"{targetPath},0";
            shortcut.Save();
        }
        catch
        {
            // Shortcut creation failure is non-fatal.
        }
    }

    // ---------------------------------------------------------------
    // Default PDF reader registration (per-user classes and capabilities).
    // ---------------------------------------------------------------
    private static void RegisterPdfAssociation(string exePath)
    {
        // Steps run in order inside one try, so an error partway stops the remaining registrations
        // silently.
        try
        {
            // Remove other per-extension entries so this ProgID is preferred.
            using (var pdfExt = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Classes\.pdf", writable: true))
            {
                if (pdfExt is not null)
                {
                    // A default value naming another ProgID is deleted. The .pdf default is not
                    // set to this ProgID here.
                    var defaultVal = pdfExt.GetValue(string.Empty) as string ?? "";
                    if (!string.IsNullOrEmpty(defaultVal) && !defaultVal.Equals(PdfProgId, StringComparison.OrdinalIgnoreCase))
                    {
                        try { pdfExt.DeleteValue(string.Empty); } catch { }
                    }
                }
            }

            using (var openWithProgids = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Classes\.pdf\OpenWithProgids", writable: true))
            {
                if (openWithProgids is not null)
                {
                    // Removes every other ProgID listed for .pdf, leaving only this one.
                    foreach (var name in openWithProgids.GetValueNames())
                    {
                        if (!name.Equals(PdfProgId, StringComparison.OrdinalIgnoreCase))
                        {
                            try { openWithProgids.DeleteValue(name); } catch { }
                        }
                    }
                }
            }

            using (var mruList = Registry.CurrentUser.OpenSubKey(
                       @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.pdf\OpenWithList",
                       writable: true))
            {
                if (mruList is not null)
                {
                    foreach (var name in mruList.GetValueNames())
                    {
                        // The MRUList ordering value is kept. Entries mentioning Atlas other than
                        // the exact executable name are removed.
                        if (name == "MRUList")
                        {
                            continue;
                        }

                        var value = mruList.GetValue(name) as string ?? "";
                        if (value.Contains("Atlas", StringComparison.OrdinalIgnoreCase) &&
                            !value.Equals(AppExecutable, StringComparison.OrdinalIgnoreCase))
                        {
                            try { mruList.DeleteValue(name); } catch { }
                        }
                    }
                }
            }

            // Defines the ProgID with an open command that passes the file as "%1" and an icon
            // from the executable.
            using (var progId = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Classes\AtlasPDFReader.pdf", writable: true))
            {
                progId.SetValue(string.Empty, "PDF Document");
                using (var shell = progId.CreateSubKey(@"shell\open\command"))
                {
                    shell.SetValue(string.Empty, $"\"{exePath}\" \"%1\"");
                }
                using (var icon = progId.CreateSubKey("DefaultIcon"))
                {
                    icon.SetValue(string.Empty, $"\"{exePath}\",0");
                }
            }

            // Re-creates the key if it was missing and lists this ProgID for .pdf.
            using (var openWithProgids = Registry.CurrentUser.CreateSubKey(
                       @"SOFTWARE\Classes\.pdf\OpenWithProgids", writable: true))
            {
                // REG_NONE entry marks ProgID as supporting .pdf.
                openWithProgids.SetValue(PdfProgId, Array.Empty<byte>(), RegistryValueKind.None);
            }

            // Registers the executable under Applications with the same open command and icon as
            // the ProgID.
            using (var appKey = Registry.CurrentUser.CreateSubKey(
                       @"SOFTWARE\Classes\Applications\Atlas PDF Reader.exe", writable: true))
            {
                appKey.SetValue("FriendlyAppName", AppName);
                using (var iconKey = appKey.CreateSubKey("DefaultIcon"))
                {
                    iconKey.SetValue(string.Empty, $"\"{exePath}\",0");
                }
                using (var shell = appKey.CreateSubKey(@"shell\open\command"))
                {
                    shell.SetValue(string.Empty, $"\"{exePath}\" \"%1\"");
                }
            }

            // Capabilities maps .pdf to the ProgID; RegisteredApplications below points to this
            // path so the system can offer the app as a default.
            var capabilitiesPath = @"SOFTWARE\Atlas PDF Reader\Capabilities";
            using (var capabilities = Registry.CurrentUser.CreateSubKey(capabilitiesPath, writable: true))
            {
                capabilities.SetValue("ApplicationDescription", "Atlas PDF Reader — snelle PDF-lezer");
                capabilities.SetValue("ApplicationName", AppName);
                using (var fileAssoc = capabilities.CreateSubKey("FileAssociations"))
                {
                    fileAssoc.SetValue(".pdf", PdfProgId);
                }
            }

            using (var registeredApps = Registry.CurrentUser.CreateSubKey(
                @"SOFTWARE\RegisteredApplications", writable: true))
            {
                registeredApps.SetValue(AppName, capabilitiesPath);
            }

            // Tells the shell that associations changed so the new registration is picked up.
            SHChangeNotify(0x08000000, 0, IntPtr.Zero, IntPtr.Zero);
        }
        catch
        {
            // Association registration is best-effort.
        }
    }

    // ---------------------------------------------------------------
    // Uninstall registry entry (HKCU — no admin needed)
    // ---------------------------------------------------------------
    private static void WriteUninstallEntry(string installPath, string exePath)
    {
        try
        {
            var uninstallExe = Path.Combine(installPath, "Uninstall.exe");

            // For example "C:\Apps\Atlas PDF Reader\Uninstall.exe" --uninstall --install-path
            // "C:\Apps\Atlas PDF Reader"; the same string is used for the quiet uninstall.
            var uninstallString = $"\"{uninstallExe}\" --uninstall --install-path \"{installPath}\"";

            using var key = Registry.CurrentUser.CreateSubKey(UninstallRegKey, writable: true);
            key.SetValue("DisplayName", AppName);
            key.SetValue("DisplayVersion", AppVersion);
            key.SetValue("Publisher", "Atlas PDF");
            // ReadInstalledPath reads this value when the uninstaller is run without a path.
            key.SetValue("InstallLocation", installPath);
            key.SetValue("UninstallString", uninstallString);
            key.SetValue("QuietUninstallString", uninstallString);
            key.SetValue("DisplayIcon", $"\"{exePath}\",0");
            // DWORD flags that hide modify and repair options; EstimatedSize is in kilobytes, so
            // 50000 is about 49 MB.
            key.SetValue("NoModify", 1, RegistryValueKind.DWord);
            key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
            key.SetValue("EstimatedSize", 50000, RegistryValueKind.DWord);
        }
        catch
        {
            // Uninstall entry failure is non-fatal.
        }
    }
}
