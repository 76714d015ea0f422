/*
 * Holds a per-async-flow switch that turns off subscription hints when the flow's store value
 * equals AppStore.
 */
namespace Raltalix.Core.Plans;

/// <summary>
/// Avisos e dicas sobre a assinatura não aparecem em superfícies que o store possa revisar.
/// </summary>
public static class PurchaseRules
{
    public const string Header = "X-Raltalix-Store";
    public const string AppStore = "apple";

    private static readonly System.Threading.AsyncLocal<bool?> Scoped = new();

    /// <summary>
    /// Null, meaning the flow was never marked, still allows hints.
    /// </summary>
    public static bool MentionsPurchase => Scoped.Value != true;

    public static void UseForCurrentFlow(string? store) => Scoped.Value = store == AppStore;
}
