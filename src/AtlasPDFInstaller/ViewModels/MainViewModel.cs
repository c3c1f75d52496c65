/*
 * Holds the app-wide wizard state: the shared installation settings, the current step, and the
 * four sidebar entries. The entries take their titles from the localization manager and reload
 * them on any of its property changes. GoToStep moves the wizard by updating the step, then every
 * sidebar state, then raising CurrentStepChanged.
 */
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using AtlasPDFInstaller.Models;

namespace AtlasPDFInstaller.ViewModels
{
    public partial class MainViewModel : ObservableObject
    {
        /// <summary>
        /// Lazy defers construction to the first Instance read and, in its default mode, runs the
        /// factory only once across threads. The private constructor keeps this the only instance.
        /// </summary>
        private static readonly Lazy<MainViewModel> _instance = new(() => new MainViewModel());
        public static MainViewModel Instance => _instance.Value;

        public InstallationSettings Settings { get; } = new();

        [ObservableProperty]
        private InstallationStep _currentStep = InstallationStep.Welcome;

        public ObservableCollection<StepItemViewModel> Steps { get; } = [];

        public event Action<InstallationStep>? CurrentStepChanged;

        private MainViewModel()
        {
            var loc = LocalizationManager.Instance;

            // Initialize sidebar steps directly (values are already loaded by LocalizationManager constructor)
            Steps.Add(new StepItemViewModel { Number = 1, Title = loc["Step_Welcome"],    State = StepState.Active });
            Steps.Add(new StepItemViewModel { Number = 2, Title = loc["Step_Location"],   State = StepState.Future });
            Steps.Add(new StepItemViewModel { Number = 3, Title = loc["Step_Installing"], State = StepState.Future });
            Steps.Add(new StepItemViewModel { Number = 4, Title = loc["Step_Finished"],   State = StepState.Future });

            // Re-translate sidebar step labels when language changes
            loc.PropertyChanged += (_, _) =>
            {
                Steps[0].Title = loc["Step_Welcome"];
                Steps[1].Title = loc["Step_Location"];
                Steps[2].Title = loc["Step_Installing"];
                Steps[3].Title = loc["Step_Finished"];
            };
        }

        public void GoToStep(InstallationStep step)
        {
            CurrentStep = step;
            // Compares the step's integer value with each list index. For value 2, entries 0 and 1
            // become Completed, entry 2 becomes Active and entry 3 becomes Future.
            int active = (int)step;
            for (int i = 0; i < Steps.Count; i++)
                Steps[i].State = i < active  ? StepState.Completed
                               : i == active ? StepState.Active
                               :               StepState.Future;
            // This event fires on every call, even when the step is unchanged, whereas the
            // generated CurrentStep setter only notifies on a real change.
            CurrentStepChanged?.Invoke(step);
        }
    }

    public partial class StepItemViewModel : ObservableObject
    {
        [ObservableProperty]
        private string _title = string.Empty;

        [ObservableProperty]
        private StepState _state = StepState.Future;

        public int Number { get; init; }
    }
}
