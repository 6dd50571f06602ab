/*
 * Manages products: filtered listing, loading one product with its images, creating and updating
 * with a computed suggested price, deleting, adding and removing images, and exporting a filtered
 * list to an Excel workbook. Reads that need definition names go through BaseQuery, which
 * eager-loads the seven definition navigations that the DTO mappers read. Create and update fetch
 * all seven definitions in one query, read the tenant's settings for pricing, save, and then
 * re-read the product through GetByIdAsync to build the response. Create also increments the
 * tenant's code sequence, which is written in the same SaveChangesAsync as the new product.
 */
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using PotterySaas.Application.Common;
using PotterySaas.Application.Dtos.Products;
using PotterySaas.Application.Services.Coding;
using PotterySaas.Application.Services.Pricing;
using PotterySaas.Application.Services.Products;
using PotterySaas.Domain.Entities;
using PotterySaas.Domain.Enums;
using PotterySaas.Infrastructure.Persistence;

namespace PotterySaas.Infrastructure.Services.Products;

public class ProductService : IProductService
{
    /// <summary>
    /// One context is shared by every method, so entities loaded here stay tracked until
    /// SaveChangesAsync, including the tenant settings changed in CreateAsync.
    /// </summary>
    private readonly AppDbContext _db;
    private readonly ICurrentTenantService _currentTenant;
    private readonly ICodeGenerationService _codeGenerationService;
    private readonly IPriceCalculationService _priceCalculationService;
    private readonly IFileStorage _fileStorage;

    public ProductService(
        AppDbContext db,
        ICurrentTenantService currentTenant,
        ICodeGenerationService codeGenerationService,
        IPriceCalculationService priceCalculationService,
        IFileStorage fileStorage)
    {
        _db = db;
        _currentTenant = currentTenant;
        _codeGenerationService = codeGenerationService;
        _priceCalculationService = priceCalculationService;
        _fileStorage = fileStorage;
    }

    /// <summary>
    /// Images are not included here; GetByIdAsync loads them in a separate query. UpdateAsync,
    /// DeleteAsync and AddImageAsync query Products directly because they never read definition
    /// names.
    /// </summary>
    private IQueryable<Product> BaseQuery()
    {
        return _db.Products
            .Include(p => p.SizeDefinition)
            .Include(p => p.TypeDefinition)
            .Include(p => p.MethodDefinition)
            .Include(p => p.MaterialDefinition)
            .Include(p => p.CreatorDefinition)
            .Include(p => p.PlaceDefinition)
            .Include(p => p.StatusDefinition);
    }

    public async Task<List<ProductListItemDto>> GetAllAsync(
        ProductFilterDto filter,
        CancellationToken cancellationToken = default)
    {
        var query = BaseQuery();

        // Status and place are matched by exact definition name, not by id. A null or whitespace
        // filter value skips that condition, and the conditions that do apply are combined with
        // AND.
        if (!string.IsNullOrWhiteSpace(filter.Status))
        {
            query = query.Where(p => p.StatusDefinition.Name == filter.Status);
        }
        if (!string.IsNullOrWhiteSpace(filter.Place))
        {
            query = query.Where(p => p.PlaceDefinition.Name == filter.Place);
        }
        if (!string.IsNullOrWhiteSpace(filter.Search))
        {
            // The search text is trimmed and then matched as a substring of either the name or the
            // code, so "  VS " searches for "VS".
            var search = filter.Search.Trim();
            query = query.Where(p => p.Name.Contains(search) || p.Code.Contains(search));
        }

        // Ordering runs in the database, newest first. Mapping happens after materialization
        // because ToListItemDto is a plain C# method.
        var products = await query.OrderByDescending(p => p.CreatedAt).ToListAsync(cancellationToken);
        return products.Select(ToListItemDto).ToList();
    }

