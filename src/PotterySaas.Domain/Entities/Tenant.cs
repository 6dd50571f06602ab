/*
 * Describes a workspace: its display name, optional brand name and logo URL, slug, creation time
 * and active flag.
 */
namespace PotterySaas.Domain.Entities;

public class Tenant
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? BrandName { get; set; }
    public string? LogoUrl { get; set; }
    public string Slug { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public bool IsActive { get; set; }
}
