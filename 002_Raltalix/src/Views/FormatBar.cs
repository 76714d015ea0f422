/*
 * Adds a formatting toolbar to whichever TextBox is set as Target. Buttons and Ctrl/Meta shortcuts
 * run a RichEditing function through Apply, which writes back the new text and selection. Every
 * text change is compared with the previous text to find one or two freshly typed characters. If
 * EmojiCatalog.Replace completes a shortcode from them, the replacement is posted to the UI
 * thread. _undo keeps the typed text so an immediate Backspace restores it, and _ownText marks
 * text the bar wrote itself so the change handler ignores it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Raltalix.Localization;
using CoreL = Raltalix.Core.Localization.L;
using Path = Avalonia.Controls.Shapes.Path;

namespace Raltalix.Views;

/// <summary>Barra de edição rica sobre um TextBox: negrito, itálico, tachado, código, links, listas, citação, tabela e emoji com autocompletar.</summary>
public class FormatBar : ContentControl
{
    /// <summary>
    /// Changing this moves the key and text handlers from the old box to the new one through the
    /// class handler registered in the static constructor.
    /// </summary>
    public static readonly StyledProperty<TextBox?> TargetProperty =
        AvaloniaProperty.Register<FormatBar, TextBox?>(nameof(Target));

    private static readonly Cursor Hand = new(StandardCursorType.Hand);
    /// <summary>
    /// Text seen at the previous TextChanged, used as the baseline for working out what was just
    /// inserted.
    /// </summary>
    private string _lastText = string.Empty;
    /// <summary>
    /// Text the bar assigned itself through SetOwnText; the change event that matches it is
    /// skipped, and any other change clears it.
    /// </summary>
    private string? _ownText;
    /// <summary>
    /// Text and caret after a shortcode replacement, paired with the typed text and caret before
    /// it. It is valid only until the next foreign change or target switch.
    /// </summary>
    private (string formatted, int caret, string typed, int typedCaret)? _undo;

    private static readonly string[] Popular = ["👍", "❤\uFE0F", "😂", "🎉", "🙏", "🔥", "✅", "👀"];

    /// <summary>
    /// Keyed weakly by TextBox so a box is not kept alive, and so a box that becomes Target again
    /// reuses its existing type-ahead.
    /// </summary>
    private static readonly ConditionalWeakTable<TextBox, TypeAhead> EmojiTypeAheads = new();

    /// <summary>
    /// Each suggestion row shows the glyph followed by its :code:. Entry can be null, so both texts
    /// guard against it.
    /// </summary>
    private static readonly IDataTemplate EmojiSuggestion = new FuncDataTemplate<EmojiEntry>((entry, _) =>
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
        var glyph = new TextBlock { Text = entry?.Emoji, FontSize = 18, VerticalAlignment = VerticalAlignment.Center };
        // When CjkFonts.PlexDrawsInsteadOfEmoji reports true for the glyph, the color emoji family
        // is forced on this block.
        if (entry is not null && CjkFonts.PlexDrawsInsteadOfEmoji(entry.Emoji, 0))
            glyph.FontFamily = CjkFonts.ColorEmoji;
        row.Children.Add(glyph);
        row.Children.Add(new TextBlock
        {
            Text = entry is null ? null : ":" + entry.Code + ":",
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
        });
        return row;
    });

    static FormatBar()
    {
        // One class handler serves every instance and passes old and new values so handlers can be
        // detached before attaching.
        AvaloniaObjectExtensions.AddClassHandler<FormatBar>(
            TargetProperty.Changed,
            (bar, e) => bar.OnTargetChanged(e.OldValue as TextBox, e.NewValue as TextBox));
    }

    public FormatBar()
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 2 };
        // Each lambda reads Text and the selection at click time, not when the button is built.
        row.Children.Add(TextButton("B", CoreL.T("Negrito (Ctrl+B)"), () => Apply(t => RichEditing.Wrap(t.Text, t.SelectionStart, t.SelectionEnd, "**")), bold: true));
        row.Children.Add(TextButton("I", CoreL.T("Itálico (Ctrl+I)"), () => Apply(t => RichEditing.Wrap(t.Text, t.SelectionStart, t.SelectionEnd, "_")), italic: true));
        row.Children.Add(TextButton("S", CoreL.T("Riscado (Ctrl+Shift+X)"), () => Apply(t => RichEditing.Wrap(t.Text, t.SelectionStart, t.SelectionEnd, "~~")), strike: true));
        row.Children.Add(IconButton("M8,6 L3,12 L8,18 M16,6 L21,12 L16,18", CoreL.T("Código (Ctrl+E)"), () => Apply(t => RichEditing.Code(t.Text, t.SelectionStart, t.SelectionEnd))));
        row.Children.Add(IconButton("M10,14 A4,4 0 0 0 15.7,14 L18.5,11.2 A4,4 0 0 0 12.8,5.5 L11.5,6.8 M14,10 A4,4 0 0 0 8.3,10 L5.5,12.8 A4,4 0 0 0 11.2,18.5 L12.5,17.2", CoreL.T(""), () => Apply(t => RichEditing.Link(t.Text, t.SelectionStart, t.SelectionEnd))));
        row.Children.Add(Separator());
        row.Children.Add(IconButton("M9,6 L20,6 M9,12 L20,12 M9,18 L20,18 M4.5,6 L4.6,6 M4.5,12 L4.6,12 M4.5,18 L4.6,18", CoreL.T("Lista"), () => Apply(t => RichEditing.Prefix(t.Text, t.SelectionStart, t.SelectionEnd, "- "))));
        row.Children.Add(IconButton("M10,6 L20,6 M10,12 L20,12 M10,18 L20,18 M4,6 L5,6 L5,9 M4,12 L6,12 L4,15 L6,15", CoreL.T("Lista numerada"), () => Apply(t => RichEditing.Prefix(t.Text, t.SelectionStart, t.SelectionEnd, "1. "))));
        row.Children.Add(IconButton("M4,5 L9,5 L9,10 L4,10 Z M5.5,7.5 L6.5,8.5 L8,6.5 M12,7.5 L20,7.5 M4,14 L9,14 L9,19 L4,19 Z M12,16.5 L20,16.5", CoreL.T("Caixa de marcar"), () => Apply(t => RichEditing.Prefix(t.Text, t.SelectionStart, t.SelectionEnd, "- [ ] "))));
        row.Children.Add(IconButton("M5,6 L5,18 M9,8 L19,8 M9,12 L19,12 M9,16 L16,16", CoreL.T("Citação"), () => Apply(t => RichEditing.Prefix(t.Text, t.SelectionStart, t.SelectionEnd, "> "))));
        row.Children.Add(IconButton("M4,5 L20,5 L20,19 L4,19 Z M4,10 L20,10 M4,14.5 L20,14.5 M12,5 L12,19", CoreL.T("Tabela"), () => Apply(t => RichEditing.Table(t.Text, t.SelectionStart, t.SelectionEnd))));
        row.Children.Add(Separator());
        row.Children.Add(EmojiButton());
        // Hiding the horizontal bar lets the row scroll when narrow without showing a scrollbar.
        Content = new ScrollViewer
        {
            HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Hidden,
            VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled,
            Content = row,
        };
    }

    /// <summary>
    /// Makes the control use ContentControl's theme.
    /// </summary>
    protected override Type StyleKeyOverride => typeof(ContentControl);

    public TextBox? Target
    {
        get => GetValue(TargetProperty);
        set => SetValue(TargetProperty, value);
    }

    private void OnTargetChanged(TextBox? old, TextBox? current)
    {
        if (old is not null)
        {
            old.RemoveHandler(InputElement.KeyDownEvent, OnTargetKeyDown);
            old.TextChanged -= OnTargetTextChanged;
        }
        if (current is not null)
        {
            // Tunnel routing lets the bar see keys before the TextBox handles them, so Backspace
            // undo and shortcuts can be marked handled first.
            current.AddHandler(InputElement.KeyDownEvent, OnTargetKeyDown, RoutingStrategies.Tunnel);
            current.TextChanged += OnTargetTextChanged;
            // Picking a suggestion applies the preferred skin tone, records the emoji as used, and
            // returns the string to insert.
            if (!EmojiTypeAheads.TryGetValue(current, out _))
                EmojiTypeAheads.Add(current, new TypeAhead(current, ':', 0,
                    query => EmojiSuggestions(query),
                    item => { var e = EmojiCatalog.WithTone(((EmojiEntry)item).Emoji, EmojiPreferences.Tone); EmojiPreferences.Used(e); return e; },
                    EmojiSuggestion, null));
        }
        // Resetting the baseline and undo stops the new box's text from being compared with, or
        // undone to, the old box's text.
        _lastText = current?.Text ?? string.Empty;
        _undo = null;
    }

    /// <summary>Troca um :atalho: acabado de escrever pelo emoji; Backspace logo a seguir repõe o que se escreveu.</summary>
    private void OnTargetTextChanged(object? sender, TextChangedEventArgs e)
    {
        if (sender is not TextBox box) return;
        var old = _lastText;
        var text = box.Text ?? string.Empty;
        _lastText = text;
        // Change caused by SetOwnText: the baseline is already updated, and _undo must survive for
        // the Backspace.
        if (text == _ownText) return;
        _ownText = null;
        _undo = null;
        // Only insertions of one or two UTF-16 units are considered. Deletions, same-length edits
        // and larger pastes leave.
        if (text.Length <= old.Length || text.Length - old.Length > 2) return;
        // Scans for the first differing index. For example, old ":smile" and new ":smile:" give
        // start 6 and typed ":".
        var start = 0;
        while (start < old.Length && old[start] == text[start]) start++;
        var typed = text.Substring(start, text.Length - old.Length);
        // Requires the rest of old to equal the text after the insertion, so a replaced selection
        // is not treated as typing.
        if (string.CompareOrdinal(old, start, text, start + typed.Length, old.Length - start) != 0) return;
        // A null result means the inserted characters did not complete a shortcode.
        if (EmojiCatalog.Replace(text, start, typed) is not { } edit) return;
        // The caret position right after the typed characters, restored if the replacement is
        // undone.
        var caret = start + typed.Length;
        // Mais tarde: o TextBox pode ainda não ter aceite a escrita.
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            // Skips the replacement if the text changed again before the posted work ran.
            if (box.Text != text) return;
            _undo = (edit.Text, edit.SelectionEnd, text, caret);
            SetOwnText(box, edit.Text, edit.SelectionEnd);
        });
    }

    /// <summary>Com pesquisa, os primeiros resultados; senão, mostra os que já usou e os populares.</summary>
    private static List<object> EmojiSuggestions(string query)
    {
        // With a query, up to eight catalog search results are shown.
        if (query.Length > 0) return EmojiCatalog.Search(query).Take(8).Cast<object>().ToList();
        // Recent emoji come first, then the popular list. Each is mapped to a catalog entry, and
        // strings with no entry are dropped.
        IEnumerable<EmojiEntry> recent = EmojiPreferences.Recent.Select(e => EmojiCatalog.All.FirstOrDefault(x => x.Emoji == e)).OfType<EmojiEntry>();
        IEnumerable<EmojiEntry> popular = Popular.Select(e => EmojiCatalog.All.FirstOrDefault(x => x.Emoji == e)).OfType<EmojiEntry>();
        // DistinctBy keeps the first occurrence, so an emoji both recent and popular keeps its
        // recent position.
        return recent.Concat(popular).DistinctBy(e => e.Emoji).Take(8).Cast<object>().ToList();
    }

    private void SetOwnText(TextBox box, string text, int caret)
    {
        // Must be set before Text so the TextChanged raised by the assignment is recognized as the
        // bar's own.
        _ownText = text;
        box.Text = text;
        // Collapses the selection onto the caret.
        box.SelectionEnd = box.CaretIndex = caret;
        box.SelectionStart = caret;
    }

    private void OnTargetKeyDown(object? sender, KeyEventArgs e)
    {
        // Undo applies only to an unmodified Backspace, with the text and caret exactly as the
        // replacement left them and no selection. Handling the event stops the box from also
        // deleting a character.
        if (e.Key == Key.Back && e.KeyModifiers == KeyModifiers.None && _undo is { } undo && sender is TextBox box
            && box.Text == undo.formatted && box.CaretIndex == undo.caret && box.SelectionStart == box.SelectionEnd)
        {
            _undo = null;
            SetOwnText(box, undo.typed, undo.typedCaret);
            e.Handled = true;
            return;
        }
        // Accepts Ctrl or Meta so shortcuts work with either modifier.
        if (!e.KeyModifiers.HasFlag(KeyModifiers.Control) && !e.KeyModifiers.HasFlag(KeyModifiers.Meta)) return;
        var shift = e.KeyModifiers.HasFlag(KeyModifiers.Shift);
        // Shortcuts mirror the buttons. Shift is required for strikethrough and excluded for the
        // others, so Ctrl+X stays with the TextBox.
        Func<TextBox, TextEdit>? edit = e.Key switch
        {
            Key.B when !shift => t => RichEditing.Wrap(t.Text, t.SelectionStart, t.SelectionEnd, "**"),
            Key.I when !shift => t => RichEditing.Wrap(t.Text, t.SelectionStart, t.SelectionEnd, "_"),
            Key.X when shift => t => RichEditing.Wrap(t.Text, t.SelectionStart, t.SelectionEnd, "~~"),
            Key.E when !shift => t => RichEditing.Code(t.Text, t.SelectionStart, t.SelectionEnd),
            Key.K when !shift => t => RichEditing.Link(t.Text, t.SelectionStart, t.SelectionEnd),
            _ => null,
        };
        if (edit is null) return;
        Apply(edit);
        e.Handled = true;
    }

    private void Apply(Func<TextBox, TextEdit> edit)
    {
        // Nothing happens without a target, or when it is disabled or read-only.
        if (Target is not { IsEnabled: true, IsReadOnly: false } box) return;
        var result = edit(box);
        // Text is set before the selection so the indices refer to the new text. The caret goes to
        // the selection end.
        box.Text = result.Text;
        box.SelectionStart = result.SelectionStart;
        box.SelectionEnd = result.SelectionEnd;
        box.CaretIndex = result.SelectionEnd;
        // Returns keyboard focus to the box after a toolbar click.
        box.Focus();
    }

    private Button TextButton(string text, string tip, Action action, bool bold = false, bool italic = false, bool strike = false) =>
        ToolButton(new TextBlock
        {
            Text = text,
            FontSize = 14,
            FontWeight = bold ? FontWeight.Bold : FontWeight.SemiBold,
            FontStyle = italic ? FontStyle.Italic : FontStyle.Normal,
            TextDecorations = strike ? TextDecorations.Strikethrough : null,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        }, tip, action);

    private Button IconButton(string data, string tip, Action action)
    {
        var icon = new Path
        {
            Data = Geometry.Parse(data),
            Width = 16,
            Height = 16,
            Stretch = Stretch.Uniform,
            StrokeThickness = 1.7,
            StrokeLineCap = PenLineCap.Round,
            StrokeJoin = PenLineJoin.Round,
        };
        // The stroke follows the MutedBrush resource, so it updates when the resource changes.
        icon.Bind(Shape.StrokeProperty, this.GetResourceObservable("MutedBrush"));
        return ToolButton(icon, tip, action);
    }

    private Button ToolButton(Control content, string tip, Action action)
    {
        // Not focusable, so clicking a button leaves focus and selection in the TextBox for Apply
        // to read.
        var button = new Button
        {
            Content = content,
            Width = 30,
            Height = 30,
            Padding = new(0),
            Background = Brushes.Transparent,
            BorderThickness = new(0),
            CornerRadius = new(6),
            Cursor = Hand,
            Focusable = false,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
        };
        button.Bind(TemplatedControl.ForegroundProperty, this.GetResourceObservable("MutedBrush"));
        ToolTip.SetTip(button, tip);
        // The tooltip text doubles as the accessible name.
        AutomationProperties.SetName(button, tip);
        button.Click += (_, _) => action();
        return button;
    }

    private Control Separator()
    {
        var line = new Border { Width = 1, Height = 18, Margin = new(4, 0), VerticalAlignment = VerticalAlignment.Center };
        line.Bind(Border.BackgroundProperty, this.GetResourceObservable("LineBrush"));
        return line;
    }

    /// <summary>Abre um seletor de emoji que insere o emoji na posição do cursor.</summary>
    private Button EmojiButton()
    {
        var picker = new EmojiPicker(null);
        var flyout = new Flyout
        {
            Placement = PlacementMode.BottomEdgeAlignedLeft,
            Content = picker,
        };
        // The flyout closes before the emoji is inserted at the current selection.
        picker.Picked += emoji =>
        {
            flyout.Hide();
            Apply(t => RichEditing.Insert(t.Text, t.SelectionStart, t.SelectionEnd, emoji));
        };
        // The picker is reset on every open.
        flyout.Opened += (_, _) => picker.Reset();

        // Declared first so the click lambda can capture it. The lambda only runs on click, after
        // the assignment.
        Button button = null!;
        const string smile = "M12,3 A9,9 0 1 1 11.99,3 Z M8.5,14.5 A4.5,4.5 0 0 0 15.5,14.5 M9,9.5 L9,10 M15,9.5 L15,10";
        button = IconButton(smile, CoreL.T("Emoji"), () => flyout.ShowAt(button));
        return button;
    }
}
