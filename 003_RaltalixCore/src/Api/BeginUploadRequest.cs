using System;

using Raltalix.Core.Models;

namespace Raltalix.Core.Api;

/// <summary>API request body for begin an additional file upload. Carries the client file name, the raw byte size, and an optional comment id.</summary>
public record BeginUploadRequest(string FileName, long SizeBytes, Guid? CommentId = null);
