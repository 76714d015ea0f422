using Raltalix.Core.Enums;
using Raltalix.Core.Models;

namespace Raltalix.Core.Api;

/// <summary>API request body for set user permission. Carries the selected permission.</summary>
public record SharePermissionRequest(SharePermission Permission);
