/*
 * Declares immutable records for the account API's requests and responses. They hold data only and
 * do no validation. The feedback kind and token access types come from the imported models
 * namespace.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Api;

/// <summary>
/// Account the active bearer token resolves to. TenantId tells the client which tenant it's looking at.
/// Role is the membership role in that tenant.
/// </summary>
public record MeResponse(
    Guid Id,
    string Name,
    string Email,
    Guid TenantId,
    string Role,
    // Optional display name for the personal board; null when not supplied.
    string? PersonalBoardName = null);

/// <summary>
/// Requests a user sends to manage their own account.
/// </summary>
public record ChangePasswordRequest(string CurrentPassword, string NewPassword);
/// <summary>
/// Carries both the password and the email address. Nothing here compares them to the account.
/// </summary>
public record DeleteAccountRequest(string Password, string Email);
/// <summary>
/// Language is a free string with no allowed-value check in this record.
/// </summary>
public record LanguageRequest(string Language);

/// <summary>
/// Optional free-text submission — bug reports, feature asks, general notes. Size
/// limit is a shared constant so callers can advertise the same cap.
/// </summary>
public record FeedbackRequest(FeedbackKind Kind, string Message, string? AppVersion, string? Platform)
{
    /// <summary>
    /// A compile-time constant that the record itself never applies to Message, so any message
    /// length is accepted unless a caller checks it against this value.
    /// </summary>
    public const int MaxLength = 5000;
}

/// <summary>Calendar feed state.</summary>
public record CalendarFeedStatus(bool Enabled);

/// <summary>Link to this account's calendar feed.</summary>
public record CalendarFeedLink(string Url);

/// <summary>A token's metadata for listing — never the token value.</summary>
public record ApiTokenInfo(Guid Id, string Name, string Prefix, ApiTokenAccess Access, DateTime CreatedAt,
                            DateTime? ExpiresAt, DateTime? LastUsedAt);
