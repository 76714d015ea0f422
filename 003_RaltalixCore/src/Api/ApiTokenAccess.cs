/*
 * Tells which access an API token carries: Read or Write.
 */
namespace Raltalix.Core.Api;

public enum ApiTokenAccess
{
    Read,
    Write
}
