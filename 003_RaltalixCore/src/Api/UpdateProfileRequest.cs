/*
 * Request body carrying the new profile name.
 */
namespace Raltalix.Core.Api;

public record UpdateProfileRequest(string Name);
