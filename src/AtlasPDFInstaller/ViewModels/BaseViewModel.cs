/*
 * Base type for the installer's view models, giving them property-change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AtlasPDFInstaller.ViewModels;

public abstract class BaseViewModel : ObservableObject
{
    protected BaseViewModel() {}
}
