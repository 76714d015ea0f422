namespace Raltalix.Services;

/// <summary>
/// O resultado de uma compra concluída, ainda não confirmada no servidor: o recibo é genuíno desde o momento
/// em que volta da loja, mas o aplicativo não confia nisso antes de mandar para o Raltalix verificar junto
/// à loja — <see cref="Token"/> é a chave que a loja usa para isso. <paramref name="Native"/> é o recibo em
/// si, o objeto que cada implementação de <see cref="IStoreBridge"/> usa depois para finalizar a compra.
/// </summary>
public sealed record StorePurchase(string ProductId, string Token, object? Native = null);
