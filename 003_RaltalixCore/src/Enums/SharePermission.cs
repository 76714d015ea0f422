/*
 * The permission a share grants: view only, or edit.
 */
namespace Raltalix.Core.Enums;

public enum SharePermission
{
    View,
    Edit
}
