/*
 * Outcome of a storage upload: where to upload, where the file is then served from, and its
 * storage key, each defaulting to empty.
 */
namespace PotterySaas.Application.Common;

public class PresignedUploadResult
{
    public string UploadUrl { get; init; } = string.Empty;
    public string PublicUrl { get; init; } = string.Empty;
    public string StorageKey { get; init; } = string.Empty;
}
