using System.Text.RegularExpressions;

namespace Raltalix.Core.Services;

/// <summary>The @[name](guid) token a mention is written as.</summary>
public static partial class Mentions
{
    [GeneratedRegex(@"@\[(?<name>[^\]\r\n]+)\]\((?<id>[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12})\)")]
    public static partial Regex Token();
}
