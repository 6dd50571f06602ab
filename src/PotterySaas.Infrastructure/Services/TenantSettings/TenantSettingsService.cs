/*
 * Reads and overwrites the settings row of the tenant bound to the current request. Both public
 * methods resolve the tenant id from the request context, load that tenant's settings entity and
 * map it to a DTO. UpdateAsync copies three fields onto the tracked entity and saves before
 * mapping. A missing tenant context raises a business-rule error and a missing row a not-found
 * error, both before anything is written.
 */
using PotterySaas.Application.Common;
using PotterySaas.Application.Dtos.TenantSettingsDtos;
using PotterySaas.Application.Services.TenantSettingsService;
using PotterySaas.Domain.Entities;
using PotterySaas.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace PotterySaas.Infrastructure.Services.TenantSettings;

public class TenantSettingsService : ITenantSettingsService
{
    private readonly AppDbContext _db;
    private readonly ICurrentTenantService _currentTenant;

    public TenantSettingsService(AppDbContext db, ICurrentTenantService currentTenant)
    {
        _db = db;
        _currentTenant = currentTenant;
    }

    public async Task<TenantSettingsDto> GetAsync(CancellationToken cancellationToken = default)
    {
        var settings = await GetEntityAsync(cancellationToken);
        return ToDto(settings);
    }

    public async Task<TenantSettingsDto> UpdateAsync(UpdateTenantSettingsDto dto, CancellationToken cancellationToken = default)
    {
        var settings = await GetEntityAsync(cancellationToken);

        // The three values are copied as given, with no checks here; LastCodeSequence and the
        // tenant link are left as they were.
        settings.DefaultBasePrice = dto.DefaultBasePrice;
        settings.PriceRoundingStep = dto.PriceRoundingStep;
        settings.CodePattern = dto.CodePattern;

        // The entity was loaded by this same context and is tracked, so saving writes the
        // assignments above without an explicit Update call.
        await _db.SaveChangesAsync(cancellationToken);
        return ToDto(settings);
    }

    private async Task<Domain.Entities.TenantSettings> GetEntityAsync(CancellationToken cancellationToken)
    {
        var tenantId = RequireTenantId();

        return await _db.TenantSettings
            .FirstOrDefaultAsync(s => s.TenantId == tenantId, cancellationToken)
            ?? throw new NotFoundException("Tenant settings not found.");
    }

    private Guid RequireTenantId()
    {
        if (_currentTenant.TenantId == null)
            throw new BusinessRuleException("No tenant context available for this request.");
        // Reached only after the null check, so reading Value cannot throw.
        return _currentTenant.TenantId.Value;
    }

    private static TenantSettingsDto ToDto(Domain.Entities.TenantSettings s) =>
        new(s.DefaultBasePrice, s.PriceRoundingStep, s.CodePattern);
}
