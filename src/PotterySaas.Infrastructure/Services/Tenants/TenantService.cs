/*
 * Lists, creates and updates tenants. CreateAsync normalizes the slug, rejects one already taken,
 * then adds the tenant, a default settings row and a TenantAdmin user, and commits all three with
 * a single SaveChangesAsync call. UpdateAsync changes the names, the logo and the active flag but
 * leaves the slug as it was set at creation. GetAllAsync returns every tenant ordered by name,
 * with no tenant filter.
 */
using PotterySaas.Application.Common;
using PotterySaas.Application.Dtos.Tenants;
using PotterySaas.Application.Services.Tenants;
using PotterySaas.Domain.Entities;
using PotterySaas.Domain.Enums;
using PotterySaas.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace PotterySaas.Infrastructure.Services.Tenants;

public class TenantService : ITenantService
{
    private readonly AppDbContext _db;

    public TenantService(AppDbContext db)
    {
        _db = db;
    }

    public async Task<List<TenantDto>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        var tenants = await _db.Tenants.OrderBy(t => t.Name).ToListAsync(cancellationToken);
        return tenants.Select(ToDto).ToList();
    }

    public async Task<TenantDto> CreateAsync(CreateTenantDto dto, CancellationToken cancellationToken = default)
    {
        // Trimming and lowercasing make "  Studio " and "studio" the same slug, so the uniqueness
        // check and the stored value both use this form.
        var normalizedSlug = dto.Slug.Trim().ToLowerInvariant();

        // The comparison is against the normalized slug, which matches stored slugs because this
        // method stores them in the same form.
        if (await _db.Tenants.AnyAsync(t => t.Slug == normalizedSlug, cancellationToken))
            throw new BusinessRuleException($"Tenant slug '{normalizedSlug}' is already in use.");

        // The Id is generated here rather than by the database, so the settings row and the admin
        // user can point at the tenant before anything is saved.
        var tenant = new Tenant
        {
            Id = Guid.NewGuid(),
            Name = dto.Name,
            BrandName = dto.BrandName,
            LogoUrl = dto.LogoUrl,
            Slug = normalizedSlug,
            CreatedAt = DateTime.UtcNow,
            IsActive = true
        };
        _db.Tenants.Add(tenant);

        // Seed default TenantSettings for the new workspace
        var settings = new Domain.Entities.TenantSettings
        {
            Id = Guid.NewGuid(),
            TenantId = tenant.Id,
            DefaultBasePrice = null,
            PriceRoundingStep = 500_000m,
            CodePattern = "{CreatorPrefix}{TypePrefix}{SizePrefix}-{SequenceNumber}",
            LastCodeSequence = 0
        };
        // The sequence starts at 0, the pattern's placeholders are stored verbatim, and the
        // 500,000 rounding step and null base price are defaults that
        // TenantSettingsService.UpdateAsync can later overwrite.
        _db.TenantSettings.Add(settings);

        // Seed the initial tenant admin
        var admin = new User
        {
            Id = Guid.NewGuid(),
            TenantId = tenant.Id,
            FullName = dto.AdminFullName,
            PhoneNumber = dto.AdminPhoneNumber.Trim(),
            Role = UserRole.TenantAdmin,
            CreatedAt = DateTime.UtcNow
        };
        // Only the phone number is trimmed; the admin is tied to the new tenant through TenantId
        // and has no other setup here.
        _db.Users.Add(admin);

        await _db.SaveChangesAsync(cancellationToken);
        return ToDto(tenant);
    }

    public async Task<TenantDto> UpdateAsync(Guid id, UpdateTenantDto dto, CancellationToken cancellationToken = default)
    {
        // Looks up by explicit id rather than by the request's tenant context, so any tenant can
        // be edited through this method.
        var tenant = await _db.Tenants.FirstOrDefaultAsync(t => t.Id == id, cancellationToken)
            ?? throw new NotFoundException("Tenant not found.");

        tenant.Name = dto.Name;
        tenant.BrandName = dto.BrandName;
        tenant.LogoUrl = dto.LogoUrl;
        tenant.IsActive = dto.IsActive;

        await _db.SaveChangesAsync(cancellationToken);
        return ToDto(tenant);
    }

    private static TenantDto ToDto(Tenant t) =>
        new(t.Id, t.Name, t.BrandName, t.LogoUrl, t.Slug, t.CreatedAt, t.IsActive);
}
