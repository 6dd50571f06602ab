/*
 * Workspace shapes; the slug is given only at creation, together with the first admin's name and
 * phone, and update cannot change it.
 */
namespace PotterySaas.Application.Dtos.Tenants;

public record TenantDto(Guid Id, string Name, string? BrandName, string? LogoUrl, string Slug, DateTime CreatedAt, bool IsActive);

public record CreateTenantDto(string Name, string? BrandName, string? LogoUrl, string Slug, string AdminFullName, string AdminPhoneNumber);

public record UpdateTenantDto(string Name, string? BrandName, string? LogoUrl, bool IsActive);
