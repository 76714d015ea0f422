/*
 * Request body for an email change, confirmed by the current password.
 */
namespace Raltalix.Core.Api;

public record ChangeEmailRequest(string NewEmail, string CurrentPassword);
