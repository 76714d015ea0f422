namespace Raltalix.Core.Exceptions;

/// <summary>A broken business rule; its message is shown to the person as it is.</summary>
public class DomainException(string message) : Exception(message);

/// <summary>The change was made against a version of the data that has since moved on.</summary>
public class ConflictException(string message) : DomainException(message);
