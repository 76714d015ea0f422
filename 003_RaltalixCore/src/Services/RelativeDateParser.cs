/*
 * Rich-text block kinds, alignments and inline styles.
 */
namespace Raltalix.Core.Services;

public enum RichBlockKind { Paragraph, Heading, ListItem, Quote, Code, Table, Rule, Image }

public enum RichAlign { Left, Center, Right }

/// <summary>
/// Bits combine: Bold | Italic is 3, and None (0) is plain text.
/// </summary>
[Flags]
public enum RichStyle
{
    None   = 0,
    Bold   = 1,
    Italic = 2,
    Strike = 4,
    Code   = 8
}
