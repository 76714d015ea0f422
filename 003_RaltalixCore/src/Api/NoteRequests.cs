/*
 * Records for note actions; AddCommentRequest's optional fields default to false and null when
 * omitted.
 */
namespace Raltalix.Core.Api;

public record AddCommentRequest(string Body, bool WithAttachments = false, Guid? ReplyToId = null);

public record PinRequest(bool Pinned);

public record AssignRequest(Guid? UserId);

public record CompletedOnRequest(DateOnly Date);
