/*
 * Describes one catalogued product owned by a tenant. It holds its name and code, seven links to
 * Definition records (each an id plus a navigation property), optional dimensions and prices,
 * timestamps and its images.
 */
namespace PotterySaas.Domain.Entities;

public class Product
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;

    public Guid SizeDefinitionId { get; set; }
    /// <summary>
    /// The null! initialiser only silences the nullable warning; the property stays null until
    /// something assigns or loads the referenced Definition.
    /// </summary>
    public Definition SizeDefinition { get; set; } = null!;
    public Guid TypeDefinitionId { get; set; }
    public Definition TypeDefinition { get; set; } = null!;
    public Guid MethodDefinitionId { get; set; }
    public Definition MethodDefinition { get; set; } = null!;
    public Guid MaterialDefinitionId { get; set; }
    public Definition MaterialDefinition { get; set; } = null!;
    public Guid CreatorDefinitionId { get; set; }
    public Definition CreatorDefinition { get; set; } = null!;
    public Guid PlaceDefinitionId { get; set; }
    public Definition PlaceDefinition { get; set; } = null!;
    public Guid StatusDefinitionId { get; set; }
    public Definition StatusDefinition { get; set; } = null!;

    /// <summary>
    /// The dimensions and all three prices are nullable, so a product can exist before any of them
    /// is set.
    /// </summary>
    public decimal? HeightCm { get; set; }
    public decimal? DiagonalCm { get; set; }
    public decimal? BasePrice { get; set; }
    public decimal? SuggestedPrice { get; set; }
    public decimal? FinalPrice { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }

    public ICollection<ProductImage> Images { get; set; } = new List<ProductImage>();
}
