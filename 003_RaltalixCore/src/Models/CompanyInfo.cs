/*
 * Immutable records carry a company's data: its domains with DNS TXT verification, SSO
 * organizations, members and invitations, while CompanyInfo groups the domain and SSO lists for
 * one company.
 */
namespace Raltalix.Core.Models;

/// <summary>
/// RequireSso defaults to false and both SSO lists default to null, so callers may omit them.
/// </summary>
public record CompanyInfo(
    Guid Id,
    string Name,
    bool IsAdmin,
    IReadOnlyList<CompanyDomain> Domains,
    bool RequireSso = false,
    IReadOnlyList<CompanySsoOrganization>? SsoOrganizations = null,
    IReadOnlyList<CompanySsoOrganization>? AvailableSsoOrganizations = null);

public record CompanySsoOrganization(string Provider, string Organization, string Label);

public record PendingInvitation(string Email, DateTime CreatedAt);

public record CompanyDomain(string Domain, string VerificationToken, DateTime? VerifiedAt)
{
    /// <summary>
    /// The value is the fixed prefix plus the token, so a token "abc" yields
    /// "raltalix-verificacao=abc".
    /// </summary>
    public string TxtRecord => "raltalix-verificacao=" + VerificationToken;

    /// <summary>
    /// A domain counts as verified once any VerifiedAt timestamp is set, and null means it is still
    /// pending.
    /// </summary>
    public bool IsVerified => VerifiedAt is not null;
}

public record CompanyMember(
    Guid UserId,
    string Name,
    string Email,
    Enums.UserRole Role,
    bool IsDeactivated,
    DateTime? PhotoUpdatedAt,
    int BoardCount);

public record CompanyInvitation(Guid Id, string CompanyName, string InvitedBy, DateTime CreatedAt);
