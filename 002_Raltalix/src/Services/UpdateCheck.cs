/*
 * Names the four results an update check can return.
 */
namespace Raltalix.Services;

public enum UpdateCheck
{
    Unavailable,
    UpToDate,
    Ready,
    Failed
}
