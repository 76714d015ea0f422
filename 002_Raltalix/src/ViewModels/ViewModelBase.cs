using CommunityToolkit.Mvvm.ComponentModel;

namespace Raltalix.ViewModels;

/// <summary>
/// Base dos ViewModels da interface (MVVM Toolkit).
/// </summary>
public abstract class ViewModelBase : ObservableObject;
