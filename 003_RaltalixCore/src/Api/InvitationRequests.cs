/*
 * Immutable records for invitation request bodies; InviteResponse returns an InvitationResult
 * defined in Models.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Api;

public record AcceptInvitationRequest(bool BringData);

public record SsoOrganizationRequest(string Provider, string Organization);

public record InviteRequest(string Email);

public record InviteResponse(InvitationResult Result);
