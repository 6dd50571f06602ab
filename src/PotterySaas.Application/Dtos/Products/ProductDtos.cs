/*
 * Product shapes for filtering, writing, listing and detail, plus image entries and the
 * upload-address request. Writes reference seven definitions by id; reads return their names as
 * text, and the detail keeps the ids as well.
 */
namespace PotterySaas.Application.Dtos.Products;

public record ProductFilterDto(string? Status, string? Place, string? Search);

/// <summary>
/// Create and update carry the same fields; height, diagonal, base price and final price are all
/// optional.
/// </summary>
public record CreateProductDto(
    string Name,
    Guid SizeDefinitionId, Guid TypeDefinitionId, Guid MethodDefinitionId, Guid MaterialDefinitionId,
    Guid CreatorDefinitionId, Guid PlaceDefinitionId, Guid StatusDefinitionId,
    decimal? HeightCm, decimal? DiagonalCm, decimal? BasePrice, decimal? FinalPrice);

public record UpdateProductDto(
    string Name,
    Guid SizeDefinitionId, Guid TypeDefinitionId, Guid MethodDefinitionId, Guid MaterialDefinitionId,
    Guid CreatorDefinitionId, Guid PlaceDefinitionId, Guid StatusDefinitionId,
    decimal? HeightCm, decimal? DiagonalCm, decimal? BasePrice, decimal? FinalPrice);

/// <summary>
/// SuggestedPrice appears only on reads, so clients have no field to set it through.
/// </summary>
public record ProductListItemDto(
    Guid Id, string Name, string Code, string Size, string Type, string Creator, string Place, string Status,
    decimal? BasePrice, decimal? SuggestedPrice, decimal? FinalPrice, DateTime CreatedAt);

public record ProductImageDto(Guid Id, string Angle, string Url, int SortOrder);

public record ProductDto(
    Guid Id, string Name, string Code,
    Guid SizeDefinitionId, string Size,
    Guid TypeDefinitionId, string Type,
    Guid MethodDefinitionId, string Method,
    Guid MaterialDefinitionId, string Material,
    Guid CreatorDefinitionId, string Creator,
    Guid PlaceDefinitionId, string Place,
    Guid StatusDefinitionId, string Status,
    decimal? HeightCm, decimal? DiagonalCm,
    decimal? BasePrice, decimal? SuggestedPrice, decimal? FinalPrice,
    DateTime CreatedAt, DateTime UpdatedAt,
    List<ProductImageDto> Images);

/// <summary>
/// File name and content type passed to storage when asking for an upload address.
/// </summary>
public record UploadUrlRequestDto(string FileName, string ContentType);
