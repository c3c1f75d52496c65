/*
 * Names the installer's four steps; their values run 0 to 3 in order.
 */
namespace AtlasPDFInstaller;

public enum InstallationStep
{
    Welcome,
    Location,
    Installing,
    Finished
}
