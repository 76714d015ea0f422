/*
 * Draws operation screens built by the server by asking HttpOpsService for the screen at a Place,
 * which is a path plus query values. The current place lives in _place and earlier ones in the
 * _back stack: opening a link pushes, going back pops, and choosing a section clears the stack.
 * Filters and search copy the query with one key changed and reload the same path. Buttons run on
 * the server, then the place is reloaded and the server's message is shown. Every load goes
 * through ShowAsync, which numbers each request so that only the newest answer touches the screen.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Client;
using Raltalix.Core.Api;
using Raltalix.Services;

namespace Raltalix.ViewModels;

/// <summary>
/// The `ops/*` surface rendered by the server: numbers, tables, inputs and buttons come
/// from `OpsScreen` and the interpreter here just draws them. A wide screen (the
/// computer): navigation, errors shown as errors, anything that writes going through the
/// server again.
/// </summary>
public partial class OpsViewModel : SheetViewModel
{
    private readonly HttpOpsService _ops;
    private readonly IDialogService _dialogs;

    public OpsViewModel(
        HttpOpsService ops,
        IReadOnlyList<OpsSectionInfo> sections,
        IDialogService dialogs)
    {
        _ops = ops;
        _dialogs = dialogs;
        // The start place is the first section offered, or a fixed default path when there are
        // none; Screen stays null until LoadAsync runs.
        _place = new Place(sections.Count > 0 ? sections[0].Path : "visao", []);
        Sections = sections;
    }

    public override string Title => Core.Localization.L.T("Painel de operação");

    public override bool IsWide => true;

    /// <summary>The sections the caller may open; the server controls the list.</summary>
    public IReadOnlyList<OpsSectionInfo> Sections { get; }

    /// <summary>The screen last answered by the server; null until the first one arrives.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasScreen), nameof(CanGoBack),
        nameof(SectionPath))]
    public partial OpsScreen? Screen { get; set; }

    /// <summary>
    /// Every load goes through ShowAsync, which numbers each request so only the newest answer
    /// touches the screen.
    /// </summary>
    public bool HasScreen => Screen != null;

    /// <summary>
    /// Inside a section (one pushed on top) rather than at its root — the wide client has
    /// no navigation bar to go back with.
    /// </summary>
    public bool CanGoBack => _back.Count > 0;

    /// <summary>The top-level area being shown: the first segment of the root place's path.</summary>
    public string SectionPath =>
        (_back.Count > 0 ? _back.Last().Path : _place.Path).Split('/')[0];

    [ObservableProperty]
    public partial bool IsLoading { get; set; }

    [ObservableProperty]
    public partial string? ErrorMessage { get; set; }

    /// <summary>The server's own wording for what a button did, shown wherever it is.</summary>
    [ObservableProperty]
    public partial string? Info { get; set; }

    /// <summary>
    /// Enumerating a Stack runs from top to bottom, so Last() in SectionPath yields the bottom
    /// entry, the root place; for example, root "x/list" then opening "y/1" leaves [x/list] here
    /// and SectionPath "x".
    /// </summary>
    private readonly Stack<Place> _back = new();
    private Place _place;
    /// <summary>
    /// Counts loads so that a slower, older answer cannot overwrite a newer one.
    /// </summary>
    private int _request;

    [RelayCommand]
    public Task LoadAsync() => ShowAsync(_place);

    /// <summary>Leaves whatever was open and goes to a top-level area.</summary>
    [RelayCommand]
    private Task SelectSectionAsync(string path)
    {
        // Clearing first means a new section never offers Back into the previous one.
        _back.Clear();
        return ShowAsync(new Place(path, []));
    }

    /// <summary>A row, a card or a step's `open`: push the current place, then follow it.</summary>
    [RelayCommand]
    private Task OpenAsync(string? link)
    {
        if (string.IsNullOrEmpty(link)) return Task.CompletedTask;
        // External https links are not operations the service could render.
        if (IsExternal(link)) return Task.CompletedTask;
        // The current place is pushed even if the following load fails, so Back still returns to
        // it.
        _back.Push(_place);
        return ShowAsync(new Place(link, []));
    }

    public static bool IsExternal(string link) =>
        link.StartsWith("https://", StringComparison.OrdinalIgnoreCase);

    [RelayCommand]
    private Task BackAsync() => _back.Count > 0 ? ShowAsync(_back.Pop()) : Task.CompletedTask;

    [RelayCommand]
    private Task RefreshAsync() => ShowAsync(_place);

    /// <summary>Sets one of the current screen's filters (its `filters[]` names) and reloads.</summary>
    public Task SetFilterAsync(string name, string value)
    {
        // Copying the query keeps the place held in _back unchanged; {status=open} plus
        // ("owner","me") gives {status=open, owner=me}, and reusing a name replaces its value.
        Dictionary<string, string> query = new(_place.Query) { [name] = value };
        return ShowAsync(_place with { Query = query });
    }

    /// <summary>
    /// A free-text search on a screen that declares one: the text becomes the query the
    /// service filters by, named by the screen.
    /// </summary>
    public Task SearchAsync(string name, string? text)
    {
        // Null text becomes an empty string and the key stays in the query rather than being
        // removed; surrounding spaces are trimmed.
        Dictionary<string, string> query = new(_place.Query) { [name] = text?.Trim() ?? "" };
        return ShowAsync(_place with { Query = query });
    }

    /// <summary>Runs one of the screen's buttons (its `actions[]` key) and shows the result.</summary>
    public async Task RunAsync(OpsAction action, DateOnly? until, string? note)
    {
        // A required note is checked before any dialog appears, so the person is not asked to
        // confirm something that cannot run.
        if (action.NoteRequired && string.IsNullOrWhiteSpace(note))
        {
            ErrorMessage = Core.Localization.L.T("Preencha: {0}.", action.NoteLabel);
            return;
        }
        // Only actions that carry a question ask for confirmation; a tone of "down" is passed to
        // the dialog as its third argument.
        if (action.Confirm is { } question
            && !await _dialogs.ConfirmAsync(question, action.Label, action.Tone == "down"))
        {
            return;
        }
        ErrorMessage = null;
        Info = null;
        try
        {
            // Info is set after the reload because ShowAsync clears it; swapping the two steps
            // would erase the server's message.
            string message = await _ops.RunAsync(_place.Path, action.Key, until, note);
            await ShowAsync(_place);
            Info = message;
        }
        catch (Exception exception)
        {
            // ShowAsync catches its own failures, so this catch mainly receives errors from
            // running the action.
            ErrorMessage = exception.Message;
        }
    }

    /// <summary>Loads one place, discarding an answer that no longer matches the screen.</summary>
    private async Task ShowAsync(Place place)
    {
        // If A takes number 1 and B takes number 2 before A answers, A's result sees 1 ≠ 2 and is
        // dropped.
        int request = ++_request;
        // _place is set before awaiting, so a filter applied during the load builds on the new
        // place.
        _place = place;
        IsLoading = true;
        ErrorMessage = null;
        Info = null;
        try
        {
            OpsScreen screen = await _ops.GetScreenAsync(place.Path, place.Query);
            if (request != _request) return;
            Screen = screen;
        }
        catch (Exception exception)
        {
            if (request == _request) ErrorMessage = exception.Message;
        }
        finally
        {
            // A stale request leaves IsLoading to the newer one, which is still in flight.
            if (request == _request)
            {
                IsLoading = false;
                // The back stack may change without Screen changing, for example when a load
                // fails, so these properties are raised here as well.
                OnPropertyChanged(nameof(CanGoBack));
                OnPropertyChanged(nameof(SectionPath));
            }
        }
    }

    /// <summary>Where in <c>ops/*</c> the screen is; the filters ride along so going back
    /// lands on the same view.</summary>
    private sealed record Place(string Path, Dictionary<string, string> Query);
}
