/*
 * Attaches a suggestion popup to a TextBox. On each text change, Query pulls out the
 * trigger-prefixed token under the caret. Once that token reaches the minimum length, the suggest
 * callback's matches fill a ListBox in a Popup below the box. Tunnelled key handling moves the
 * selection, picks or closes. Pick reruns Query and replaces the token with the insert callback's
 * text.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;

namespace Raltalix.Views;

public sealed class TypeAhead
{
    private readonly TextBox _box;
    private readonly char _trigger;
    /// <summary>
    /// Queries shorter than this show nothing, including the empty query right after the trigger
    /// when this is above zero.
    /// </summary>
    private readonly int _minLength;
    private readonly Func<string, IReadOnlyList<object>> _suggest;
    /// <summary>
    /// Maps a picked item to replacement text; an empty result deletes the token without adding a
    /// trailing space.
    /// </summary>
    private readonly Func<object, string> _insert;

    private readonly Popup _popup;
    private readonly ListBox _list;

    public bool IsOpen => _popup.IsOpen;

    public TypeAhead(TextBox box, char trigger, int minLength,
        Func<string, IReadOnlyList<object>> suggest, Func<object, string> insert,
        IDataTemplate template, string? listClass = null)
    {
        this._box = box;
        this._trigger = trigger;
        this._minLength = minLength;
        this._suggest = suggest;
        this._insert = insert;

        _list = new ListBox
        {
            ItemTemplate = template,
            Background = Brushes.Transparent,
            MaxHeight = 260,
        };
        if (listClass is not null) _list.Classes.Add(listClass);
        // Pick does nothing if the tap left no item selected.
        _list.Tapped += (_, _) => Pick();

        var card = new Border
        {
            Padding = new Thickness(4),
            MinWidth = 260,
            BoxShadow = BoxShadows.Parse("0 8 24 0 #26000000"),
            Child = _list,
        };
        card.Classes.Add("card");

        _popup = new Popup
        {
            PlacementTarget = box,
            Placement = PlacementMode.BottomEdgeAlignedLeft,
            IsLightDismissEnabled = true,
            Child = card,
        };

        // The popup renders in the overlay layer regardless of where it sits in the tree.
        box.AttachedToVisualTree += (_, _) => Attach();
        // Also runs now, because the box may already have a parent when constructed.
        Attach();

        box.TextChanged += (_, _) =>
        {
            Update();
            // After the caret settles, in case the edit was mid-document.
            Dispatcher.UIThread.Post(Update);
        };
        // While the popup is open, tunnel routing handles arrows, Tab, Enter and Escape before the
        // TextBox acts on them.
        box.AddHandler(InputElement.KeyDownEvent, OnKeyDown, RoutingStrategies.Tunnel);
        box.LostFocus += (_, _) =>
        {
            // Keeps the popup open when focus or the pointer moved into the list, so a tap there
            // can still reach Pick.
            if (!_list.IsKeyboardFocusWithin && !_list.IsPointerOver)
                _popup.IsOpen = false;
        };
    }

    private void Attach()
    {
        // The popup joins the box's panel only once, and only when that panel is not a StackPanel,
        // WrapPanel or DockPanel.
        if (_popup.Parent is not null || _box.Parent is not Panel panel
            || panel is StackPanel or WrapPanel or DockPanel) return;
        panel.Children.Add(_popup);
    }

    /// <summary>
    /// The token being typed under the caret: the text after the nearest
    /// trigger, at the start of the text or after whitespace, through the
    /// caret. Null when the caret isn't inside one.
    /// </summary>
    public static string? Query(string? text, int caret, char trigger, out int at)
    {
        at = -1; text ??= string.Empty;
        caret = Math.Clamp(caret, 0, text.Length);
        if (caret == 0) return null;
        // Example: "hi @bo" with caret 6 and trigger '@' finds start 3; text[2] is a space, so the
        // query is "bo" and at is 3. In "a@b" the trigger follows a letter, so the result is null.
        var start = text.LastIndexOf(trigger, caret - 1);
        if (start < 0 || start > 0 && !char.IsWhiteSpace(text[start - 1])) return null;
        var query = text[(start + 1)..caret];
        // Tokens over 30 characters or containing whitespace end the lookup; with ':' as the
        // trigger, a second colon also does.
        if (query.Length > 30 || query.Any(char.IsWhiteSpace) || trigger == ':' && query.Contains(':'))
            return null;
        at = start;
        return query;
    }

    private void Update()
    {
        var query = Query(_box.Text, _box.CaretIndex, _trigger, out _);
        var items = query is not null && query.Length >= _minLength
            ? _suggest(query) : Array.Empty<object>();
        _list.ItemsSource = items;
        _popup.IsOpen = items.Count > 0 && _box.IsFocused;
        // Preselects the first suggestion so Tab or Enter can pick at once.
        if (_popup.IsOpen) _list.SelectedIndex = 0;
    }

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (!_popup.IsOpen) return;
        switch (e.Key)
        {
            case Key.Down:
                // Stops at the last item without wrapping.
                _list.SelectedIndex = Math.Min(_list.SelectedIndex + 1, _list.ItemCount - 1);
                _list.ScrollIntoView(_list.SelectedIndex);
                break;
            case Key.Up:
                _list.SelectedIndex = Math.Max(_list.SelectedIndex - 1, 0);
                _list.ScrollIntoView(_list.SelectedIndex);
                break;
            case Key.Tab:
            case Key.Enter:
                Pick();
                break;
            case Key.Escape:
                _popup.IsOpen = false;
                break;
            default:
                // Other keys stay unhandled so typing reaches the box.
                return;
        }
        e.Handled = true;
    }

    private void Pick()
    {
        // Recomputes the token start, so nothing happens if the caret has left the token.
        if (_list.SelectedItem is not { } item || Query(_box.Text, _box.CaretIndex,
            _trigger, out var at) is null) return;
        var text = _box.Text ?? string.Empty;
        var caret = Math.Clamp(_box.CaretIndex, 0, text.Length);
        var inserted = _insert(item);
        var suffix = inserted.Length == 0 ? string.Empty : inserted + " ";
        _popup.IsOpen = false;
        // Example: "hi @bo x" with caret 6, at 3 and inserted "@bob" becomes "hi @bob  x", with
        // the caret at 8.
        _box.Text = text[..at] + suffix + text[caret..];
        _box.CaretIndex = at + suffix.Length;
        _box.Focus();
    }
}
