/*
 * Enums for invitation and share outcomes, access levels and custom field value types.
 */
namespace Raltalix.Core.Models;

public enum InvitationResult { Invited, EmailSent }
public enum ShareInviteResult { Shared, EmailSent }
public enum AccessLevel { Owner = 0, Edit = 1, View = 2, None = 3 }
public enum FieldType { Text, Number, Money, Date, Checkbox, Select, Link, Person }
