/*
 * Wraps a board automation as a list row whose switch reports each change to the owner's callback.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Raltalix.Core.Automations;

namespace Raltalix.ViewModels;

/// <summary>Uma automação na lista, com um interruptor para ligar e desligar.</summary>
public partial class AutomationItem(BoardAutomation automation, Func<AutomationItem, bool, Task> setEnabled)
    : ObservableObject
{
    private readonly Func<AutomationItem, bool, Task> _setEnabled = setEnabled;

    public BoardAutomation Automation { get; } = automation;
    public string Description => Automation.Description;

    [ObservableProperty] private bool _isEnabled = automation.Enabled;

    /// <summary>
    /// The field initializer bypasses this hook, so construction triggers no callback. Later
    /// changes start the callback without awaiting it.
    /// </summary>
    partial void OnIsEnabledChanged(bool value) => _ = _setEnabled(this, value);
}
