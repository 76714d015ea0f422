/*
 * Lists the three kinds a piece of feedback can be filed under.
 */
namespace Raltalix.Core.Api;

public enum FeedbackKind { Idea, Problem, Other }
