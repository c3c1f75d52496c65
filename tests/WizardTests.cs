/*
 * Checks the wizard's shared singletons. Switching language updates texts and step titles and
 * raises a change notification. Moving to a step updates every step's state and raises the
 * step-changed event.
 */
using AtlasPDFInstaller.ViewModels;

namespace AtlasPDFInstaller.Tests;

public class WizardTests
{
    [Fact]
    public void Language_English_ChangesTextsAndStepTitles()
    {
        var loc = LocalizationManager.Instance;
        // Starting from Dutch makes the later switch to English a real change.
        loc.Language = "nl";
        var steps = MainViewModel.Instance.Steps;
        var raised = false;
        loc.PropertyChanged += (_, _) => raised = true;

        loc.Language = "en";

        Assert.True(raised);
        Assert.Equal("Use for free", loc["Welcome_ContinueFree"]);
        Assert.Equal("Welcome", steps[0].Title);
        // An unknown key comes back as the key itself.
        Assert.Equal("Unknown_Key", loc["Unknown_Key"]);
        // Restores Dutch because the singleton outlives this test.
        loc.Language = "nl";
    }

    [Fact]
    public void GoToStep_MarksTheStepsAndRaisesCurrentStepChanged()
    {
        InstallationStep? raised = null;
        MainViewModel.Instance.CurrentStepChanged += step => raised = step;

        MainViewModel.Instance.GoToStep(InstallationStep.Installing);

        // Installing is the third step, so the two before it are completed and the last one is
        // still ahead.
        Assert.Equal(
            [StepState.Completed, StepState.Completed, StepState.Active, StepState.Future],
            MainViewModel.Instance.Steps.Select(step => step.State));
        Assert.Equal(InstallationStep.Installing, raised);
    }
}
