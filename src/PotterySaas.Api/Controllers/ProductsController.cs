/*
 * Handles products: filtered listing, read, create, update and delete through the product service,
 * plus attaching and removing images and an Excel export. The two upload routes go to file storage
 * directly: upload-url asks it for an address to upload to, while upload-direct hands it the file
 * bytes. Both storage calls are keyed by the current workspace slug.
 */
using Microsoft.AspNetCore.Mvc;
using PotterySaas.Application.Common;
using PotterySaas.Application.Dtos.Products;
using PotterySaas.Application.Services.Products;

namespace PotterySaas.Api.Controllers;

[ApiController]
[Route("api/[controller]")]
public class ProductsController : ControllerBase
{
    /// <summary>
    /// Standard MIME type of an .xlsx workbook, so clients treat the export as a spreadsheet
    /// download.
    /// </summary>
    private const string ExcelContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

    private readonly IProductService _productService;
    private readonly IFileStorage _fileStorage;
    private readonly ICurrentTenantService _currentTenant;

    public ProductsController(IProductService productService, IFileStorage fileStorage, ICurrentTenantService currentTenant)
    {
        _productService = productService;
        _fileStorage = fileStorage;
        _currentTenant = currentTenant;
    }

    [HttpGet]
    public Task<List<ProductListItemDto>> GetAll([FromQuery] ProductFilterDto filter, CancellationToken cancellationToken = default) =>
        _productService.GetAllAsync(filter, cancellationToken);

    [HttpGet("{id:guid}")]
    public Task<ProductDto> Get(Guid id, CancellationToken cancellationToken = default) =>
        _productService.GetByIdAsync(id, cancellationToken);

    [HttpPost]
    public Task<ProductDto> Create(CreateProductDto dto, CancellationToken cancellationToken = default) =>
        _productService.CreateAsync(dto, cancellationToken);

    [HttpPut("{id:guid}")]
    public Task<ProductDto> Update(Guid id, UpdateProductDto dto, CancellationToken cancellationToken = default) =>
        _productService.UpdateAsync(id, dto, cancellationToken);

    [HttpDelete("{id:guid}")]
    public async Task<IActionResult> Delete(Guid id, CancellationToken cancellationToken = default)
    {
        await _productService.DeleteAsync(id, cancellationToken);
        return NoContent();
    }

    [HttpPost("{id:guid}/images")]
    public async Task<ProductImageDto> AddImage(Guid id, IFormFile file, [FromForm] string angle, CancellationToken cancellationToken = default)
    {
        // The stream is disposed when this method returns, so the service must finish reading it
        // before its task completes.
        await using var content = file.OpenReadStream();
        return await _productService.AddImageAsync(id, angle, file.FileName, file.ContentType, content, cancellationToken);
    }

    [HttpDelete("{id:guid}/images/{imageId:guid}")]
    public async Task<IActionResult> DeleteImage(Guid id, Guid imageId, CancellationToken cancellationToken = default)
    {
        await _productService.DeleteImageAsync(id, imageId, cancellationToken);
        return NoContent();
    }

    [HttpGet("export")]
    public async Task<IActionResult> Export([FromQuery] ProductFilterDto filter, CancellationToken cancellationToken = default) =>
        File(await _productService.ExportToExcelAsync(filter, cancellationToken), ExcelContentType, "products.xlsx");

    /// <summary>Local storage points this at upload-direct; S3 answers a presigned PUT.</summary>
    [HttpPost("upload-url")]
    public Task<PresignedUploadResult> GetUploadUrl(UploadUrlRequestDto dto, CancellationToken cancellationToken = default) =>
        _fileStorage.GetUploadUrlAsync(TenantSlug, dto.FileName, dto.ContentType, cancellationToken);

    [HttpPost("upload-direct")]
    public async Task<PresignedUploadResult> UploadDirect(IFormFile file, CancellationToken cancellationToken = default)
    {
        // Same stream handling as AddImage: storage must read the upload before the stream is
        // disposed.
        await using var content = file.OpenReadStream();
        return await _fileStorage.SaveAsync(TenantSlug, file.FileName, file.ContentType, content, cancellationToken);
    }

    /// <summary>
    /// Falls back to the literal "tenant" when no slug is known, such as a token without a slug
    /// claim, so storage never receives a null slug.
    /// </summary>
    private string TenantSlug => _currentTenant.TenantSlug ?? "tenant";
}
