/*
 * Markup extension that translates its Text through L.T once, when XAML applies it, and returns a
 * plain string that does not follow later language changes.
 */
using System;
using Avalonia.Markup.Xaml;
using Raltalix.Core.Localization;

namespace Raltalix.Localization;

/// Translates a client-side string into the current language.
public sealed class TExtension(string text) : MarkupExtension
{
    public string Text { get; } = text;

    public override object ProvideValue(IServiceProvider serviceProvider) => L.T(Text);
}
