/*
 * Stores uploaded files per workspace slug, either by handing out an address for the client to
 * upload to or by saving a given stream; both return the upload address, public address and
 * storage key.
 */
namespace PotterySaas.Application.Common;

public interface IFileStorage
{
    Task<PresignedUploadResult> GetUploadUrlAsync(string tenantSlug, string fileName, string contentType, CancellationToken cancellationToken = default);

    Task<PresignedUploadResult> SaveAsync(string tenantSlug, string fileName, string contentType, Stream content, CancellationToken cancellationToken = default);
}
