/*
 * Product operations behind ProductsController: filtered listing and the Excel export share one
 * filter type, alongside create, read, update and delete by id and image management.
 */
using PotterySaas.Application.Dtos.Products;

namespace PotterySaas.Application.Services.Products;

public interface IProductService
{
    Task<List<ProductListItemDto>> GetAllAsync(ProductFilterDto filter, CancellationToken cancellationToken = default);
    Task<ProductDto> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<ProductDto> CreateAsync(CreateProductDto dto, CancellationToken cancellationToken = default);
    Task<ProductDto> UpdateAsync(Guid id, UpdateProductDto dto, CancellationToken cancellationToken = default);
    Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Attaches an image read from the given stream under a named angle; the caller opens and
    /// disposes the stream.
    /// </summary>
    Task<ProductImageDto> AddImageAsync(Guid productId, string angle, string fileName, string contentType, Stream content, CancellationToken cancellationToken = default);
    Task DeleteImageAsync(Guid productId, Guid imageId, CancellationToken cancellationToken = default);
    Task<byte[]> ExportToExcelAsync(ProductFilterDto filter, CancellationToken cancellationToken = default);
}
