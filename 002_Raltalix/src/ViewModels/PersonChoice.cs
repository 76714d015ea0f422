/*
 * A person offered in a picker: the user id, or null for the "nobody" entry, and the name shown.
 * Being a record, two choices with the same id and name compare equal.
 */
namespace Raltalix.ViewModels;

public sealed record PersonChoice(Guid? UserId, string Name);
