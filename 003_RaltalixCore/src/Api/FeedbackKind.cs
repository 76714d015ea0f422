/*
 * Sorts a piece of feedback as an idea, a problem or other.
 */
namespace Raltalix.Core.Api;

public enum FeedbackKind
{
    Idea,
    Problem,
    Other
}
