/*
 * Installs from given settings, reporting percent and status text and allowing cancellation.
 */
using AtlasPDFInstaller.Models;

namespace AtlasPDFInstaller.Services;

public interface IInstallerService
{
    Task InstallAsync(
        InstallationSettings settings,
        IProgress<(double Percent, string Status)> progress,
        CancellationToken ct = default);
}
