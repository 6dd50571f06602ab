/*
 * Tells services which workspace the request acts for and whether the caller is the super admin;
 * the id and slug may be null.
 */
namespace PotterySaas.Application.Common;

public interface ICurrentTenantService
{
    Guid? TenantId { get; }
    string? TenantSlug { get; }
    bool IsSuperAdmin { get; }
}
