/*
 * Defines the JSON shapes and string constants that the operations console and the server share.
 * The server builds blocks tagged with an OpsBlockKind value. It fills them with OpsDetail cards
 * and OpsAction buttons and marks rows with OpsTone hints. The client sends an action's key back
 * alongside an OpsActionRequest, whose Until and Note are both nullable, and gets back an
 * OpsActionResponse message. Both ends compare these constants as exact lowercase strings.
 */
namespace Raltalix.Core.Api;

/// <summary>
/// The row shapes Raltalix's operational surfaces send over the wire.
/// Each is the JSON contract for one kind of block, so a new block type is
/// a variant here plus a branch wherever the server builds or the client
/// renders them. The kind constants double as the wire discriminators.
/// </summary>

/// <summary>
/// The labelled card a details table renders beside its row.
/// <paramref name="Link"/> and <paramref name="Tone"/> are optional and
/// only set where a row has somewhere to point or a health colour.
/// </summary>
public sealed record OpsDetail(
    string Label,
    string Value,
    string? Note = null,
    string? Link = null,
    string? Tone = null);

/// <summary>
/// One thing a block lets the operator do about the row on it. The server
/// decides which actions a block carries and re-checks authority when they
/// arrive; the client only asks for what the response offers and sends
/// back the key.
/// </summary>
public sealed record OpsAction(
    string Key,
    string Label,
    string Description,
    string? Tone = null,
    string? Confirm = null,
    bool AskUntil = false,
    string NoteLabel = "Nota (opcional)",
    bool NoteRequired = false,
    string? NotePlaceholder = null);

/// <summary>
/// What acting on a button carries: the expiry when there is one and
/// the operator's note. The server re-checks authority on arrival.
/// </summary>
public sealed record OpsActionRequest(DateOnly? Until, string? Note);

/// <summary>
/// How an action turned out.
/// </summary>
public sealed record OpsActionResponse(string Message);

/// <summary>
/// The presentation hints a block carries, as the server tags them and the
/// client's CSS reads them off <c>data-tone</c>.
/// </summary>
public static class OpsTone
{
    /// <summary>
    /// Each tone is a short lowercase word, so the client's data-tone styling must spell it the
    /// same way, or that row gets no style.
    /// </summary>
    public const string Up = "up";
    public const string Down = "down";
    public const string Warn = "warn";
    public const string Ok = "ok";
}

/// <summary>
/// The discriminators the operational surfaces' wire format carries on
/// every block.
/// </summary>
public static class OpsBlockKind
{
    /// <summary>
    /// Each kind is a distinct lowercase string. If the server and client spell one differently,
    /// that block type goes unmatched, so any change here changes the wire format.
    /// </summary>
    public const string Heading = "heading";
    public const string Message = "message";
    public const string Text = "text";
    public const string Stats = "stats";
    public const string Bars = "bars";
    public const string Funnel = "funnel";
    public const string Table = "table";
    public const string List = "list";
    public const string Details = "details";
    public const string Actions = "actions";
}
