/*
 * Renders message text by parsing it into blocks and turning each block into a native control
 * stacked in a vertical panel, rebuilding the whole tree whenever Text, FontSize or LineHeight
 * changes. Inline pieces become styled runs in selectable text blocks, and link pieces are
 * recorded as character ranges that the pointer handlers hit-test to open a task through the
 * inherited opener or launch an http(s) address. Images load lazily through an inherited loader
 * once attached, with an alt-text placeholder until then. Colours and fonts are bound to theme
 * resources, so a theme switch updates them without a rebuild, and text with emoji triggers a
 * one-off font install followed by a rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Raltalix.Core.Localization;
using Raltalix.Core.Services;
using Raltalix.Localization;
using Raltalix.Services;
using Path = Avalonia.Controls.Shapes.Path;

namespace Raltalix.Views;

/// <summary>Renders the rich message text as native Avalonia controls — real inline runs and block-level
/// layout — instead of showing the Markdown delimiters as literal characters.
/// Links are actual clickable hyperlinks; bold/italic/strike are real styling; quotes keep a left rule;
/// code blocks a monospace box; tables a bordered grid.</summary>
public class RichTextView : ContentControl
{
    public static readonly StyledProperty<string?> TextProperty = AvaloniaProperty.Register<RichTextView, string?>("Text");
    /// <summary>
    /// NaN means no explicit line height: text blocks keep their default, and list markers fall
    /// back to 1.4 × FontSize.
    /// </summary>
    public static readonly StyledProperty<double> LineHeightProperty = AvaloniaProperty.Register<RichTextView, double>("LineHeight", double.NaN);

    /// <summary>How an attachment id is resolved into a bitmap. Inherited, so an ancestor sets it for every view below it.</summary>
    public static readonly AttachedProperty<Func<Guid, Task<Bitmap?>>?> ImageLoaderProperty = AvaloniaProperty.RegisterAttached<RichTextView, Control, Func<Guid, Task<Bitmap?>>?>("ImageLoader", inherits: true);

    /// <summary>Opens the task an <c>task:&lt;guid&gt;</c> link points at — wired by the host, since this control doesn't
    /// know the app's navigation. Without an opener the link is still rendered (underlined, in the primary colour) but
    /// clicking it does nothing.</summary>
    public static readonly AttachedProperty<Action<Guid>?> TaskOpenerProperty = AvaloniaProperty.RegisterAttached<RichTextView, Control, Action<Guid>?>("TaskOpener", inherits: true);

    /// <summary>
    /// Matched ordinally, so case matters, and the rest of the link must parse as a Guid or the
    /// click does nothing.
    /// </summary>
    private const string TaskLinkScheme = "task:";

    /// <summary>Sets the attachment loader on a control; the views below it inherit it.</summary>
    public static void SetImageLoader(Control control, Func<Guid, Task<Bitmap?>>? loader) => control.SetValue(ImageLoaderProperty, loader);
    /// <summary>Sets the opener an ancestor provides — whatever switches the shell to that task.</summary>
    public static void SetTaskOpener(Control control, Action<Guid>? open) => control.SetValue(TaskOpenerProperty, open);

    /// <summary>The hand cursor, shared everywhere a link is shown (an image, a link run, a task link).</summary>
    private static readonly Cursor Hand = new(StandardCursorType.Hand);

    /// <summary>
    /// Every change to these three properties throws away the content and builds it again from
    /// Text; nothing is patched in place.
    /// </summary>
    static RichTextView()
    {
        TextProperty.Changed.AddClassHandler<RichTextView>((view, _) => view.Build());
        FontSizeProperty.Changed.AddClassHandler<RichTextView>((view, _) => view.Build());
        LineHeightProperty.Changed.AddClassHandler<RichTextView>((view, _) => view.Build());
    }

    /// <summary>
    /// Makes the control take ContentControl's theme and template instead of needing a style of its
    /// own.
    /// </summary>
    protected override Type StyleKeyOverride => typeof(ContentControl);

    public string? Text { get => GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public double LineHeight { get => GetValue(LineHeightProperty); set => SetValue(LineHeightProperty, value); }

    /// <summary>
    /// Each call builds a fresh StackPanel, so controls from the previous build, including pending
    /// image loads, are simply dropped; blocks sit 6 px apart.
    /// </summary>
    private void Build()
    {
        var stack = new StackPanel { Spacing = 6 };
        foreach (var block in RichText.Parse(Text))
            stack.Children.Add(Render(block));
        Content = stack;
        // Checked after Content is set, so the text shows at once in the current font and is
        // redrawn only if a font install actually happens.
        if (HasEmoji(Text))
            EnsureEmojiFont();
    }

    /// <summary>
    /// Rebuilds only when the ensure task was still running and then completed with true. If it is
    /// already complete, the font is already settled and nothing is redrawn. The rebuild calls this
    /// again, but the task is then complete, so it doesn't loop.
    /// </summary>
    private async void EnsureEmojiFont()
    {
        if (AppPlatform.EnsureEmojiFontAsync is not { } ensure) return;
        if (!(ensure() is { IsCompleted: false } pending && await pending)) return; // installed earlier this session
        Build();
    }

    /// <summary>True when <paramref name="text" /> uses any glyph from the emoji blocks — cheaper to check than
    /// to render. Conservative about surrogates (any surrogate counts).</summary>
    public static bool HasEmoji(string? text)
    {
        if (string.IsNullOrEmpty(text)) return false;
        // Any surrogate half counts, so every character outside the Basic Multilingual Plane
        // matches, plus one BMP range and five single symbols; the first match returns.
        foreach (var ch in text)
            if (char.IsSurrogate(ch) || ch is >= '☀' and <= '➿' or '⬆' or '⬇' or '⬛' or '⬜' or '⭐')
                return true;
        return false;
    }

    /// <summary>
    /// Plain paragraphs and any unknown kind fall through to a single text block; a rule is a 1 px
    /// themed line with 6 px above and below.
    /// </summary>
    private Control Render(RichBlock block) => block.Kind switch // block-level formatting → real layout
    {
        RichBlockKind.Heading => Heading(block),
        RichBlockKind.ListItem => ListItem(block),
        RichBlockKind.Quote => Quote(block),
        RichBlockKind.Code => CodeBlock(block.Code ?? ""),
        RichBlockKind.Table => Table(block),
        RichBlockKind.Image => ImageBlock(block),
        RichBlockKind.Rule => Themed(new Border { Height = 1, Margin = new Thickness(0, 6) }, Border.BackgroundProperty, "LineBrush"),
        _ => TextFor(block.Inlines),
    };

    private Control Heading(RichBlock block)
    {
        // With FontSize 14, level 1 gives 19.6, level 2 gives 17.5 and level 3 gives 15.4; level 4
        // and deeper keep the base size.
        var scale = block.Level switch { 1 => 1.4, 2 => 1.25, 3 => 1.1, _ => 1.0 };
        var text = TextFor(block.Inlines, FontSize * scale, block.Level <= 2 ? FontWeight.Bold : FontWeight.SemiBold);
        // Levels 1–2 get 6 px above them and bold; deeper levels get 2 px and semibold.
        text.Margin = new Thickness(0, block.Level <= 2 ? 6 : 2, 0, 0);
        return text;
    }

    private Control ListItem(RichBlock block)
    {
        // Indents 18 px per nesting level; the marker column sizes to its content and the text
        // takes the rest, so wrapped lines stay aligned past the marker.
        var row = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), Margin = new Thickness(block.Level * 18, 0, 0, 0) };
        // With FontSize 14 and no LineHeight, the marker line is 19.6 px, matching the text
        // block's own default spacing.
        var lineHeight = double.IsNaN(LineHeight) ? FontSize * 1.4 : LineHeight; // ties the marker to the text's own line
        // A non-null Checked means a checklist item; otherwise ordered items show the parser's
        // marker text and unordered ones a bold bullet.
        Control marker = block.Checked is { } done ? CheckMark(done, lineHeight)
            : new TextBlock { Text = block.Ordered ? block.Marker : "•", MinWidth = block.Ordered ? 18 : 12, Margin = new Thickness(2, 0, 6, 0), LineHeight = lineHeight, FontWeight = block.Ordered ? FontWeight.Normal : FontWeight.Bold };
        row.Children.Add(marker);
        var text = TextFor(block.Inlines);
        // Only a ticked item is muted; an unticked one keeps the normal foreground.
        if (block.Checked == true)
            Themed(text, TextBlock.ForegroundProperty, "MutedBrush");
        Grid.SetColumn(text, 1);
        row.Children.Add(text);
        return row;
    }

    /// <summary>Draws a checklist box — an empty rounded square, or a filled one with a tick once checked. The
    /// colours come from the theme through <see cref="Themed{T}"/>.</summary>
    private Control CheckMark(bool done, double lineHeight)
    {
        // The top margin centres the 15 px box in the first line: a 19.6 px line gives (19.6 − 15)
        // / 2 = 2.3. Math.Max keeps it at 0 when the line is shorter than the box.
        var box = new Border { Width = 15, Height = 15, CornerRadius = new CornerRadius(4), BorderThickness = new Thickness(1.5), VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(2, Math.Max(0, (lineHeight - 15) / 2), 8, 0) };
        Themed(box, Border.BorderBrushProperty, done ? "PrimaryBrush" : "LineStrongBrush");
        if (done)
        {
            Themed(box, Border.BackgroundProperty, "PrimaryBrush");
            box.Child = Themed(new Path { Data = Geometry.Parse("M2.5,6.5 L5,9 L9.5,3.5"), StrokeThickness = 1.8, StrokeLineCap = PenLineCap.Round, StrokeJoin = PenLineJoin.Round, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }, Shape.StrokeProperty, "OnPrimaryBrush");
        }
        return box;
    }

    private Control Quote(RichBlock block)
    {
        var text = Themed(TextFor(block.Inlines), TextBlock.ForegroundProperty, "MutedBrush");
        return Themed(new Border { Padding = new Thickness(10, 2, 0, 2), BorderThickness = new Thickness(3, 0, 0, 0), Child = text }, Border.BorderBrushProperty, "LineStrongBrush");
    }

    private Control CodeBlock(string code)
    {
        // NoWrap inside a horizontal ScrollViewer lets long code lines scroll sideways instead of
        // wrapping; the size is 0.9 × FontSize rounded to one decimal, 14 → 12.6.
        var body = Themed(new SelectableTextBlock { Text = code, FontSize = Math.Round(FontSize * 0.9, 1), TextWrapping = TextWrapping.NoWrap }, TextBlock.FontFamilyProperty, "MonoFont");
        return Themed(new Border { Padding = new Thickness(10, 8), CornerRadius = new CornerRadius(6), Child = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled, Content = body } }, Border.BackgroundProperty, "SubtleBrush");
    }

    private Control Table(RichBlock block)
    {
        // The widest row sets the column count; shorter rows are padded with empty cells below.
        int columns = block.Rows.Max(row => row.Count);
        var grid = new Grid();
        for (int column = 0; column < columns; column++)
            grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        for (int row = 0; row < block.Rows.Count; row++)
            grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

        for (int row = 0; row < block.Rows.Count; row++)
        {
            for (int column = 0; column < columns; column++)
            {
                // The cast gives both branches of the conditional a common type.
                var cell = column < block.Rows[row].Count ? block.Rows[row][column] : Array.Empty<RichInline>() as IReadOnlyList<RichInline>;
                var text = TextFor(cell, fontWeight: row == 0 ? FontWeight.SemiBold : null);
                // Long cell text wraps at 360 px instead of widening its column without limit.
                text.MaxWidth = 360;
                // Align may have fewer entries than there are columns; missing entries and
                // a Left entry both align left.
                text.TextAlignment = (column < block.Align.Count ? block.Align[column] : RichAlign.Left) switch { RichAlign.Center => TextAlignment.Center, RichAlign.Right => TextAlignment.Right, _ => TextAlignment.Left };
                // Cells draw only right and bottom edges, skipped on the last column and row, so
                // the outer 1 px border is never doubled. With 3 columns, columns 0 and 1 get a
                // right edge and column 2 none.
                var border = Themed(new Border { Padding = new Thickness(10, 6), BorderThickness = new Thickness(0, 0, column < columns - 1 ? 1 : 0, row < block.Rows.Count - 1 ? 1 : 0), Child = text }, Border.BorderBrushProperty, "LineBrush");
                if (row == 0) // header row: a subtle fill so it reads apart, not a different border colour
                    Themed(border, Border.BackgroundProperty, "SubtleBrush");
                Grid.SetRow(border, row);
                Grid.SetColumn(border, column);
                grid.Children.Add(border);
            }
        }
        // ClipToBounds keeps the header fill inside the rounded corners; left alignment stops the
        // table from stretching to the full width.
        var bordered = Themed(new Border { BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(6), ClipToBounds = true, HorizontalAlignment = HorizontalAlignment.Left, Child = grid }, Border.BorderBrushProperty, "LineBrush");
        // A table wider than the view scrolls sideways; vertical scrolling is disabled so the
        // table takes its full height.
        return new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled, Content = bordered };
    }

    private Control ImageBlock(RichBlock block)
    {
        // Shows the attachment through the inherited loader. If there is no loader or attachment, or loading
        // fails, the alt-text placeholder stays instead of a broken image.
        var placeholder = new TextBlock { Text = "🖼\uFE0F " + block.Alt, FontSize = Math.Round(FontSize * 0.9, 1), Opacity = 0.65, TextWrapping = TextWrapping.Wrap };
        // Hidden until a bitmap arrives. DownOnly shrinks large images to fit but never enlarges
        // small ones, and height is capped at 360 px.
        var image = new Image { Stretch = Stretch.Uniform, StretchDirection = StretchDirection.DownOnly, MaxHeight = 360, HorizontalAlignment = HorizontalAlignment.Left, IsVisible = false };
        AutomationProperties.SetName(image, block.Alt);
        image.Cursor = Hand; // reads as clickable — tapping opens it at its size (below)
        // Before a bitmap is loaded the image is invisible and has no source, so a tap does
        // nothing.
        image.Tapped += (_, _) => { if (image.Source is { } full) ImageViewer.Show(image, full, block.Alt); };
        // Loading waits for attachment because the loader is an inherited value, only resolvable
        // once the view sits under the ancestor that sets it.
        image.AttachedToVisualTree += async (_, _) =>
        {
            if (image.Source is not null // recycled into a list view — keep what's already loaded
                || GetValue(ImageLoaderProperty) is not { } load || block.AttachmentId is not { } id) return;
            Bitmap? bitmap = null;
            // Any failure except running out of memory is logged and treated like a missing
            // bitmap.
            try { bitmap = await load(id); } catch (Exception ex) when (ex is not OutOfMemoryException) { ErrorLog.Write($"Falha ao mostrar a imagem {id}", ex); }
            // Both a null result and an exception end here: the placeholder text changes and stays
            // visible.
            if (bitmap is null) { placeholder.Text = L.T("Imagem indisponível: {0}", block.Alt ?? ""); return; }
            image.Source = bitmap;
            image.IsVisible = true;
            placeholder.IsVisible = false;
        };
        // Both children share one Panel cell; after a successful load only the image is visible.
        return new Panel { Margin = new Thickness(0, 2), Children = { placeholder, image } };
    }

    /// <summary>A block's inlines → a SelectableTextBlock with one <c>Run</c> per inline piece and the links made clickable.</summary>
    private SelectableTextBlock TextFor(IReadOnlyList<RichInline> inlines, double? size = null, FontWeight? fontWeight = null)
    {
        var textBlock = new SelectableTextBlock { TextWrapping = TextWrapping.Wrap };
        if (size is not null) textBlock.FontSize = size.Value;
        // Scales LineHeight with the font size: LineHeight 20, FontSize 14 and a heading size of
        // 19.6 give round(20 × 19.6 / 14) = 28.
        if (!double.IsNaN(LineHeight)) textBlock.LineHeight = size is { } scaled ? Math.Round(LineHeight * scaled / FontSize) : LineHeight;
        if (fontWeight is not null) textBlock.FontWeight = fontWeight.Value;
        var runs = new InlineCollection();
        // Each link is a half-open [Start, End) range of character offsets counted across all runs
        // of this block.
        var links = new List<(int Start, int End, string Url)>();
        int position = 0;
        // Every piece becomes its own Run carrying its inline's styles, so a link containing a
        // colour emoji yields adjacent ranges that all point to the same URL.
        foreach (var inline in inlines)
            foreach (var (part, colour) in SplitPlexEmoji(inline.Text))
            {
                var run = new Run(part);
                if (colour) run.FontFamily = CjkFonts.ColorEmoji;
                if (inline.Style.HasFlag(RichStyle.Bold)) run.FontWeight = FontWeight.Bold;
                if (inline.Style.HasFlag(RichStyle.Italic)) run.FontStyle = FontStyle.Italic;
                if (inline.Style.HasFlag(RichStyle.Strike)) run.TextDecorations = TextDecorations.Strikethrough;
                if (inline.Style.HasFlag(RichStyle.Code)) // a code span: mono in a subtle fill — the same two resources a code block uses
                {
                    // Scales from the block's size, so a code span in a heading shrinks relative
                    // to the heading, not the base font.
                    run.FontSize = Math.Round((size ?? FontSize) * 0.9, 1);
                    Themed(run, TextElement.FontFamilyProperty, "MonoFont");
                    Themed(run, TextElement.BackgroundProperty, "SubtleBrush");
                }
                // An @mention → emphasised and in the primary colour. The display handle is the inline's own text.
                if (inline.MentionId is not null)
                {
                    run.FontWeight = FontWeight.SemiBold;
                    Themed(run, TextElement.ForegroundProperty, "PrimaryBrush");
                }
                if (inline.Link is { } url) // a real hyperlink: underlined + primary-coloured
                {
                    // Assigned rather than combined, so a link that is also struck through shows
                    // only the underline.
                    run.TextDecorations = TextDecorations.Underline;
                    Themed(run, TextElement.ForegroundProperty, "PrimaryBrush");
                    links.Add((position, position + part.Length, url));
                }
                runs.Add(run);
                position += part.Length; // in UTF-16 units, as the hit test below counts them
            }
        textBlock.Inlines = runs;
        // Pointer handlers are attached only to blocks that contain at least one link.
        if (links.Count > 0) AttachLinks(textBlock, links);
        return textBlock;
    }

    /// <summary>Splits text into pieces, marking the emoji the Plex font would draw in its place so they can be set
    /// in the colour emoji font; a following U+FE0F selector stays with its emoji.</summary>
    internal static IEnumerable<(string Text, bool Colour)> SplitPlexEmoji(string text)
    {
        // start marks where the pending plain-text piece begins.
        int start = 0;
        for (int i = 0; i < text.Length; i++)
            if (CjkFonts.PlexDrawsInsteadOfEmoji(text, i))
            {
                int end = i + 1 < text.Length && text[i + 1] == '\uFE0F' ? i + 2 : i + 1;
                if (i > start) yield return (text[start..i], false);
                yield return (text[i..end], true);
                start = end;
                // Set to end − 1 because the loop's own increment moves i to end.
                i = end - 1;
            }
        // Empty text still yields one empty plain piece, so every inline produces at least one
        // run.
        if (start < text.Length || text.Length == 0) yield return (text[start..], false);
    }

    private static void AttachLinks(SelectableTextBlock block, List<(int Start, int End, string Url)> links)
    {
        // handledEventsToo keeps these handlers running even when the text block's own selection
        // handling has already marked the pointer event handled.
        block.AddHandler(InputElement.PointerMovedEvent, (_, e) => block.Cursor = HitLink(e) is null ? null : Hand, RoutingStrategies.Bubble, handledEventsToo: true);
        block.AddHandler(InputElement.PointerReleasedEvent, async (_, e) =>
        {
            // Only a left-button release with an empty selection counts as a click.
            if (e.InitialPressMouseButton != MouseButton.Left || block.SelectionStart != block.SelectionEnd) return; // a drag-select, not a click
            if (HitLink(e) is not { } url) return;
            if (url.StartsWith(TaskLinkScheme, StringComparison.Ordinal))
            {
                // Task links always return here, so they never reach the browser; an unparsable id
                // or a missing opener makes the click a no-op.
                if (Guid.TryParse(url[TaskLinkScheme.Length..], out var id) && block.GetValue(TaskOpenerProperty) is { } open) open(id);
                return;
            }
            // Only absolute http and https addresses are launched; any other scheme or a relative
            // link is ignored.
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                && TopLevel.GetTopLevel(block) is { } top) await top.Launcher.LaunchUriAsync(uri);
        }, RoutingStrategies.Bubble, handledEventsToo: true);

        // The link under the pointer: the position is taken relative to the text layout, i.e. without the block's padding.
        string? HitLink(PointerEventArgs e)
        {
            var point = e.GetPosition(block) - new Point(block.Padding.Left, block.Padding.Top);
            var hit = block.TextLayout.HitTestPoint(point);
            // A point beyond the laid-out text isn't a hit, even if a link run ends the line.
            if (!hit.IsInside) return null;
            int index = hit.CharacterHit.FirstCharacterIndex;
            foreach (var (start, end, url) in links)
                if (index >= start && index < end) return url;
            return null;
        }
    }

    /// <summary>Binds the property to a theme resource, so it follows theme changes instead of keeping the value
    /// found at build time.</summary>
    private T Themed<T>(T target, AvaloniaProperty property, string resource) where T : AvaloniaObject
    {
        // The resource is looked up from this view's place in the tree, and the binding updates
        // the target whenever that resource changes; returning the target lets calls nest inside
        // object initialisers.
        target.Bind(property, this.GetResourceObservable(resource));
        return target;
    }
}
