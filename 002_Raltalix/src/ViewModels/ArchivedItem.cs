/*
 * Archived entry record; every kind except Column may be deleted.
 */
namespace Raltalix.ViewModels;

public sealed record ArchivedItem(
    Guid Id,
    string Title,
    string Detail,
    ArchivedKind Kind)
{
    public bool CanDelete => Kind != ArchivedKind.Column;
}