    public async Task<ProductDto> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var product = await BaseQuery().FirstOrDefaultAsync(p => p.Id == id, cancellationToken)
            ?? throw new NotFoundException("Product not found.");
        // Images are ordered by SortOrder here so ToDto can keep the list order as the display
        // order.
        var images = await _db.ProductImages
            .Where(i => i.ProductId == id)
            .OrderBy(i => i.SortOrder)
            .ToListAsync(cancellationToken);
        return ToDto(product, images);
    }

    public async Task<ProductDto> CreateAsync(CreateProductDto dto, CancellationToken cancellationToken = default)
    {
        // This throws before any database work when the request has no tenant.
        var tenantId = RequireTenantId();
        // This throws NotFoundException if any of the seven ids has no definition row.
        var definitions = await LoadDefinitionsAsync(
            dto.SizeDefinitionId, dto.TypeDefinitionId, dto.MethodDefinitionId, dto.MaterialDefinitionId,
            dto.CreatorDefinitionId, dto.PlaceDefinitionId, dto.StatusDefinitionId, cancellationToken);

        var settings = await _db.TenantSettings.FirstOrDefaultAsync(s => s.TenantId == tenantId, cancellationToken)
            ?? throw new NotFoundException("Tenant settings not found.");

        // Only the size, type, method, material and creator multipliers feed the price; the place
        // and status definitions are not used. Only SuggestedPrice is stored, and FinalPrice is
        // taken from the dto as given.
        var priceResult = _priceCalculationService.Calculate(new PriceCalculationInput(
            BasePrice: dto.BasePrice,
            TenantDefaultBasePrice: settings.DefaultBasePrice,
            SizeMultiplier: definitions.size.PriceMultiplier,
            TypeMultiplier: definitions.type.PriceMultiplier,
            MethodMultiplier: definitions.method.PriceMultiplier,
            MaterialMultiplier: definitions.material.PriceMultiplier,
            CreatorMultiplier: definitions.creator.PriceMultiplier,
            Step: settings.PriceRoundingStep));

        // The counter is bumped on the tracked settings entity before the code is generated, so
        // the code uses the new value; for example, 41 becomes 42 and 42 is passed as Sequence.
        // The increment is saved together with the product at the single SaveChangesAsync below.
        settings.LastCodeSequence += 1;
        var code = _codeGenerationService.GenerateCode(new CodeGenerationInput(
            CreatorPrefix: definitions.creator.CodePrefix,
            TypePrefix: definitions.type.CodePrefix,
            SizePrefix: definitions.size.CodePrefix,
            Sequence: settings.LastCodeSequence,
            Pattern: settings.CodePattern));

        // One timestamp is used for both fields, so a new product has CreatedAt equal to
        // UpdatedAt.
        var now = DateTime.UtcNow;
        var product = new Product
        {
            Id = Guid.NewGuid(),
            TenantId = tenantId,
            Name = dto.Name,
            SizeDefinitionId = dto.SizeDefinitionId,
            TypeDefinitionId = dto.TypeDefinitionId,
            MethodDefinitionId = dto.MethodDefinitionId,
            MaterialDefinitionId = dto.MaterialDefinitionId,
            CreatorDefinitionId = dto.CreatorDefinitionId,
            PlaceDefinitionId = dto.PlaceDefinitionId,
            StatusDefinitionId = dto.StatusDefinitionId,
            HeightCm = dto.HeightCm,
            DiagonalCm = dto.DiagonalCm,
            Code = code,
            BasePrice = dto.BasePrice,
            SuggestedPrice = priceResult.SuggestedPrice,
            FinalPrice = dto.FinalPrice,
            CreatedAt = now,
            UpdatedAt = now
        };

        _db.Products.Add(product);
        await _db.SaveChangesAsync(cancellationToken);

        // The re-read loads the definition navigations for the response; the image list is empty
        // for a new product.
        return await GetByIdAsync(product.Id, cancellationToken);
    }

    public async Task<ProductDto> UpdateAsync(Guid id, UpdateProductDto dto, CancellationToken cancellationToken = default)
    {
        // Here the tenant id is used only to find the settings; the product itself is looked up by
        // id alone.
        var tenantId = RequireTenantId();
        var product = await _db.Products.FirstOrDefaultAsync(p => p.Id == id, cancellationToken)
            ?? throw new NotFoundException("Product not found.");

        var definitions = await LoadDefinitionsAsync(
            dto.SizeDefinitionId, dto.TypeDefinitionId, dto.MethodDefinitionId, dto.MaterialDefinitionId,
            dto.CreatorDefinitionId, dto.PlaceDefinitionId, dto.StatusDefinitionId, cancellationToken);

        var settings = await _db.TenantSettings.FirstOrDefaultAsync(s => s.TenantId == tenantId, cancellationToken)
            ?? throw new NotFoundException("Tenant settings not found.");

        // SuggestedPrice is recomputed on every update from the current multipliers and settings,
        // so it can change even when the dto prices are unchanged.
        var priceResult = _priceCalculationService.Calculate(new PriceCalculationInput(
            BasePrice: dto.BasePrice,
            TenantDefaultBasePrice: settings.DefaultBasePrice,
            SizeMultiplier: definitions.size.PriceMultiplier,
            TypeMultiplier: definitions.type.PriceMultiplier,
            MethodMultiplier: definitions.method.PriceMultiplier,
            MaterialMultiplier: definitions.material.PriceMultiplier,
            CreatorMultiplier: definitions.creator.PriceMultiplier,
            Step: settings.PriceRoundingStep));

        // Code and CreatedAt are not touched, so the code generated at creation stays even if the
        // creator, type or size changes.
        product.Name = dto.Name;
        product.SizeDefinitionId = dto.SizeDefinitionId;
        product.TypeDefinitionId = dto.TypeDefinitionId;
        product.MethodDefinitionId = dto.MethodDefinitionId;
        product.MaterialDefinitionId = dto.MaterialDefinitionId;
        product.CreatorDefinitionId = dto.CreatorDefinitionId;
        product.PlaceDefinitionId = dto.PlaceDefinitionId;
        product.StatusDefinitionId = dto.StatusDefinitionId;
        product.HeightCm = dto.HeightCm;
        product.DiagonalCm = dto.DiagonalCm;
        product.BasePrice = dto.BasePrice;
        product.SuggestedPrice = priceResult.SuggestedPrice;
        product.FinalPrice = dto.FinalPrice;
        product.UpdatedAt = DateTime.UtcNow;

        // The product was loaded with tracking, so the assignments above are what this save
        // writes.
        await _db.SaveChangesAsync(cancellationToken);
        return await GetByIdAsync(product.Id, cancellationToken);
    }

    public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Images are included so they are loaded into the context together with the product being
        // removed.
        var product = await _db.Products.Include(p => p.Images).FirstOrDefaultAsync(p => p.Id == id, cancellationToken)
            ?? throw new NotFoundException("Product not found.");

        // Only invoices with Active status block deletion; items on invoices with any other status
        // do not. The check runs before Remove, so a blocked product is left untouched.
        var inActiveInvoice = await _db.InvoiceItems
            .AnyAsync(ii => ii.ProductId == id && ii.Invoice.Status == InvoiceStatus.Active, cancellationToken);

        if (inActiveInvoice)
        {
            throw new BusinessRuleException("Cannot delete a product that belongs to an active invoice.");
        }

        _db.Products.Remove(product);
        await _db.SaveChangesAsync(cancellationToken);
    }

    public async Task<ProductImageDto> AddImageAsync(
        Guid productId,
        string angle,
        string fileName,
        string contentType,
        Stream content,
        CancellationToken cancellationToken = default)
    {
        // The product is loaded only to confirm it exists, and this happens before any file is
        // stored.
        var product = await _db.Products.FirstOrDefaultAsync(p => p.Id == productId, cancellationToken)
            ?? throw new NotFoundException("Product not found.");

        // The true argument makes the parse ignore case, so the caller's casing of the angle does
        // not matter.
        if (!Enum.TryParse<ImageAngle>(angle, true, out var parsedAngle))
        {
            throw new BusinessRuleException($"Unknown image angle '{angle}'.");
        }

        // When the tenant slug is null, the literal "tenant" is used as the storage folder key.
        var tenantSlug = _currentTenant.TenantSlug ?? "tenant";
        // The file is stored before the image row is written, and the row records the public URL
        // that storage returns.
        var saveResult = await _fileStorage.SaveAsync(tenantSlug, fileName, contentType, content, cancellationToken);

        // The cast to int? makes MaxAsync return null instead of throwing when there are no
        // images. Null becomes -1, so the first image gets 0; with existing orders 0, 1 and 2, the
        // new image gets 3.
        var nextOrder = await _db.ProductImages
            .Where(i => i.ProductId == productId)
            .Select(i => (int?)i.SortOrder)
            .MaxAsync(cancellationToken) ?? -1;

        var image = new ProductImage
        {
            Id = Guid.NewGuid(),
            ProductId = productId,
            Angle = parsedAngle,
            S3Url = saveResult.PublicUrl,
            SortOrder = nextOrder + 1
        };

        _db.ProductImages.Add(image);
        await _db.SaveChangesAsync(cancellationToken);

        // The angle is returned as its enum member name rather than its number.
        return new ProductImageDto(image.Id, image.Angle.ToString(), image.S3Url, image.SortOrder);
    }

    public async Task DeleteImageAsync(Guid productId, Guid imageId, CancellationToken cancellationToken = default)
    {
        // Matching both ids keeps an image id from removing an image that belongs to another
        // product. Only the database row is removed; this code does not touch the stored file.
        var image = await _db.ProductImages.FirstOrDefaultAsync(i => i.Id == imageId && i.ProductId == productId, cancellationToken)
            ?? throw new NotFoundException("Product image not found.");

        _db.ProductImages.Remove(image);
        await _db.SaveChangesAsync(cancellationToken);
    }

    public async Task<byte[]> ExportToExcelAsync(ProductFilterDto filter, CancellationToken cancellationToken = default)
    {
        // GetAllAsync is reused so the export applies exactly the same filters as the listing.
        var items = await GetAllAsync(filter, cancellationToken);

        using var workbook = new XLWorkbook();
        var sheet = workbook.Worksheets.Add("Products");

        var headers = new[]
        {
            "Code", "Name", "Size", "Type", "Method", "Material", "Creator", "Place", "Status",
            "Height", "Diagonal", "BasePrice", "SuggestedPrice", "FinalPrice", "CreatedAt"
        };
        // ClosedXML rows and columns are 1-based, so the headers fill row 1, columns 1 to 15, in
        // the same order as the values written below.
        for (var i = 0; i < headers.Length; i++)
        {
            sheet.Cell(1, i + 1).Value = headers[i];
            sheet.Cell(1, i + 1).Style.Font.Bold = true;
        }

        // Re-query with navigations loaded for names without N+1.
        var products = await BaseQuery().Where(p => items.Select(i => i.Id).Contains(p.Id)).ToListAsync(cancellationToken);

        // Data starts under the header row. The products are re-sorted in memory because the
        // second query has no ORDER BY.
        var row = 2;
        foreach (var p in products.OrderByDescending(p => p.CreatedAt))
        {
            sheet.Cell(row, 1).Value = p.Code;
            sheet.Cell(row, 2).Value = p.Name;
            // The names are read with ?. so a missing navigation gives an empty cell instead of
            // throwing.
            sheet.Cell(row, 3).Value = p.SizeDefinition?.Name;
            sheet.Cell(row, 4).Value = p.TypeDefinition?.Name;
            sheet.Cell(row, 5).Value = p.MethodDefinition?.Name;
            sheet.Cell(row, 6).Value = p.MaterialDefinition?.Name;
            sheet.Cell(row, 7).Value = p.CreatorDefinition?.Name;
            sheet.Cell(row, 8).Value = p.PlaceDefinition?.Name;
            sheet.Cell(row, 9).Value = p.StatusDefinition?.Name;
            sheet.Cell(row, 10).Value = p.HeightCm;
            sheet.Cell(row, 11).Value = p.DiagonalCm;
            sheet.Cell(row, 12).Value = p.BasePrice;
            sheet.Cell(row, 13).Value = p.SuggestedPrice;
            sheet.Cell(row, 14).Value = p.FinalPrice;
            sheet.Cell(row, 15).Value = p.CreatedAt;
            row++;
        }

        // Widths are fitted to the content already written, so this must stay after the row loop.
        sheet.Columns().AdjustToContents();

        // The workbook is serialized into memory and returned as bytes; the stream and the
        // workbook are disposed when the method exits.
        using var stream = new MemoryStream();
        workbook.SaveAs(stream);
        return stream.ToArray();
    }

    /// <summary>
    /// All seven ids are fetched in one query. Resolve then looks each id up in the loaded list, so
    /// the same id passed twice resolves twice without trouble, and a missing id throws
    /// NotFoundException naming that id. The tuple order matches the parameter order, and callers
    /// read its elements by name.
    /// </summary>
    private async Task<(Definition size, Definition type, Definition method, Definition material, Definition creator, Definition place, Definition status)>
        LoadDefinitionsAsync(
            Guid sizeId, Guid typeId, Guid methodId, Guid materialId, Guid creatorId, Guid placeId, Guid statusId,
            CancellationToken cancellationToken)
    {
        var ids = new[] { sizeId, typeId, methodId, materialId, creatorId, placeId, statusId };
        var definitions = await _db.Definitions.Where(d => ids.Contains(d.Id)).ToListAsync(cancellationToken);

        Definition Resolve(Guid id) => definitions.FirstOrDefault(d => d.Id == id)
            ?? throw new NotFoundException($"Definition '{id}' not found.");

        return (
            Resolve(sizeId),
            Resolve(typeId),
            Resolve(methodId),
            Resolve(materialId),
            Resolve(creatorId),
            Resolve(placeId),
            Resolve(statusId));
    }

    /// <summary>
    /// A null TenantId is reported as a business-rule failure rather than as not found.
    /// </summary>
    private Guid RequireTenantId()
    {
        return _currentTenant.TenantId
            ?? throw new BusinessRuleException("No tenant context available for this request.");
    }

    /// <summary>
    /// Any navigation that is not loaded maps to an empty string, so callers must pass products
    /// from BaseQuery for the names to be filled. The list item carries no method or material name.
    /// </summary>
    private static ProductListItemDto ToListItemDto(Product p) => new(
        p.Id, p.Name, p.Code,
        p.SizeDefinition?.Name ?? string.Empty,
        p.TypeDefinition?.Name ?? string.Empty,
        p.CreatorDefinition?.Name ?? string.Empty,
        p.PlaceDefinition?.Name ?? string.Empty,
        p.StatusDefinition?.Name ?? string.Empty,
        p.BasePrice, p.SuggestedPrice, p.FinalPrice, p.CreatedAt);

    /// <summary>
    /// Images are mapped in the order they are passed in, which GetByIdAsync sets by SortOrder.
    /// </summary>
    private static ProductDto ToDto(Product p, List<ProductImage> images) => new(
        p.Id, p.Name, p.Code,
        p.SizeDefinitionId, p.SizeDefinition?.Name ?? string.Empty,
        p.TypeDefinitionId, p.TypeDefinition?.Name ?? string.Empty,
        p.MethodDefinitionId, p.MethodDefinition?.Name ?? string.Empty,
        p.MaterialDefinitionId, p.MaterialDefinition?.Name ?? string.Empty,
        p.CreatorDefinitionId, p.CreatorDefinition?.Name ?? string.Empty,
        p.PlaceDefinitionId, p.PlaceDefinition?.Name ?? string.Empty,
        p.StatusDefinitionId, p.StatusDefinition?.Name ?? string.Empty,
        p.HeightCm, p.DiagonalCm,
        p.BasePrice, p.SuggestedPrice, p.FinalPrice,
        p.CreatedAt, p.UpdatedAt,
        images.Select(i => new ProductImageDto(i.Id, i.Angle.ToString(), i.S3Url, i.SortOrder)).ToList());
}
