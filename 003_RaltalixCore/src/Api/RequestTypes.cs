using System;

using Raltalix.Core.Enums;

namespace Raltalix.Core.Api;

// ----- Tokens -----

/// <summary>Creates a new API token.</summary>
public record CreateApiTokenRequest(
    string Name,
    ApiTokenAccess Access,
    int? ExpiresInDays);

// ----- Apps ("Sign in with Raltalix") -----

/// <summary>An app connected to the caller's account.</summary>
public record ConnectedAppInfo(
    string Id,
    string Name,
    DateTime? ConnectedAt);

// ----- Owner — companies -----

/// <summary>Envelope for a single company.</summary>
public record CompanyResponse(Raltalix.Core.Models.CompanyInfo Company);

/// <summary>Creates a company.</summary>
public record CreateCompanyRequest(
    string Name,
    bool BringData,
    bool ConvertSubscription = false);

/// <summary>Renames a company.</summary>
public record RenameCompanyRequest(string Name);

/// <summary>Toggles whether the company requires SSO.</summary>
public record RequireSsoRequest(bool Required);

// ----- Owner — domains -----

/// <summary>Adds a company domain.</summary>
public record AddDomainRequest(string Domain);

// ----- Owner — members -----

/// <summary>Changes a member's role.</summary>
public record SetRoleRequest(UserRole Role);

/// <summary>Activates or deactivates a member.</summary>
public record SetActiveRequest(bool Active);

/// <summary>Moves boards to another member.</summary>
public record TransferBoardsRequest(Guid ToUserId);
