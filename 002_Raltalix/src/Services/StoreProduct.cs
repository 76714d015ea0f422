namespace Raltalix.Services;

/// <summary>
/// Um produto da loja, já com o preço formatado pelo Google Play — é ele que o botão mostra, porque o
/// preço varia por país: monta preço fixo hardcoded e ele mostra errado assim que o valor da assinatura
/// muda. <paramref name="IntroPrice"/> traz o valor da oferta de introdução sem desconto de programa,
/// quando existe.
/// </summary>
public sealed record StoreProduct(string Id, string Price, string? IntroPrice = null);
