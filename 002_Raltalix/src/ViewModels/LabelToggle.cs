/*
 * Pairs a Label with an observable selection flag, so a list can bind a checkable label.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Raltalix.Core.Models;

namespace Raltalix.ViewModels;

public partial class LabelToggle : ObservableObject
{
    [ObservableProperty] private bool _isSelected;
    public Label Label { get; }
    public LabelToggle(Label label) => Label = label;
}
