/*
 * Defines an immutable pairing of display label and optional frequency.
 */
using Raltalix.Core.Enums;

namespace Raltalix.ViewModels;

/// <summary>
/// Record value equality makes two options with equal label and frequency compare equal.
/// </summary>
public record RepeatOption(string Label, RecurrenceFrequency? Frequency);
