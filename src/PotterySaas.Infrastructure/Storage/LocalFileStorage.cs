/*
 * Stores uploaded files on local disk under RootPath, one folder per tenant slug, and builds
 * public links from PublicBaseUrl plus RequestPath. GetUploadUrlAsync writes nothing: it returns
 * the API's direct-upload endpoint together with a fresh key and the URL a file under that key
 * would get. SaveAsync generates its own key, writes the stream and returns the URL. Keys have the
 * relative form "slug/guid_name", and DeleteAsync maps them back onto the same root, with a
 * relative RootPath resolved against the process's current directory on every call.
 */
using PotterySaas.Application.Common;
using Microsoft.Extensions.Options;

namespace PotterySaas.Infrastructure.Storage;

public class LocalFileStorageOptions
{
    /// <summary>Absolute or relative path on disk where files are stored.</summary>
    public string RootPath { get; set; } = "wwwroot/uploads";

    /// <summary>Public base URL used to construct links to uploaded files.</summary>
    public string PublicBaseUrl { get; set; } = "http://localhost:5080";

    /// <summary>Path prefix under which files are served (e.g. "/uploads").</summary>
    public string RequestPath { get; set; } = "/uploads";
}

/// <summary>
/// Saves files directly on the local disk.
/// Organized per-tenant: RootPath/{tenantSlug}/{fileName}
/// </summary>
public class LocalFileStorage : IFileStorage
{
    private readonly LocalFileStorageOptions _options;

    public LocalFileStorage(IOptions<LocalFileStorageOptions> options)
    {
        _options = options.Value;
    }

    public Task<PresignedUploadResult> GetUploadUrlAsync(
        string tenantSlug,
        string fileName,
        string contentType,
        CancellationToken cancellationToken = default)
    {
        // The "upload URL" points to the API's direct upload endpoint.
        var key = BuildKey(tenantSlug, fileName);
        // Trimming the trailing slash keeps a base that ends in '/' from producing "//api".
        var uploadUrl = _options.PublicBaseUrl.TrimEnd('/') + "/api/products/upload-direct";
        var publicUrl = BuildPublicUrl(key);

        return Task.FromResult(new PresignedUploadResult
        {
            UploadUrl = uploadUrl,
            PublicUrl = publicUrl,
            StorageKey = key
        });
    }

    public async Task<PresignedUploadResult> SaveAsync(
        string tenantSlug,
        string fileName,
        string contentType,
        Stream content,
        CancellationToken cancellationToken = default)
    {
        var key = BuildKey(tenantSlug, fileName);
        var rootPath = ResolveRootPath();
        // Keys always use '/', which is swapped for the platform separator so the same key maps to
        // a file on Windows and on Unix.
        var filePath = Path.Combine(rootPath, key.Replace('/', Path.DirectorySeparatorChar));

        // Ensure the directory exists
        var directory = Path.GetDirectoryName(filePath);
        // CreateDirectory also creates any missing parent folders, so the first upload for a new
        // tenant creates that tenant's folder.
        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // File.Create overwrites an existing file at that path, and the GUID prefix in the key
        // keeps names distinct. The await using closes the file even when the copy throws or is
        // cancelled.
        await using var fileStream = File.Create(filePath);
        await content.CopyToAsync(fileStream, cancellationToken);

        return new PresignedUploadResult
        {
            UploadUrl = string.Empty,
            PublicUrl = BuildPublicUrl(key),
            StorageKey = key
        };
    }

    public Task DeleteAsync(
        string storageKey,
        CancellationToken cancellationToken = default)
    {
        var rootPath = ResolveRootPath();
        var filePath = Path.Combine(rootPath, storageKey.Replace('/', Path.DirectorySeparatorChar));
        // A key with no file behind it is a no-op, not an error.
        if (File.Exists(filePath))
            File.Delete(filePath);

        return Task.CompletedTask;
    }

    private string ResolveRootPath()
    {
        if (!Path.IsPathRooted(_options.RootPath))
        {
            // The current directory depends on how the process was started, so a relative RootPath
            // can point to different places.
            var basePath = Directory.GetCurrentDirectory();
            return Path.Combine(basePath, _options.RootPath);
        }
        return _options.RootPath;
    }

    private static string BuildKey(string tenantSlug, string fileName)
    {
        // Path.GetFileName drops any folder parts of the client's name, and the GUID in "N" format
        // (32 hex digits, no hyphens) keeps repeated names apart; for example, slug "studio" and
        // name "photos/cup.jpg" give "studio/<32 hex>_cup.jpg".
        var safeFileName = $"{Guid.NewGuid():N}_{Path.GetFileName(fileName)}";
        return $"{tenantSlug}/{safeFileName}";
    }

    private string BuildPublicUrl(string key)
    {
        // RequestPath is appended unchanged, so with the default options the result is
        // PublicBaseUrl + "/uploads/" + key.
        return _options.PublicBaseUrl.TrimEnd('/') + _options.RequestPath + "/" + key;
    }
}
