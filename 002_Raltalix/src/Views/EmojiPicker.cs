/*
 * Builds the search box, the skin-tone button and a scrolling grid of emoji buttons in code, and
 * rebuilds the whole grid through Fill whenever the query or the tone changes. Clicking a cell and
 * pressing Enter in the search both go through Pick, which applies the current tone, records the
 * emoji in EmojiPreferences and raises Picked. Tone and recents live in the static
 * EmojiPreferences, so every picker instance reads the same values. Hosts call Reset when showing
 * the panel to clear the query, focus the search and make sure the emoji font is loaded.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Raltalix.Core.Localization;
using Raltalix.Services;

namespace Raltalix.Views;

/// <summary>The embeddable emoji panel: recents and search, grouped grid, and skin tone — placed within
/// other UI rather than owning any popup window.</summary>
public class EmojiPicker : ContentControl
{
    /// <summary>A clickable hand, so an emoji reads as a button rather than as text.</summary>
    private static readonly Cursor Hand = new(StandardCursorType.Hand);

    /// <summary>Raised with the picked emoji; the caller decides what to do — toggle a reaction, insert into a box, run a command.</summary>
    public event Action<string>? Picked;

    private readonly TextBox _search;
    private readonly Button _tone;
    private readonly TextBlock _empty;
    private readonly StackPanel _groups;
    /// <summary>
    /// Shown as its own first section only while the query is blank, in the order given.
    /// </summary>
    private readonly IReadOnlyList<string> _quick;

    /// <summary>Builds the panel.</summary>
    /// <param name="quick">The owner's single-click quick row (e.g. the reaction buttons), offered as "most used".</param>
    public EmojiPicker(IReadOnlyList<string>? quick = null)
    {
        _groups = new StackPanel { Spacing = 8, Margin = new Thickness(4) };
        _quick = quick ?? [];
        _search = new TextBox { PlaceholderText = L.T("Buscar emoji"), Margin = new Thickness(4, 4, 4, 0) };
        _empty = new TextBlock { Text = L.T("Nenhum emoji encontrado"), FontSize = 12, Opacity = 0.7, Margin = new Thickness(4, 8), IsVisible = false };
        // Every keystroke discards and recreates all cell buttons.
        _search.TextChanged += (_, _) => Fill();
        _tone = new Button
        {
            FontSize = 18, Width = 36, Height = 32, MinHeight = 0, Padding = new Thickness(0),
            Background = Brushes.Transparent, BorderThickness = new Thickness(0), Cursor = Hand,
            Margin = new Thickness(4, 4, 4, 0),
            HorizontalContentAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center
        };
        ToolTip.SetTip(_tone, L.T("Tom de pele"));
        AutomationProperties.SetName(_tone, L.T("Tom de pele"));
        _tone.Click += (_, _) =>
        {
            // The tone cycles 0 to 5 and wraps, so from 5 the next click gives (5 + 1) % 6 = 0.
            // Fill is needed afterward because each cell and the tone button store the toned glyph
            // in their content when created.
            EmojiPreferences.SetTone((EmojiPreferences.Tone + 1) % 6);
            Fill();
        };
        // Enter picks the best match — or the first result — so search is one keystroke away from the emoji.
        _search.KeyDown += (_, e) =>
        {
            // Other keys pass through to the TextBox untouched.
            if (e.Key != Key.Return) return;
            if (!string.IsNullOrWhiteSpace(_search.Text))
            {
                var first = EmojiCatalog.Search(_search.Text);
                // Only the first result counts, so an empty result list picks nothing.
                if (first is [var entry, ..]) Pick(entry.Emoji);
            }
            // Enter is marked handled even when the query was blank or had no hits.
            e.Handled = true;
        };
        var header = new DockPanel();
        DockPanel.SetDock(_tone, Dock.Right);
        header.Children.Add(_tone);
        header.Children.Add(_search);
        DockPanel.SetDock(header, Dock.Top);
        DockPanel.SetDock(_empty, Dock.Top);
        var column = new DockPanel { Width = 320 };
        column.Children.Add(header);
        column.Children.Add(_empty);
        // Only the group list scrolls, up to 300 high, while the header and the empty message stay
        // above it.
        column.Children.Add(new ScrollViewer { Content = _groups, MaxHeight = 300 });
        Content = column;
        // The first fill populates the panel before Reset is ever called.
        Fill();
    }

    /// <summary>
    /// Avalonia finds a control's theme by its style key, which defaults to the concrete type.
    /// Reporting ContentControl lets this subclass use the ContentControl template.
    /// </summary>
    protected override Type StyleKeyOverride => typeof(ContentControl);

    /// <summary>Clear the search and rebuild.</summary>
    public void Reset()
    {
        _search.Text = string.Empty;
        Fill();
        _search.Focus();
        // This is async void, so the font check finishes after Reset has returned.
        EnsureEmojiFont();
    }

    /// <summary>Remember a pick (shown now under "Recentes"), then tell the owner.</summary>
    private void Pick(string emoji)
    {
        // Picked receives the toned form, and Used strips the tone again before storing it.
        var canonical = EmojiCatalog.WithTone(emoji, EmojiPreferences.Tone);
        EmojiPreferences.Used(canonical);
        Picked?.Invoke(canonical);
    }

    private void Fill()
    {
        // The tone button previews the active tone on a waving hand.
        _tone.Content = EmojiCatalog.WithTone("👋", EmojiPreferences.Tone);
        _groups.Children.Clear();
        var query = _search.Text;
        var hits = EmojiCatalog.Search(query);
        _empty.IsVisible = hits.Count == 0;
        var sections = new List<(string Title, IEnumerable<string> Emojis)>();
        if (string.IsNullOrWhiteSpace(query))
        {
            // With a blank query the sections run in this order: quick row, recents, then the
            // catalog groups. GroupBy keeps the order in which each group first appears in the
            // hits.
            if (_quick.Count > 0) sections.Add((L.T("Mais usados"), _quick));
            if (EmojiPreferences.Recent.Count > 0) sections.Add((L.T("Recentes"), EmojiPreferences.Recent));
            sections.AddRange(hits.GroupBy(x => x.Group).Select(g => (L.T(g.Key), g.Select(e => e.Emoji))));
        }
        else sections.Add((string.Empty, hits.Select(e => e.Emoji)));
        foreach (var (title, emojis) in sections)
        {
            // An empty title gets no heading, which is what leaves search results unlabeled.
            if (title.Length > 0)
                _groups.Children.Add(new TextBlock { Text = title, FontSize = 11, FontWeight = FontWeight.SemiBold, Opacity = 0.7 });
            var grid = new WrapPanel { ItemWidth = 36, ItemHeight = 36 };
            // An emoji in quick or recents also keeps its own cell in its catalog group.
            foreach (var emoji in emojis) grid.Children.Add(Item(emoji));
            _groups.Children.Add(grid);
        }
    }

    /// <summary>Make sure the color-emoji font is present and, if it had to be loaded just now,
    /// re-set the group buttons' content so they render with it.</summary>
    private async void EnsureEmojiFont()
    {
        var ensure = AppPlatform.EnsureEmojiFontAsync;
        if (ensure is null) return;
        var task = ensure();
        // An already completed task means no fresh load happened, and a false result means the
        // font was not loaded. Only a late true triggers the redraw.
        if (task.IsCompleted || !await task) return;
        foreach (var button in _groups.GetLogicalDescendants().OfType<Button>())
            if (button.Content is string text)
            {
                // Clearing to null first guarantees a real change, because assigning the same
                // string again would not re-render the content.
                button.Content = null;
                button.Content = text;
            }
    }

    /// <summary>One emoji cell; hovering it shows its :name:, which screen readers pick up too (no tooltip alone).</summary>
    private Button Item(string emoji)
    {
        // The lookup matches the exact base emoji, so an emoji the catalog lacks gets no tooltip
        // or automation name. Every cell scans the whole catalog.
        var entry = EmojiCatalog.All.FirstOrDefault(e => e.Emoji == emoji);
        var button = new Button
        {
            Content = EmojiCatalog.WithTone(emoji, EmojiPreferences.Tone),
            FontSize = 20, Padding = new Thickness(0), Background = Brushes.Transparent,
            BorderThickness = new Thickness(0), CornerRadius = new CornerRadius(6), Focusable = false, Cursor = Hand,
            HorizontalContentAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center
        };
        // Where the Plex font would draw its own glyph instead of the emoji, pin the cell to the color-emoji font.
        if (Raltalix.Localization.CjkFonts.PlexDrawsInsteadOfEmoji(emoji, 0))
            button.FontFamily = Raltalix.Localization.CjkFonts.ColorEmoji;
        if (entry is not null)
        {
            ToolTip.SetTip(button, $":{entry.Code}:");
            // Underscores become spaces for screen readers, so a code a_b is read as "a b".
            AutomationProperties.SetName(button, entry.Code.Replace('_', ' '));
        }
        // The base emoji is captured here, and Pick applies whatever tone is active at click time.
        button.Click += (_, _) => Pick(emoji);
        return button;
    }
}
