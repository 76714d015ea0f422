/*
 * String-only records for sign-up, password reset, comment and reaction request bodies.
 */
namespace Raltalix.Core.Api;

public record RegisterRequest(string Name, string Email, string Password);

public record ForgotPasswordRequest(string Email);

public record CommentRequest(string Body);

public record ReactionRequest(string Emoji);
