/*
 * Tells which exceptions carry a message fit for the person: the server's refusal of a rule
 * (DomainException, with PlanLimitException and ConflictException) or of something the person may
 * not do (UnauthorizedAccessException), a server that cannot be reached, and a session that ended.
 * Screens show those messages and let anything else surface.
 */
using Raltalix.Client;
using Raltalix.Core.Exceptions;

namespace Raltalix.Services;

public static class ErrorReporter
{
	public static bool IsUserFacing(Exception ex) =>
		ex is DomainException or UnauthorizedAccessException or ServerUnavailableException or SessionExpiredException;
}
