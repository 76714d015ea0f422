namespace Raltalix.Core.Interfaces;

/// <summary>The clock — injected rather than read from <c>DateTime.UtcNow</c>, so tests can pin the date.</summary>
public interface IClock
{
    /// <summary>Today's UTC date — the value comparisons and due dates are made against.</summary>
    DateOnly Today { get; }

    /// <summary>The current UTC instant — for recording when something happened, distinct from the date due dates are compared against.</summary>
    public DateTime UtcNow => DateTime.UtcNow;
}

/// <summary>The real clock.</summary>
public sealed class UtcClock : IClock
{
    /// <inheritdoc />
    public DateOnly Today => DateOnly.FromDateTime(DateTime.UtcNow);
}
