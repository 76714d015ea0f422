/*
 * Declares what a store purchase provider must do: name its store, look up products by id, buy one
 * for an account token, list pending purchases, finish each purchase, and give a management link.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Raltalix.Services;

public interface IStorePurchases
{
    string Store { get; }
    Task<IReadOnlyList<StoreProduct>> ProductsAsync(IReadOnlyList<string> productIds);
    Task<StorePurchase?> BuyAsync(string productId, Guid accountToken);
    Task<IReadOnlyList<StorePurchase>> PendingAsync(bool restore);
    Task FinishAsync(StorePurchase purchase);
    Uri ManageUrl { get; }
}
