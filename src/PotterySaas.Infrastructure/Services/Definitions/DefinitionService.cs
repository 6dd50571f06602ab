/*
 * Reads, creates, updates and deletes Definition rows through the EF Core AppDbContext and returns
 * them as DefinitionDto records. Type names arrive as strings and ParseType turns them into the
 * DefinitionType enum, both for the filter in GetAllAsync and on creation; ToDto turns the enum
 * back into its name. Creation stamps each row with the tenant from ICurrentTenantService, and
 * deletion is refused while any product still references the definition.
 */
using Microsoft.EntityFrameworkCore;
using PotterySaas.Application.Common;
using PotterySaas.Application.Dtos.Definitions;
using PotterySaas.Application.Services.Definitions;
using PotterySaas.Domain.Entities;
using PotterySaas.Domain.Enums;
using PotterySaas.Infrastructure.Persistence;

namespace PotterySaas.Infrastructure.Services.Definitions;

public class DefinitionService : IDefinitionService
{
    private readonly AppDbContext _db;
    private readonly ICurrentTenantService _currentTenant;

    public DefinitionService(AppDbContext db, ICurrentTenantService currentTenant)
    {
        _db = db;
        _currentTenant = currentTenant;
    }

    public async Task<List<DefinitionDto>> GetAllAsync(string? type, CancellationToken cancellationToken = default)
    {
        var query = _db.Definitions.AsQueryable();

        // A null, empty or whitespace type returns every definition; any other text must name a
        // DefinitionType, or ParseType throws before the query runs.
        if (!string.IsNullOrWhiteSpace(type))
        {
            var parsedType = ParseType(type);
            query = query.Where(d => d.DefinitionType == parsedType);
        }

        // Sorts by the enum's stored value, then SortOrder, then Name, so definitions of one type
        // stay together; mapping to DTOs runs in memory after ToListAsync.
        var definitions = await query.OrderBy(d => d.DefinitionType).ThenBy(d => d.SortOrder).ThenBy(d => d.Name).ToListAsync(cancellationToken);
        return definitions.Select(ToDto).ToList();
    }

    public async Task<DefinitionDto> CreateAsync(CreateDefinitionDto dto, CancellationToken cancellationToken = default)
    {
        // Fails before anything is built when no tenant is set, so a new row always carries the
        // request's tenant.
        var tenantId = RequireTenantId();

        var definition = new Definition
        {
            Id = Guid.NewGuid(),
            TenantId = tenantId,
            DefinitionType = ParseType(dto.DefinitionType),
            Name = dto.Name,
            PriceMultiplier = dto.PriceMultiplier,
            CodePrefix = dto.CodePrefix,
            SortOrder = dto.SortOrder,
            IsActive = dto.IsActive
        };

        _db.Definitions.Add(definition);
        await _db.SaveChangesAsync(cancellationToken);
        return ToDto(definition);
    }

    public async Task<DefinitionDto> UpdateAsync(Guid id, UpdateDefinitionDto dto, CancellationToken cancellationToken = default)
    {
        var definition = await _db.Definitions.FirstOrDefaultAsync(d => d.Id == id, cancellationToken)
            ?? throw new NotFoundException("Definition not found.");

        // DefinitionType and TenantId keep their values from creation; only these five fields
        // change, and SaveChangesAsync writes them through the tracked entity.
        definition.Name = dto.Name;
        definition.PriceMultiplier = dto.PriceMultiplier;
        definition.CodePrefix = dto.CodePrefix;
        definition.SortOrder = dto.SortOrder;
        definition.IsActive = dto.IsActive;

        await _db.SaveChangesAsync(cancellationToken);
        return ToDto(definition);
    }

    public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var definition = await _db.Definitions.FirstOrDefaultAsync(d => d.Id == id, cancellationToken)
            ?? throw new NotFoundException("Definition not found.");

        // A product can point at a definition through any of seven foreign keys, and a match in
        // any one of them blocks the delete.
        var inUse = await _db.Products.AnyAsync(p =>
            p.SizeDefinitionId == id || p.TypeDefinitionId == id || p.MethodDefinitionId == id ||
            p.MaterialDefinitionId == id || p.CreatorDefinitionId == id || p.PlaceDefinitionId == id || p.StatusDefinitionId == id,
            cancellationToken);

        if (inUse)
            throw new BusinessRuleException("Cannot delete a definition that is referenced by existing products. Deactivate it instead.");

        _db.Definitions.Remove(definition);
        await _db.SaveChangesAsync(cancellationToken);
    }

    private Guid RequireTenantId() =>
        _currentTenant.TenantId ?? throw new BusinessRuleException("No tenant context available for this request.");

    /// <summary>
    /// Matching ignores case, and text that names no member becomes a BusinessRuleException.
    /// </summary>
    private static DefinitionType ParseType(string type) =>
        Enum.TryParse<DefinitionType>(type, ignoreCase: true, out var parsed)
            ? parsed
            : throw new BusinessRuleException($"Unknown definition type '{type}'.");

    /// <summary>
    /// DefinitionType goes out as its enum name, which ParseType accepts back.
    /// </summary>
    private static DefinitionDto ToDto(Definition d) => new(d.Id, d.DefinitionType.ToString(), d.Name, d.PriceMultiplier, d.CodePrefix, d.SortOrder, d.IsActive);
}
