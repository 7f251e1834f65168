/*
 * Shared base that gives view models property change notification through ObservableObject.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Funkbruecke.App.ViewModels;

public abstract class ViewModelBase : ObservableObject
{
}
