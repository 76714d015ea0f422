namespace Raltalix.Core.Enums;

// What a tenancy is for.
public enum TenantKind
{
    /// <summary>
    /// Names travel over the wire, so renaming one changes the API.
    /// </summary>
    Personal,
    Organization
}
