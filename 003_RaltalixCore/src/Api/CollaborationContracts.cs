using Raltalix.Core.Enums;
using Raltalix.Core.Models;

namespace Raltalix.Core.Api;

/// <summary>API request body for invite user via email. Carries the email to invite and the selected permission.</summary>
public record InviteByEmailRequest(string Email, SharePermission Permission);

/// <summary>Wire response for invitation. Wraps the invitation result.</summary>
public record ShareInviteResponse(ShareInviteResult Result);
