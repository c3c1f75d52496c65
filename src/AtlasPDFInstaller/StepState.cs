/*
 * The states a wizard step can be in: done, current, or still ahead.
 */
namespace AtlasPDFInstaller;

public enum StepState
{
    Completed,
    Active,
    Future
}
