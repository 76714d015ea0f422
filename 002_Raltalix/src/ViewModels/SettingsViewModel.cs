using System;

namespace Raltalix.ViewModels;

/// <summary>
/// Lists the settings sections and declares a delegate that maps a task id to a title.
/// </summary>
public enum SettingsSection { Account, Plan, Preferences, Notifications, Integrations, Feedback, About, Operations }

public delegate string TaskTitleLookup(Guid taskId);
