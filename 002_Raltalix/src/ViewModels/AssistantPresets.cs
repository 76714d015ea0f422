/*
 * Maps an assistant's display name to a known website and Android package, matching
 * case-insensitively on substrings in a fixed order. Link then builds the site address, adding the
 * prompt as an escaped q parameter only where the site accepts one.
 */
namespace Raltalix.ViewModels;

/// <summary>An assistant the client opens with the estimate prompt.</summary>
public sealed class AssistantOption {
  private AssistantOption(string name, string? site, bool takesPrompt, string? androidPackage) {
    Name = name;
    Site = site;
    TakesPrompt = takesPrompt;
    AndroidPackage = androidPackage;
  }

  public string Name { get; }
  private string? Site { get; }
  private bool TakesPrompt { get; }
  public string? AndroidPackage { get; }

  /// <summary>Whether the assistant has a site to open.</summary>
  public bool CanOpen => Site is not null;

  /// <summary>Picks the assistant's site and Android app from its name; an
  /// unknown name gets neither.</summary>
  public static AssistantOption From(string name) {
    // Lowercasing lets names like "Assistant Pro" match on substrings regardless of case; the
    // first matching check wins.
    var key = name.ToLowerInvariant();

    if (key.Contains("claude") || key.Contains("anthropic"))
      return new(name, "https://claude.ai/new", true, "com.anthropic.claude");
    if (key.Contains("chatgpt") || key.Contains("openai"))
      return new(name, "https://chatgpt.com/", true, "com.openai.chatgpt");
    // This site is opened without the prompt, because TakesPrompt is false.
    if (key.Contains("gemini"))
      return new(name, "https://gemini.google.com/app", false, "com.google.android.apps.bard");
    if (key.Contains("grok"))
      return new(name, "https://grok.com/", true, "ai.x.grok");
    // An unknown name has neither site nor package, so CanOpen is false and Link returns null.
    return new(name, null, false, null);
  }

  /// <summary>
  /// For example, the prompt "a b" is appended as "?q=a%20b".
  /// </summary>
  public Uri? Link(string prompt) =>
    Site is null ? null : new(TakesPrompt ? $"{Site}?q={Uri.EscapeDataString(prompt)}" : Site);

  /// <summary>
  /// Any text rendering of the option shows just its name.
  /// </summary>
  public override string ToString() => Name;
}

/// <summary>A prompt the user can pick, with its label.</summary>
public sealed record AssistantPreset(string Label, string Prompt);
