/*
 * Checks how RichText turns marked-up text into typed blocks with styled inlines, links and
 * mentions, and how ToPlain flattens the same markup into readable text, one output line per
 * block.
 */
using Raltalix.Core.Services;

namespace Raltalix.Tests.Core;

public class RichTextTests
{
    private static readonly Guid Ana = Guid.Parse("0f8fad5b-d9cb-469f-a165-70867728950e");

    /// <summary>
    /// In this raw interpolated literal, the indentation before the closing quotes is stripped from
    /// every line. The fixed Guid is spliced into the mention syntax so the parsed MentionId can be
    /// compared.
    /// </summary>
    private static readonly string Text = $"""
        # Plano **novo**
        - [x] feito
        1. item
        > citação
        Veja **forte** e ~~velho~~ com @[Ana]({Ana}) em [site](https://exemplo.com).
        """;

    [Fact]
    public void Parse_ReadsBlocksStylesLinksAndMentions()
    {
        var blocks = RichText.Parse(Text);

        // Each source line gives one block. The checkbox line and the numbered line both become
        // ListItem and differ only by Checked and Ordered.
        Assert.Equal([RichBlockKind.Heading, RichBlockKind.ListItem, RichBlockKind.ListItem, RichBlockKind.Quote, RichBlockKind.Paragraph],
            blocks.Select(b => b.Kind));
        // Plain text before the bold word forms its own inline, so the bold part sits at index 1.
        Assert.Equal(new RichInline("novo", RichStyle.Bold), blocks[0].Inlines[1]);
        Assert.True(blocks[1].Checked);
        Assert.True(blocks[2].Ordered);
        var inlines = blocks[4].Inlines;
        Assert.Contains(new RichInline("forte", RichStyle.Bold), inlines);
        Assert.Contains(new RichInline("velho", RichStyle.Strike), inlines);
        Assert.Contains(new RichInline("@Ana", MentionId: Ana), inlines);
        Assert.Contains(new RichInline("site", Link: "https://exemplo.com"), inlines);
    }

    /// <summary>
    /// Heading and quote marks vanish, while the checkbox and the list number stay. A link becomes
    /// its text followed by its target in parentheses.
    /// </summary>
    [Fact]
    public void ToPlain_DropsMarksAndKeepsLinkTargets() =>
        Assert.Equal("Plano novo\n[x] feito\n1. item\ncitação\nVeja forte e velho com @Ana em site (https://exemplo.com).",
            RichText.ToPlain(Text));

    /// <summary>
    /// Code fences are kept verbatim, and a table loses its alignment row with cells joined by " |
    /// ". An attachment image becomes a picture sign and its caption. Bare www text and underscores
    /// stay as typed, a task reference keeps only "#" and its text, and escaped asterisks become
    /// literal.
    /// </summary>
    [Theory]
    [InlineData("```cs\nx *y*\n```", "x *y*")]
    [InlineData("| a | b |\n|---|--:|\n| 1 | 2 |", "a | b\n1 | 2")]
    [InlineData("![foto](attachment:0f8fad5b-d9cb-469f-a165-70867728950e)", "🖼\uFE0F foto")]
    [InlineData("veja www.x.com. e snake_case_name", "veja www.x.com. e snake_case_name")]
    [InlineData("#[Tarefa](0f8fad5b-d9cb-469f-a165-70867728950e) \\*x\\*", "#Tarefa *x*")]
    public void ToPlain_FlattensEachBlockForm(string text, string expected) =>
        Assert.Equal(expected, RichText.ToPlain(text));
}
