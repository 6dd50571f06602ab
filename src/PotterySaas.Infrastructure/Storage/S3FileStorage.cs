/*
 * Stores files in an S3-compatible bucket through the AWS SDK client. GetUploadUrlAsync signs a
 * time-limited PUT URL so a client can upload straight to the bucket, while SaveAsync streams
 * content through PutObjectAsync. Both generate the key themselves and return it with the file's
 * public URL. DeleteAsync removes an object by a key returned earlier. Public URLs come from
 * PublicBaseUrl when it is set, and otherwise from the AWS virtual-hosted host name built from
 * bucket and region.
 */
using Amazon.S3;
using Amazon.S3.Model;
using PotterySaas.Application.Common;
using Microsoft.Extensions.Options;

namespace PotterySaas.Infrastructure.Storage;

public class S3FileStorageOptions
{
    public string? ServiceUrl { get; set; }
    public string? AccessKey { get; set; }
    public string? SecretKey { get; set; }
    public string BucketName { get; set; } = string.Empty;
    public string Region { get; set; } = "";
    public bool ForcePathStyle { get; set; } = true;
    /// <summary>
    /// Minutes from signing until the presigned PUT URL stops working; 15 by default.
    /// </summary>
    public int PresignedUrlExpiryMinutes { get; set; } = 15;
    public string? PublicBaseUrl { get; set; }
}

/// <summary>
/// Cloud storage implementation for S3-compatible providers.
/// </summary>
public class S3FileStorage : IFileStorage
{
    private readonly IAmazonS3 _s3Client;
    private readonly S3FileStorageOptions _options;

    public S3FileStorage(
        IAmazonS3 s3Client,
        IOptions<S3FileStorageOptions> options)
    {
        _s3Client = s3Client;
        _options = options.Value;
    }

    public Task<PresignedUploadResult> GetUploadUrlAsync(
        string tenantSlug,
        string fileName,
        string contentType,
        CancellationToken cancellationToken = default)
    {
        var key = BuildKey(tenantSlug, fileName);

        var request = new GetPreSignedUrlRequest
        {
            BucketName = _options.BucketName,
            Key = key,
            Verb = HttpVerb.PUT,
            ContentType = contentType,
            Protocol = _options.ServiceUrl?.StartsWith("http://") == true ? Protocol.HTTP : Protocol.HTTPS,
            Expires = DateTime.UtcNow.AddMinutes(_options.PresignedUrlExpiryMinutes)
        };

        // Signing is done locally with the client's credentials and makes no request, so the
        // method finishes synchronously and wraps the result in a completed task.
        var uploadUrl = _s3Client.GetPreSignedURL(request);
        var publicUrl = BuildPublicUrl(key);

        return Task.FromResult(new PresignedUploadResult
        {
            UploadUrl = uploadUrl,
            PublicUrl = publicUrl,
            StorageKey = key
        });
    }

    public async Task<PresignedUploadResult> SaveAsync(string tenantSlug, string fileName, string contentType, Stream content, CancellationToken cancellationToken = default)
    {
        var key = BuildKey(tenantSlug, fileName);
        
        var request = new PutObjectRequest
        {
            BucketName = _options.BucketName,
            Key = key,
            InputStream = content,
            ContentType = contentType
        };

        // The caller's stream is sent as the object body; a failed put throws from here, and no
        // result is returned.
        await _s3Client.PutObjectAsync(request, cancellationToken);

        return new PresignedUploadResult
        {
            UploadUrl = string.Empty,
            PublicUrl = BuildPublicUrl(key),
            StorageKey = key
        };
    }

    public async Task DeleteAsync(string storageKey, CancellationToken cancellationToken = default)
    {
        // Uses the same bucket as the upload methods, so the key must be one this storage
        // produced.
        await _s3Client.DeleteObjectAsync(_options.BucketName, storageKey, cancellationToken);
    }

    private static string BuildKey(string tenantSlug, string fileName)
    {
        // Same scheme as the local storage: the client name is reduced to its file part and
        // prefixed with a hyphen-free GUID, giving keys like "slug/<32 hex>_cup.jpg".
        var safeFileName = $"{Guid.NewGuid():N}_{Path.GetFileName(fileName)}";
        return $"{tenantSlug}/{safeFileName}";
    }

    private string BuildPublicUrl(string key)
    {
        if (!string.IsNullOrWhiteSpace(_options.PublicBaseUrl))
        {
            return $"{_options.PublicBaseUrl.TrimEnd('/')}/{key}";
        }

        // Without PublicBaseUrl, the URL follows the AWS virtual-hosted pattern bucket.s3.region
        // and does not use ServiceUrl.
        return $"https://{_options.BucketName}.s3.{_options.Region}.amazonaws.com/{key}";
    }
}
