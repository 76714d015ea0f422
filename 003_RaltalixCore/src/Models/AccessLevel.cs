/*
 * Three access levels; default numbering gives Owner 0, Edit 1, View 2.
 */
namespace Raltalix.Core.Models;

public enum AccessLevel
{
    Owner,
    Edit,
    View,
}
