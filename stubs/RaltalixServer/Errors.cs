/*
 * Stand-in for the app's API server: turns the exceptions of Core's rules into the replies
 * ApiClient reads, each with {"detail": message}: a plan limit is 402, a conflict 409, any other
 * broken rule 422, something missing 404 and something not allowed 403.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Plans;

namespace Raltalix.Server;

/// <summary>What was asked for does not exist, or the person may not see it.</summary>
public sealed class NotFoundException(string message) : Exception(message);

public static class Errors
{
    public static void UseErrorReplies(this WebApplication app) => app.Use(async (context, next) =>
    {
        try
        {
            await next(context);
        }
        catch (Exception ex) when (Status(ex) is { } status && !context.Response.HasStarted)
        {
            context.Response.Clear();
            context.Response.StatusCode = status;
            await context.Response.WriteAsJsonAsync(new { detail = ex.Message }, ApiJson.Options);
        }
    });

    private static int? Status(Exception ex) => ex switch
    {
        PlanLimitException => StatusCodes.Status402PaymentRequired,
        ConflictException => StatusCodes.Status409Conflict,
        DomainException => StatusCodes.Status422UnprocessableEntity,
        NotFoundException => StatusCodes.Status404NotFound,
        UnauthorizedAccessException => StatusCodes.Status403Forbidden,
        _ => null,
    };
}
