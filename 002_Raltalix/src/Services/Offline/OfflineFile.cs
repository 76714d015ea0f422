namespace Raltalix.Services.Offline;

/// <summary>Um arquivo prestes a ser salvo: nome, tamanho e como abrir o conteúdo — uma seleção do sistema
/// cria o fluxo na hora de salvar; outras origens já têm o conteúdo em memória (uma câmera, por exemplo).</summary>
public sealed record OfflineFile(string Name, long SizeBytes, Func<Task<Stream>> Open);
