using Raltalix.Core.Enums;
using Raltalix.Core.Models;

namespace Raltalix.Core.Api;

/// <summary>Toggle whether a board requires SSO for membership.</summary>
public record RequireSsoRequest(bool Required);

/// <summary>Add an approved email domain to a workspace.</summary>
public record AddDomainRequest(string Domain);

/// <summary>Set a user's workspace role.</summary>
public record SetRoleRequest(UserRole Role);

/// <summary>Enable or disable a user account.</summary>
public record SetActiveRequest(bool Active);

/// <summary>Move a user's boards to another user.</summary>
public record TransferBoardsRequest(Guid ToUserId);

/// <summary>Accept a received invitation.</summary>
/// <param name="BringData">Whether to bring the accepting user's existing data along.</param>
public record AcceptInvitationRequest(bool BringData);

/// <summary>Identifies an SSO organization/domain group.</summary>
/// <param name="Provider">The identity provider name.</param>
/// <param name="Organization">The organization or domain identifier; optional.</param>
public record SsoOrganizationRequest(string Provider, string? Organization);

/// <summary>Invite a colleague to the current workspace by email.</summary>
public record InviteRequest(string Email);

/// <summary>Result of sending a workspace invitation.</summary>
/// <param name="Result">The outcome of the invitation.</param>
public record InviteResponse(InvitationResult Result);

/// <summary>Self-register a local account.</summary>
public record RegisterRequest(string Name, string Email, string Password);

/// <summary>Request a password-reset link for a local account.</summary>
public record ForgotPasswordRequest(string Email);

/// <summary>A comment payload.</summary>
public record CommentRequest(string? Body);
