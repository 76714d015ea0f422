using System;


namespace Raltalix.Core.Api;

/// <summary>Wire response for download. Carries the URL the client navigates to.</summary>
public record DownloadResponse(Uri Url);
