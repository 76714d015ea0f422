/*
 * Stand-in for the app's API server: the attachment storage, in memory. It hands out absolute
 * links to its own /storage/{key} routes on the address the request came in on, each signed with
 * the store's key (HMAC-SHA256 over the method, the key and the rest of the query) and valid for
 * the time given. An upload link carries the size announced, a download link the name and type the
 * file is served as. The links need no bearer token: the signature is the permission.
 */
using System.Buffers.Text;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;

namespace Raltalix.Server;

public sealed class FileStorage(Store store, IHttpContextAccessor http, IClock clock) : IFileStorage
{
    public Task<Uri> GetUploadUrlAsync(string key, string contentType, long sizeBytes, TimeSpan validFor) =>
        Task.FromResult(Sign("PUT", key, validFor, new() { ["size"] = sizeBytes.ToString(CultureInfo.InvariantCulture) }));

    public Task<Uri> GetDownloadUrlAsync(string key, string fileName, string contentType, TimeSpan validFor) =>
        Task.FromResult(Sign("GET", key, validFor, new() { ["name"] = fileName, ["type"] = contentType }));

    public Task<long?> GetSizeAsync(string key)
    {
        lock (store.Gate)
            return Task.FromResult(store.Files.TryGetValue(key, out var content) ? content.LongLength : (long?)null);
    }

    public Task DeleteAsync(string key)
    {
        lock (store.Gate)
            store.Files.Remove(key);
        return Task.CompletedTask;
    }

    public Task PutAsync(string key, byte[] content, string contentType)
    {
        lock (store.Gate)
            store.Files[key] = content.ToArray();
        return Task.CompletedTask;
    }

    public Task<byte[]> ReadAsync(string key)
    {
        lock (store.Gate)
            return Task.FromResult(store.Files.TryGetValue(key, out var content)
                ? content.ToArray() : throw new NotFoundException(L.T("Arquivo não encontrado.")));
    }

    /// <summary>Whether a link to the key was signed here for this method and has not expired.</summary>
    public static bool Verify(Store store, string method, string key, IQueryCollection query, DateTime now)
    {
        var values = query.Where(q => q.Key != "sig").ToDictionary(q => q.Key, q => (string?)q.Value.ToString());
        return long.TryParse(query["expires"], CultureInfo.InvariantCulture, out var expires)
            && DateTimeOffset.FromUnixTimeSeconds(expires) > now
            && CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(query["sig"].ToString()),
                Encoding.ASCII.GetBytes(Signature(store, method, key, values)));
    }

    private Uri Sign(string method, string key, TimeSpan validFor, Dictionary<string, string?> values)
    {
        values["expires"] = new DateTimeOffset(clock.UtcNow.Add(validFor)).ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
        values["sig"] = Signature(store, method, key, values);
        var request = http.HttpContext!.Request;
        return new Uri(QueryHelpers.AddQueryString($"{request.Scheme}://{request.Host}{request.PathBase}/storage/{Uri.EscapeDataString(key)}", values));
    }

    private static string Signature(Store store, string method, string key, Dictionary<string, string?> values)
    {
        var text = string.Join('\n', new[] { method, key }.Concat(values.OrderBy(v => v.Key, StringComparer.Ordinal).Select(v => $"{v.Key}={v.Value}")));
        return Base64Url.EncodeToString(HMACSHA256.HashData(store.StorageSecret, Encoding.UTF8.GetBytes(text)));
    }
}
