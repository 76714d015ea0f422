namespace Raltalix.Core.Integrations;

/// <summary>O que o webhook anuncia. <c>Text</c> é o resumo em linguagem de gente; o resto é pra quem
/// quer filtrar ou registrar.</summary>
public record WebhookPayload(string Event, string Text, Guid BoardId, string Board,
    Guid TaskId, string Task, string? Actor, string? Detail, DateTime OccurredAt);
