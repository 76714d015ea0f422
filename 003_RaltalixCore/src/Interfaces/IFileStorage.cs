/*
 * Contract for the attachment store, with every document addressed by a string key. Client
 * transfers go through signed URLs whose lifetime the caller sets with validFor. GetSizeAsync lets
 * the service check afterwards that an upload really arrived. PutAsync and ReadAsync carry bytes
 * only for documents the service generates itself.
 */
namespace Raltalix.Core.Interfaces;

/// <summary>Storage for the documents attached to tasks.
///
/// The service never handles the bytes: it hands out a signed URL and the client moves the document straight between
/// its disk and the storage. That keeps uploads off the application server, lets a download resume, and means the
/// client can show progress. Nothing the client says about the document is trusted; the service checks the real
/// object when it confirms.</summary>
public interface IFileStorage
{
    /// <summary>Signs a URL the client sends the document to.</summary>
    /// <param name="contentType">Recorded now, and enforced when the upload is confirmed.</param>
    Task<Uri> GetUploadUrlAsync(string key, string contentType, long sizeBytes, TimeSpan validFor);

    /// <summary>Signs a URL the client receives the document from.</summary>
    /// <param name="fileName">What the document is offered as when saved, whatever the key is called.</param>
    /// <param name="contentType">How it is served.</param>
    Task<Uri> GetDownloadUrlAsync(string key, string fileName, string contentType, TimeSpan validFor);

    /// <summary>Size of the stored document, or null when there is not one there.</summary>
    Task<long?> GetSizeAsync(string key);

    /// <summary>
    /// Removes the document under the key that the upload and download URL calls use to name it.
    /// </summary>
    Task DeleteAsync(string key);

    /// <summary>Writes a document the service produced itself.</summary>
    Task PutAsync(string key, byte[] content, string contentType);

    /// <summary>Reads a document written with <see cref="PutAsync"/>.</summary>
    Task<byte[]> ReadAsync(string key);
}
