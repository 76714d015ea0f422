/*
 * An attachment's scan outcome: not scanned yet, clean or blocked.
 */
namespace Raltalix.Core.Enums;

public enum AttachmentScanStatus
{
    NotScanned,
    Clean,
    Blocked
}
