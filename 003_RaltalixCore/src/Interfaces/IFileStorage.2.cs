namespace Raltalix.Core.Interfaces;

public interface IFileStorage
{
    /// <summary>
    /// The size is fixed into the signed address, so an upload is expected to match what was
    /// declared.
    /// </summary>
    Task<Uri> GetUploadUrlAsync(string key, string contentType, long sizeBytes, TimeSpan validFor);

    // download under exactly this name, whatever the object key holds.
    Task<Uri> GetDownloadUrlAsync(string key, string fileName, string contentType, TimeSpan validFor);

    /// <summary>
    /// Null when no object exists under the key.
    /// </summary>
    Task<long?> GetSizeAsync(string key);

    Task DeleteAsync(string key);

    Task PutAsync(string key, byte[] content, string contentType);

    Task<byte[]> ReadAsync(string key);
}
