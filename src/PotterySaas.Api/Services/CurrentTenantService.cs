/*
 * Resolves which workspace the current request acts for. Signed-in requests read the tenant id and
 * slug claims from the token; other requests look up the slug header in the database once and
 * reuse the result for the rest of the scope.
 */
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using PotterySaas.Application.Common;
using PotterySaas.Domain.Entities;
using PotterySaas.Domain.Enums;
using PotterySaas.Infrastructure.Auth;
using PotterySaas.Infrastructure.Persistence;

namespace PotterySaas.Api.Services;

/// <summary>
/// A signed-in request takes its workspace from the token; a sign-in request names it by slug
/// in the X-Tenant-Slug header (none: the super admin, who has no workspace).
/// </summary>
public class CurrentTenantService : ICurrentTenantService
{
    public const string TenantSlugHeader = "X-Tenant-Slug";

    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IServiceProvider _services;
    /// <summary>
    /// Caches the header lookup for this scoped instance; an empty header returns null before
    /// caching, and an unknown slug throws instead of caching a miss.
    /// </summary>
    private Tenant? _headerTenant;

    public CurrentTenantService(IHttpContextAccessor httpContextAccessor, IServiceProvider services)
    {
        _httpContextAccessor = httpContextAccessor;
        _services = services;
    }

    /// <summary>
    /// A tenant id claim that is absent or not a GUID yields null.
    /// </summary>
    public Guid? TenantId => SignedIn
        ? Guid.TryParse(User!.FindFirstValue(JwtTokenGenerator.TenantIdClaim), out var id) ? id : null
        : HeaderTenant?.Id;

    public string? TenantSlug => SignedIn ? User!.FindFirstValue(JwtTokenGenerator.TenantSlugClaim) : HeaderTenant?.Slug;

    public bool IsSuperAdmin => SignedIn && User!.IsInRole(nameof(UserRole.SuperAdmin));

    private ClaimsPrincipal? User => _httpContextAccessor.HttpContext?.User;

    private bool SignedIn => User?.Identity?.IsAuthenticated == true;

    private Tenant? HeaderTenant
    {
        get
        {
            // Trimmed and lowercased, so " Studio " matches a stored slug "studio"; stored slugs
            // must be lowercase to be found.
            var slug = _httpContextAccessor.HttpContext?.Request.Headers[TenantSlugHeader].ToString().Trim().ToLowerInvariant();
            if (string.IsNullOrEmpty(slug))
                return null;

            // The DbContext is fetched from the provider only when needed; an unknown slug throws
            // NotFoundException, which the middleware answers with 404.
            return _headerTenant ??= _services.GetRequiredService<AppDbContext>().Tenants.AsNoTracking()
                .FirstOrDefault(t => t.Slug == slug)
                ?? throw new NotFoundException($"Workspace '{slug}' not found.");
        }
    }
}
