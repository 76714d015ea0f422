/*
 * Preset snooze targets: tomorrow or next Monday.
 */
namespace Raltalix.Core.Services;

public enum SnoozeOption { Tomorrow, NextMonday }
