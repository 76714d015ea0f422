/*
 * Wraps a board's webhooks and the event picker as bindable view models. A WebhookItem reports
 * each on/off flip to a callback supplied by its owner and derives its display text from the
 * wrapped webhook. EventGroup.Build turns a set of chosen events into grouped checkboxes in
 * IntegrationsViewModel.EventGroups order, and Chosen reads the ticked ones back, so an edit is a
 * Build then Chosen round trip.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Client;
using Raltalix.Core.Integrations;
using Raltalix.Core.Localization;

namespace Raltalix.ViewModels;

/// <summary>One webhook row: what it is, what it sends and whether it's active.</summary>
public partial class WebhookItem : ObservableObject
{
    private readonly Func<WebhookItem, bool, Task> _setEnabled;

    public WebhookItem(BoardWebhook webhook, Func<WebhookItem, bool, Task> setEnabled)
    {
        _setEnabled = setEnabled;
        Webhook = webhook;
        _editGroups = [];
        // Setting the backing field rather than IsEnabled keeps construction from invoking the
        // callback.
        _isEnabled = webhook.Enabled;
    }

    public BoardWebhook Webhook { get; }
    public string Kind => IntegrationsViewModel.KindName(Webhook.Kind);

    public string UrlPreview => Uri.TryCreate(Webhook.Url, UriKind.Absolute, out var uri) ? uri.Host + "/…" : "…";

    public string EventsText => string.Join(", ", Webhook.Events.Select(IntegrationsViewModel.EventName));

    /// <summary>
    /// An error takes precedence over the last send time.
    /// </summary>
    public string Status => Webhook.LastError is { } err
        ? "Falhou: " + err
        : Webhook.LastSentAt is { } at
            ? L.T("Último envio: {0}", L.ShortDateTime(at.ToLocalTime()))
            : L.T("Nada enviado ainda");

    public bool HasError => Webhook.LastError is not null;

    [ObservableProperty] private bool _isEditing;
    [ObservableProperty] private IReadOnlyList<EventGroup> _editGroups;
    [ObservableProperty] private bool _isEnabled;

    /// <summary>
    /// Runs on every change of IsEnabled.
    /// </summary>
    partial void OnIsEnabledChanged(bool value) => _setEnabled(this, value);

    /// <summary>
    /// EventsText is computed, so bindings only update when this is called after Webhook.Events
    /// changes.
    /// </summary>
    public void RefreshEvents() => OnPropertyChanged(nameof(EventsText));
}

/// <summary>One checkbox in the "which events" list.</summary>
public partial class EventToggle : ObservableObject
{
    private readonly WebhookEvent _event;

    public EventToggle(WebhookEvent ev, bool selected)
    {
        _event = ev;
        Event = _event;
        _isSelected = selected;
    }

    public WebhookEvent Event { get; }
    public string Name => IntegrationsViewModel.EventName(_event);

    [ObservableProperty] private bool _isSelected;
}

/// <summary>
/// A titled section of event checkboxes with a "select all"
/// toggle that flips it wholesale.
/// </summary>
public partial class EventGroup : ObservableObject
{
    public EventGroup(string title, IReadOnlyList<EventToggle> events)
    {
        Title = title;
        Events = events;
    }

    public string Title { get; }
    public IReadOnlyList<EventToggle> Events { get; }

    [RelayCommand]
    private void ToggleAll()
    {
        // If any box is unticked, all get ticked; if all are ticked, all get cleared. For example,
        // 2 of 3 ticked gives 3 of 3.
        var any = Events.Any(e => !e.IsSelected);
        foreach (var e in Events) e.IsSelected = any;
    }

    public static IReadOnlyList<EventGroup> Build(ICollection<WebhookEvent> selected) =>
        IntegrationsViewModel.EventGroups.Select(g =>
            new EventGroup(g.Title, g.Events.Select(e => new EventToggle(e, selected.Contains(e))).ToList()))
        .ToList();

    /// <summary>
    /// An event listed in two groups and ticked in both appears twice.
    /// </summary>
    public static List<WebhookEvent> Chosen(IEnumerable<EventGroup> groups) =>
        groups.SelectMany(g => g.Events).Where(e => e.IsSelected).Select(e => e.Event).ToList();
}
